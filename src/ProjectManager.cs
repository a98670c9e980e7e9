using UnityEngine;

public class ProjectManager : MonoBehaviour
{
    public WebSocketClient webSocketClient;

    private void Awake()
    {
        webSocketClient = gameObject.AddComponent<WebSocketClient>();
    }

    public void HostProject(string projectSrc) { }

    public void pullRemoteProject(string projectSrc, string projectName) { }

    public void DeleteProject(string projectSrc) { }
}
