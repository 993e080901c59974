/*
 * Uploads images to the server at adress and reports progress and results through message windows,
 * all with ID 300. ShareImage reads a local file and posts it with a share type and title. On a
 * reply that starts with OK, it opens the returned link, wrapped in a mailto URI for the mail
 * type. SendEmailList encodes a texture to JPEG once, posts it to each recipient in turn, and
 * gathers every failed address into one final error window. When sendMessageWhenDone is set, a
 * button press on window 300 sends message.
 */
using UnityEngine;
using System.Collections;

public class TelletiaUploadData : MonoBehaviour {

	public string adress;
    public Vector2 windowSize = new Vector2(400,300);
    public bool sendMessageWhenDone;
    public SendMessageObject message;
	
	void Start(){
        MyGuiWindowManager.instance.onButtonWindowChanged += (object sender, WindowManagerEvent e) =>
        {
            // Every progress and result window here uses ID 300, so a button press on any of them
            // triggers the message.
            if (e.windowID == 300 && sendMessageWhenDone){
                message.Send();
            }
        };
	}

    public void ShareImage(string shareType, string title, string imagePath) {
        StartCoroutine(ShareImageCoroutine(shareType, title, imagePath));
    }

    IEnumerator ShareImageCoroutine(string shareType, string title, string imagePath) {

        string path = "file://" + imagePath;
        WWW wwwJpeg = new WWW(path);
        yield return wwwJpeg;
        if (!string.IsNullOrEmpty(wwwJpeg.error)) {
            Debug.Log("Error " + wwwJpeg.error);
            MyGuiWindowManager.instance.createMessageWindow(300, windowSize, "ERREUR", "UNE ERREUR S'EST PRODUITE\n" + wwwJpeg.error, MyGuiWindowManager.WindowType.okBtn);
            yield break;
        }
        WWWForm form = new WWWForm();
        form.AddField("ShareType", shareType);
        form.AddField("Title", title);
        // The image is always sent under the fixed file name photo.jpg, whatever imagePath is.
        form.AddBinaryData("Image", wwwJpeg.bytes, "photo.jpg");

        Debug.Log("Start Upload");
        WWW www = new WWW(adress, form);

        // The progress window is rebuilt every half second with two decimals; for example, an
        // uploadProgress of 0.4567 shows 45.67%.
        while (!www.isDone) {
            MyGuiWindowManager.instance.removeAllWindow();
            MyGuiWindowManager.instance.createMessageWindow(300,windowSize,
                                                            "ENVOI",string.Format("{0:0.00}",www.uploadProgress * 100f) + "%",
                                                            MyGuiWindowManager.WindowType.normal);
            yield return new WaitForSeconds(0.5f);
        }
        if (!string.IsNullOrEmpty(www.error)) {
            MyGuiWindowManager.instance.removeAllWindow();
            MyGuiWindowManager.instance.createMessageWindow(300, windowSize,
                                                            "ERREUR", "UNE ERREUR S'EST PRODUITE\n" + www.error, 
                                                            MyGuiWindowManager.WindowType.okBtn);
            Debug.Log(www.error);
        } else if (!www.text.StartsWith("OK")) {
            MyGuiWindowManager.instance.removeAllWindow();
            MyGuiWindowManager.instance.createMessageWindow(300, windowSize, 
                                                            "ERREUR", "UNE ERREUR S'EST PRODUITE\n" + www.text,
                                                            MyGuiWindowManager.WindowType.okBtn);
            Debug.Log(www.text);
        } else {
            MyGuiWindowManager.instance.removeAllWindow();
            // Drops the first three characters, the OK and one separator, so a reply "OK x" leaves
            // "x".
            string url = www.text.Remove(0,3);
            Debug.Log(url);
            // The share type is compared in lower case; mail wraps the link in a mailto body with
            // no recipient.
            if (shareType.ToLower() == "mail"){
                string mailTo = "mailto:?subject=La Fabrique Cubiste&body=" + url;
                // Parsing into a Uri and opening AbsoluteUri escapes spaces and other characters
                // before the URL is handed to the system.
                System.Uri mailToUrl = new System.Uri(mailTo);
		        Debug.Log(mailToUrl.AbsoluteUri);
		        Application.OpenURL(mailToUrl.AbsoluteUri);
            }else{
                System.Uri link = new System.Uri(url);
		        Debug.Log(link.AbsoluteUri);
		        Application.OpenURL(link.AbsoluteUri);
            }
        }
    }

