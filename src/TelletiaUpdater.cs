/*
 * Checks a remote version file and offers to open a download link when a newer version exists.
 * Start subscribes to the buttons of window 321, which opens newVersionUrl on Yes and removes the
 * window either way, and then runs UpdaterCoroutine. The coroutine runs again each time the app
 * resumes from pause. The fetched text must hold a version number on its first non-empty line and
 * a URL on the second.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System;

public class TelletiaUpdater : MonoBehaviour
{
    public int currentVersion;
    public string updateUrl;
    
	public TextAsset windowTitle;
	public TextAsset textMessage;
	
	string newVersionUrl;
	
	 private Vector2 windowSize = new Vector2(400,150);
    void Start()
    {
        MyGuiWindowManager.instance.onButtonWindowChanged += (object sender, WindowManagerEvent e) =>
        {
            if (e.windowID == 321)
            {
                if (e.buttonState == MyGuiWindowManager.WindowBtnState.Yes)
                {
                    Application.OpenURL(newVersionUrl);
                }
                MyGuiWindowManager.instance.removeWindow(321);
            }
        };
        StartCoroutine(UpdaterCoroutine());
    }

    public IEnumerator UpdaterCoroutine()
    {
        if (Application.internetReachability == NetworkReachability.NotReachable)
        {
            yield break;
        }
        // A random query value is appended, as in updateUrl?12345, so each request uses a
        // different URL.
        string url = updateUrl + "?" + UnityEngine.Random.Range(0, Int32.MaxValue);
        WWW www = new WWW(url);
        yield return www;
        if (!String.IsNullOrEmpty(www.error))
        {
            Debug.LogError("Updater error : " + www.error);
            yield break;
        }
        // Splitting on both \n and \r and dropping empty entries handles LF and CRLF files alike.
        string[] lines = www.text.Split(new string[] { "\n", "\r" }, StringSplitOptions.RemoveEmptyEntries);
        if (lines.Length >= 2)
        {
            int updateVersion = currentVersion;
            if (int.TryParse(lines[0], out updateVersion))
            {
                if (updateVersion > currentVersion)
                {
                    Debug.Log("Found new version");
                    newVersionUrl = lines[1];
                    // Any open window 321 is removed first, so repeated checks after resuming do
                    // not stack prompts.
                    MyGuiWindowManager.instance.removeWindow(321);
                    MyGuiWindowManager.instance.createMessageWindow(321, windowSize, windowTitle.text, textMessage.text, MyGuiWindowManager.WindowType.YesNoBtn);
                }
                else
                {
                    Debug.Log("No update found");
                }
            }
            else
            {
                Debug.Log("Invalide File");
            }
        }
    }

    void OnApplicationPause(bool pause)
    {
        if (!pause)
        {
            StartCoroutine(UpdaterCoroutine());
        }
    }
}
