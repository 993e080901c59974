using UnityEngine;
using System;

/// <summary>
/// A message to send: the method named methodName on the target object's behaviours.
/// </summary>
[Serializable]
public class SendMessageObject
{
    public GameObject target;
    public string methodName;

    public void Send()
    {
        target.SendMessage(methodName);
    }
}
