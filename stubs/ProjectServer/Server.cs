// Stands in for the project server: the WebSocket that WebSocketClient talks to and POST /api/getmedia,
// served from a folder of sample projects (a data file each, named after the project's source, and
// thumbnails as PNG). It checks no sign-in.
using System;
using System.IO;
using System.Linq;
using System.Net.WebSockets;
using System.Text;
using System.Text.Json.Nodes;
using System.Threading;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;

namespace ProjectServer
{
    public static class Server
    {
        public static void Main(string[] args) => Create(args).Run();

        // The setting "data" names the folder; else it is the samples beside the program.
        public static WebApplication Create(string[] args)
        {
            var app = WebApplication.Create(args);
            string data = app.Configuration["data"] ?? Path.Combine(AppContext.BaseDirectory, "data");
            JsonNode Project(string file) => new JsonObject
            {
                ["projectSrc"] = Path.GetFileNameWithoutExtension(file),
                ["projectSize"] = new FileInfo(file).Length,
                ["projectData"] = JsonNode.Parse(File.ReadAllText(file))
            };
            app.UseWebSockets();
            app.Map("/ws", async context =>
            {
                using var socket = await context.WebSockets.AcceptWebSocketAsync();
                var buffer = new byte[65536];
                while (true)
                {
                    var received = await socket.ReceiveAsync(buffer, CancellationToken.None);
                    if (received.MessageType == WebSocketMessageType.Close) break;
                    var request = JsonNode.Parse(Encoding.UTF8.GetString(buffer, 0, received.Count));
                    JsonNode reply = (string)request["type"] == "getProjectList"
                        ? new JsonObject { ["type"] = "projectList", ["projects"] = new JsonArray(Directory.GetFiles(data, "*.json").Select(Project).ToArray()) }
                        : Project(Path.Combine(data, (string)request["projectSrc"] + ".json"));
                    await socket.SendAsync(Encoding.UTF8.GetBytes(reply.ToJsonString()), WebSocketMessageType.Text, true, CancellationToken.None);
                }
            });
            app.MapPost("/api/getmedia", (string src) =>
            {
                string file = Path.Combine(data, src + ".png");
                return File.Exists(file) ? Results.File(File.ReadAllBytes(file), "image/png") : Results.NotFound();
            });
            return app;
        }
    }
}
