using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// Gives the app's texts by key, read from a TextAsset of key=value lines.
/// </summary>
public class TelletiaMessageManager : MonoBehaviour
{
    public static TelletiaMessageManager instance;
    public TextAsset messages;

    private Dictionary<string, string> texts = new Dictionary<string, string>();

    void Awake()
    {
        instance = this;
        foreach (string line in messages.text.Split('\n', '\r'))
        {
            int split = line.IndexOf('=');
            if (split > 0)
            {
                texts[line.Substring(0, split)] = line.Substring(split + 1);
            }
        }
    }

    public string getMessage(string key)
    {
        return texts[key];
    }
}
