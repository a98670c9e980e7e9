using UnityEngine;

namespace Network
{
    public class NetworkController : MonoBehaviour { }
}
