/*
 * Acts on single projects for the menu: it hosts a local copy, downloads one through its own
 * WebSocketClient, and deletes the local copy. Download and delete both end in ProjectList.Reload
 * over the client's current list, so version states and the grid follow the change.
 */
using SaveSystem;
using UnityEngine;

public class ProjectManager : MonoBehaviour
{
    public WebSocketClient webSocketClient;

    private void Awake()
    {
        // The client is added to this object, so it lives and is destroyed with the manager.
        webSocketClient = gameObject.AddComponent<WebSocketClient>();
    }

    public void HostProject(string projectSrc)
    {
        FindAnyObjectByType<Network.NetworkController>().StartHost(ProjectLoader.LoadProject(projectSrc));
    }

    // The reload after the download marks the project as on this device and rebuilds the grid.
    public void pullRemoteProject(string projectSrc, string projectName)
    {
        Debug.Log("Downloading " + projectName);
        webSocketClient.RequestProject(projectSrc, data =>
        {
            ProjectLoader.SaveProject(projectSrc, data);
            ProjectList.Reload(webSocketClient.projectListDatas);
        });
    }

    public void DeleteProject(string projectSrc)
    {
        ProjectLoader.DeleteProject(projectSrc);
        Debug.Log("Deleted the local copy of " + projectSrc);
        ProjectList.Reload(webSocketClient.projectListDatas);
    }
}
