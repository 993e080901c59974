/*
 * Makes sure the Android main expansion (OBB) file is present, then loads it and switches to the
 * next scene. Start subscribes to window-button events: window 110 quits the app, and window 120
 * either fetches the OBB and starts loadLevel on Yes, or quits on No. ProcessInit runs on each
 * enable. It shows error window 110 when not on Android or when there is no expansion path, starts
 * loadLevel when the main file is already found, and otherwise asks through window 120. loadLevel
 * polls for the main file, then loads the whole file or, for a zipped file, each entry of
 * fileList, and drives uiLoading before loading nextScene.
 */
using UnityEngine;
using System.Collections;

public class DownloadObbTelletia : MonoBehaviour
{
    /// <summary>
    /// Scene that is loaded once every file has loaded without error.
    /// </summary>
    public string nextScene = "scene01";
    private string debugGuiText = "waiting";
    
    /// <summary>
    /// Expansion directory from GooglePlayDownloader; loadLevel polls with it, so ProcessInit must
    /// set it before any loadLevel run starts.
    /// </summary>
    private string expPath;
    private string logtxt;
    /// <summary>
    /// Guards the logging and the early loadLevel start, so they happen only on the first
    /// ProcessInit.
    /// </summary>
    private bool alreadyLogged;
    
    /// <summary>
    /// When true, the OBB is read as a jar archive and only the entries named in fileList are
    /// loaded.
    /// </summary>
    public bool zippedObbFile;
    public string[] fileList;
    
    public Vector2 msgWindowSize = new Vector2(450,150);
    
    /// <summary>
    /// Set on the first pass through loadLevel's loading section, so a later run, such as one
    /// started again from window 120, does not load the files twice.
    /// </summary>
    private bool downloadStarted;
    
    public LoadingGui uiLoading;
    
    public TextAsset errorTitle;
    public TextAsset infoTitle;
    public TextAsset externalStorageError;
    public TextAsset downloadWarningMsg;

    void Start()
    {
        // Reacts only to the two window IDs this class opens: 110 for messages whose OK quits, and
        // 120 for the download question.
        MyGuiWindowManager.instance.onButtonWindowChanged += (object sender, WindowManagerEvent e) =>
        {
            if (e.windowID == 110)
            {
                MyGuiWindowManager.instance.removeAllWindow();
                Application.Quit();
            }
            if (e.windowID == 120)
            {
                MyGuiWindowManager.instance.removeAllWindow();
                if (e.buttonState == MyGuiWindowManager.WindowBtnState.Yes)
                {
                    // Polling starts right after the fetch request; loadLevel waits until a main
                    // path appears.
                    GooglePlayDownloader.FetchOBB();
                    StartCoroutine(loadLevel());
                }
                else
                {
                    Application.Quit();
                }
            }
        };
    }
    
    /// <summary>
    /// ProcessInit runs on every enable, not only the first, so the checks and the question window
    /// can repeat.
    /// </summary>
    void OnEnable()
    {
        ProcessInit();
    }
    
    private void ProcessInit()
    {
        uiLoading.loadingBarType = LoadingGui.LoadingGuiType.Normal;
        uiLoading.LoadingPercent = 0;
        uiLoading.enabled = true;
        
        if (!GooglePlayDownloader.RunningOnAndroid())
        {
            MyGuiWindowManager.instance.createMessageWindow(110, msgWindowSize, errorTitle.text,"Use GooglePlayDownloader only on Android device!",MyGuiWindowManager.WindowType.okBtn);
            return;
        }
        expPath = GooglePlayDownloader.GetExpansionFilePath();
        if (expPath == null)
        {
            MyGuiWindowManager.instance.createMessageWindow(110, msgWindowSize, errorTitle.text,externalStorageError.text,MyGuiWindowManager.WindowType.okBtn);
            return;
        }
        
        string mainPath = GooglePlayDownloader.GetMainOBBPath(this.expPath);
        string patchPath = GooglePlayDownloader.GetPatchOBBPath(this.expPath);
        // On the first run only, log the paths and, if the main file already exists, start loading
        // it at once.
        if (!alreadyLogged)
        {
            alreadyLogged = true;
            Debug.Log("expPath = " + this.expPath);
            if (mainPath != null)
            {
                Debug.Log("Main = " + mainPath);
                Debug.Log("Main = " + mainPath.Substring(this.expPath.Length));
                StartCoroutine(loadLevel());
            }
        }
        
        // Whenever the main file is missing, ask whether to download it; the answer arrives as
        // window 120 in the Start handler.
        if (mainPath == null){
            MyGuiWindowManager.instance.createMessageWindow(120, msgWindowSize, infoTitle.text,downloadWarningMsg.text ,  MyGuiWindowManager.WindowType.YesNoBtn);
        }
    }
    
