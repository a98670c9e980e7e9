// Hosting starts the app's multiplayer session, whose transport is a game server that is not rebuilt
// here: this class only keeps the hosted project and logs it.
using UnityEngine;

namespace Network
{
    public class NetworkController : MonoBehaviour
    {
        public ProjectData hostedProject;

        public void StartHost(ProjectData project)
        {
            hostedProject = project;
            Debug.Log("Hosting " + project.projectName);
        }
    }
}
