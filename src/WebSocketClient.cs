using System.Collections.Generic;
using UnityEngine;

public class WebSocketClient : MonoBehaviour
{
    public List<ProjectListData> projectListDatas = new List<ProjectListData>();
    public bool projectListFullyLoaded;
}