    protected IEnumerator loadLevel()
    {
        string mainPath;
        do
        {
            // The wait comes before each check, so even a file that is already present is seen
            // only after 0.5 s.
            yield return new WaitForSeconds(.5f);
            mainPath = GooglePlayDownloader.GetMainOBBPath(expPath);
            Debug.Log("waiting mainPath " + mainPath);
        } while (mainPath == null);
        
        if (!downloadStarted) {
            downloadStarted = true;
            
            string uri = "file://" + mainPath;
            if (zippedObbFile) {
                uri = "jar:" + uri;
            }
            
            if (!zippedObbFile) {
                Debug.Log("downloading " + uri);
                // Progress is read on every fixed update and drives the loading bar until the
                // request is done.
                WWW www = WWW.LoadFromCacheOrDownload(uri, 0);
                uiLoading.loadingBarType = LoadingGui.LoadingGuiType.Normal;
                uiLoading.LoadingPercent = 0;
                uiLoading.enabled = true;
                while(!www.isDone){
                    uiLoading.LoadingPercent = www.progress;
                    yield return new WaitForFixedUpdate();
                }
                if (!string.IsNullOrEmpty(www.error)){
                    Debug.Log("wwww error " + www.error);
                    MyGuiWindowManager.instance.createMessageWindow(110, msgWindowSize, "Error","Download process error\n" + www.error, MyGuiWindowManager.WindowType.okBtn);
                }else{
                    // Switches the bar to the undetermined native style while the next scene
                    // loads.
                    uiLoading.loadingBarType = LoadingGui.LoadingGuiType.UndeterminedNative;
                    uiLoading.enabled = true;
                    Application.LoadLevel(nextScene);
                }
            } else {
                float progress = 0;
                uiLoading.loadingBarType = LoadingGui.LoadingGuiType.Normal;
                uiLoading.LoadingPercent = 0;
                uiLoading.enabled = true;
                // Entries load one after another, and each is checked for an error before the next
                // one starts.
                foreach (string file in this.fileList) {
                    Debug.Log("downloading " + uri + "!/" + file);
                    var www = WWW.LoadFromCacheOrDownload(uri + "!/" + file, 0);
                    while (!www.isDone)
                    {
                        // Overall progress is the completed share plus the current file's
                        // share. Each file adds 1/n, so with 4 files the third starts at 0.5.
                        uiLoading.LoadingPercent = progress + www.progress / fileList.Length;
                        yield return new WaitForFixedUpdate();
                    }
                    // On an error the window whose OK quits is shown and the next scene is not loaded.
                    progress += 1.0f/fileList.Length;
                    if (!string.IsNullOrEmpty(www.error)) {
                        Debug.Log("wwww error " + www.error);
                        MyGuiWindowManager.instance.createMessageWindow(110, msgWindowSize, "Error","Download process error\n" + www.error, MyGuiWindowManager.WindowType.okBtn);
                        yield break;
                    }
                }
                uiLoading.loadingBarType = LoadingGui.LoadingGuiType.UndeterminedNative;
                uiLoading.enabled = true;
                Application.LoadLevel(nextScene);
            }
        }
    }
    
    
}
