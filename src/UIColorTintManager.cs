public static class UIColorTintManager
{
    // Used while no accent colour is stored under "UIColorTint_Accent".
    public const string defaultAccentColor = "#2D8CFF";
}