    public void SendEmailList(System.Collections.Generic.List<string> destinataires,string imageName,Texture2D image){
        StartCoroutine(SendEmailListCoroutine(destinataires, imageName, image));
    }

    IEnumerator SendEmailListCoroutine(System.Collections.Generic.List<string> destinataires,string imageName,Texture2D image)
    {
        // Encodes at quality 75, polls the encoder every half second until isDone, and reuses the
        // bytes for every recipient.
        JPGEncoder encoder = new JPGEncoder(image, 75);
        MyGuiWindowManager.instance.removeAllWindow();
        // Shows 1/n while encoding runs, before any request is sent.
        MyGuiWindowManager.instance.createMessageWindow(300, windowSize, 
                                                        TelletiaMessageManager.instance.getMessage("Envoi")+" 1/"+destinataires.Count, TelletiaMessageManager.instance.getMessage("Patientez"),
                                                        MyGuiWindowManager.WindowType.normal);

        while (!encoder.isDone)
        {
            yield return new WaitForSeconds(0.5f);
        }
        byte[] data = encoder.GetBytes();
        bool error = false;
        System.Collections.Generic.List<string> emailErrorList = new System.Collections.Generic.List<string>();
        int count = 1;
        // Recipients are sent one at a time; a failed one is recorded and the loop goes on.
        foreach (string destinataire in destinataires) {
            WWWForm form = new WWWForm();
            form.AddField("key", "YOUR_API_KEY");
            form.AddField("language", "fr");
            form.AddField("recipientAddress", destinataire);
            form.AddBinaryData("attachment", data, imageName);

            Debug.Log("Start Upload");
            WWW www = new WWW(adress, form);

            while (!www.isDone) {
                MyGuiWindowManager.instance.removeAllWindow();
                MyGuiWindowManager.instance.createMessageWindow(300, windowSize,
                                                                TelletiaMessageManager.instance.getMessage("Envoi")+" " + count + "/" + destinataires.Count, TelletiaMessageManager.instance.getMessage("Patientez"),
                                                                MyGuiWindowManager.WindowType.normal);

                yield return new WaitForSeconds(0.5f);
            }
            // count rises after each request, so the window shows the recipient in progress, for
            // example 2/3 during the second.
            count++;
            if (!string.IsNullOrEmpty(www.error))
            {
                emailErrorList.Add(destinataire);
                error = true;
                Debug.Log(www.error);
            }
            else if (!www.text.StartsWith("ok"))
            {
                emailErrorList.Add(destinataire);
                error = true;
                Debug.Log(www.text);
            }
        }
        if (error)
        {
            // Failed addresses are joined one per line, so two failures a and b give "a\nb\n".
            string outstring = string.Empty;
            foreach (string s in emailErrorList){
                outstring += s+'\n';
            }
            MyGuiWindowManager.instance.removeAllWindow();
            MyGuiWindowManager.instance.createMessageWindow(300, windowSize,
                                                            TelletiaMessageManager.instance.getMessage("Erreur"), TelletiaMessageManager.instance.getMessage("Echec")+":\n"+outstring,
                                                            MyGuiWindowManager.WindowType.okBtn);
            Debug.Log("Error -- Cannot send email to :\n" + outstring);
        }
        else
        {

            MyGuiWindowManager.instance.removeAllWindow();
            MyGuiWindowManager.instance.createMessageWindow(300, windowSize,
                                                            TelletiaMessageManager.instance.getMessage("Info"), TelletiaMessageManager.instance.getMessage("MailOk"),
                                                            MyGuiWindowManager.WindowType.okBtn);
            Debug.Log("Sending Email Done");

        }
    }
}
