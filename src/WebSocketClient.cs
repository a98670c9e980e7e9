/*
 * Connects on Start, at once asks for the project list, then reads whole messages off the main
 * thread and queues each parsed object. Update drains that queue. A projectList replaces
 * projectListDatas and runs ProjectList.Reload, and any other message is matched by its projectSrc
 * to a pending RequestProject callback. Sends are not awaited, and OnDestroy disposes the socket.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Net.WebSockets;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using UnityEngine;

// The connection to the project server at PlayerPrefs "serverRoot", its http turned into ws.
public class WebSocketClient : MonoBehaviour
{
    public List<ProjectListData> projectListDatas = new List<ProjectListData>();
    /// <summary>
    /// Set when the first list arrives and never reset.
    /// </summary>
    public bool projectListFullyLoaded;

    private readonly ClientWebSocket _socket = new ClientWebSocket();
    // Messages arrive on a worker thread; Update handles them on the main thread, where the scene may change.
    private readonly ConcurrentQueue<JObject> _received = new ConcurrentQueue<JObject>();
    private readonly Dictionary<string, Action<ProjectData>> _projectRequests = new Dictionary<string, Action<ProjectData>>();

    private void Start()
    {
        _ = Listen();
    }

    private async Task Listen()
    {
        try
        {
            await _socket.ConnectAsync(new Uri("ws" + PlayerPrefs.GetString("serverRoot").Substring(4) + "/ws"), CancellationToken.None);
            Send(new JObject { ["type"] = "getProjectList" });
            var buffer = new byte[65536];
            while (true)
            {
                var message = new MemoryStream();
                WebSocketReceiveResult part;
                do
                {
                    // A message may come in several frames, which are appended until EndOfMessage,
                    // so a message longer than the 64 KB buffer still arrives whole.
                    part = await _socket.ReceiveAsync(buffer, CancellationToken.None);
                    message.Write(buffer, 0, part.Count);
                } while (!part.EndOfMessage);
                // A close frame ends the loop before anything is parsed.
                if (part.MessageType == WebSocketMessageType.Close) break;
                _received.Enqueue(JObject.Parse(Encoding.UTF8.GetString(message.ToArray())));
            }
        }
        catch (Exception e) when (!(e is ObjectDisposedException))
        {
            Debug.LogError("Project server: " + e.Message);
        }
    }

    private void Update()
    {
        while (_received.TryDequeue(out JObject message))
        {
            if ((string)message["type"] == "projectList")
            {
                // The list is replaced, not merged, so earlier entry states are gone until the
                // Reload just after sets them again.
                projectListDatas = message["projects"].ToObject<List<ProjectListData>>();
                projectListFullyLoaded = true;
                ProjectList.Reload(projectListDatas);
            }
            else if (_projectRequests.Remove((string)message["projectSrc"], out var onReceived))
            {
                onReceived(message["projectData"].ToObject<ProjectData>());
            }
        }
    }

    // Asks the server for one project's data; onReceived gets it on the main thread.
    public void RequestProject(string projectSrc, Action<ProjectData> onReceived)
    {
        // A second request for the same source replaces the first callback, so only the latest
        // caller is answered.
        _projectRequests[projectSrc] = onReceived;
        Send(new JObject { ["type"] = "getProject", ["projectSrc"] = projectSrc });
    }

    private void OnDestroy()
    {
        _socket.Dispose();
    }

    private void Send(JObject message)
    {
        _ = _socket.SendAsync(Encoding.UTF8.GetBytes(message.ToString(Formatting.None)), WebSocketMessageType.Text, true, CancellationToken.None);
    }
}
