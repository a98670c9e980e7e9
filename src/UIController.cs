using System;
using UnityEngine;

public class UIController : MonoBehaviour
{
    public void openGenericInfoField(string msg) { }

    public void openGenericVerifyField(Action<bool> callback, string msg) { }
}
