/*
 * Opens a configured or given link, optionally on enable after delay seconds, and then sends every
 * entry of messages when sendMessagesWhenDone is set.
 */
using UnityEngine;
using System;

public class WebLinkBehaviour : MonoBehaviour {

	public bool autoStart;
	public float delay;
	public string myLink;
	public bool sendMessagesWhenDone;
	public SendMessageObject[] messages;

	void OnEnable(){
		if (autoStart){
			Invoke("ShowLink",delay);
		}
	}

	public void ShowLink(){
		ShowCustomLink(myLink);
	}

    public void ShowCustomLink(string link){
        // System.Uri throws on a relative or malformed link, so the link must be absolute; it is
        // opened as AbsoluteUri.
        Uri uri = new Uri(link);
		Application.OpenURL(uri.AbsoluteUri);
        if (sendMessagesWhenDone){
            foreach(SendMessageObject smo in messages){
                smo.Send();
            }
        }
    }
}
