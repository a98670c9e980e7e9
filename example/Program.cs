/*
 * Builds the menu scene from the arguments or the defaults, then runs each non-blank input line,
 * printing an error's message and carrying on, until input ends.
 */
using System;

public static class Program
{
    // Arguments: serverRoot and username, which sign-in would have stored.
    public static void Main(string[] args)
    {
        MenuScene.Build(args.Length > 0 ? args[0] : "http://127.0.0.1:5080", args.Length > 1 ? args[1] : "anna");
        string line;
        while ((line = Console.ReadLine()) != null)
        {
            if (line.Trim() == "") continue;
            try { MenuScene.Run(line); }
            catch (Exception e) { Console.WriteLine(e.Message); }
        }
    }
}
