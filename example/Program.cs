// Host example: plays the engine's part, building the scene of one job and running its frames.
using System;
using System.Collections.Concurrent;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using UnityEngine;

/// <summary>
/// Builds the scene of the job that the first argument names, then runs frames; each typed line is a
/// button's label to click, or "resume".
/// </summary>
public static class Program
{
    public static void Main(string[] args)
    {
        // Resets the engine's static state, so each call of Main starts from an empty scene.
        Engine.Clear();
        GameObject scene = new GameObject("Scene");
        // Added first, so its Awake runs ahead of the job's behaviour in the first frame.
        scene.AddComponent<MyGuiWindowManager>();
        Action start = null;
        // Any other job name leaves a scene with only the window manager.
        switch (args[0])
        {
            case "obb":
                DownloadObbTelletia obb = scene.AddComponent<DownloadObbTelletia>();
                obb.uiLoading = scene.AddComponent<LoadingGui>();
                obb.nextScene = args[1];
                obb.fileList = args.Skip(2).ToArray();
                // "obb scene02 a.bin b.bin" gives fileList a.bin, b.bin and zipped loading; "obb
                // scene02" gives an empty list and false.
                obb.zippedObbFile = obb.fileList.Length > 0;
                obb.errorTitle = new TextAsset("Error");
                obb.infoTitle = new TextAsset("Information");
                obb.externalStorageError = new TextAsset("No external storage.");
                obb.downloadWarningMsg = new TextAsset("Download the game data?");
                break;
            case "update":
                TelletiaUpdater updater = scene.AddComponent<TelletiaUpdater>();
                updater.updateUrl = args[1];
                updater.currentVersion = int.Parse(args[2]);
                updater.windowTitle = new TextAsset("Mise à jour");
                updater.textMessage = new TextAsset("Télécharger la nouvelle version ?");
                break;
            case "share":
                TelletiaUploadData share = scene.AddComponent<TelletiaUploadData>();
                share.adress = args[1];
                if (args.Length > 5)
                {
                    share.sendMessageWhenDone = true;
                    share.message = FollowUp(args[5]);
                }
                // Arguments are address, share type, title and image path, with the path made
                // absolute against the current directory.
                start = () => share.ShareImage(args[2], args[3], Path.GetFullPath(args[4]));
                break;
            case "mail":
                // Read from messages.txt beside the program, not from the current directory; this
                // manager is added before the uploader so its Awake parses the texts first.
                scene.AddComponent<TelletiaMessageManager>().messages = new TextAsset(File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "messages.txt")));
                TelletiaUploadData mail = scene.AddComponent<TelletiaUploadData>();
                mail.adress = args[1];
                Texture2D texture = new Texture2D(2, 2);
                texture.LoadImage(File.ReadAllBytes(args[2]));
                // Each argument after the image is a recipient; photo.png is attached as
                // photo.jpg.
                start = () => mail.SendEmailList(args.Skip(3).ToList(), Path.GetFileNameWithoutExtension(args[2]) + ".jpg", texture);
                break;
            case "link":
                WebLinkBehaviour link = scene.AddComponent<WebLinkBehaviour>();
                link.autoStart = true;
                link.myLink = args[1];
                // InvariantCulture makes "0.2" mean 0.2 seconds on any machine locale.
                link.delay = float.Parse(args[2], CultureInfo.InvariantCulture);
                if (args.Length > 3)
                {
                    link.sendMessagesWhenDone = true;
                    link.messages = new[] { FollowUp(args[3]) };
                }
                break;
        }
        Run(scene, start);
    }

    /// <summary>A second object whose WebLinkBehaviour opens the link when sent ShowLink.</summary>
    static SendMessageObject FollowUp(string link)
    {
        GameObject follow = new GameObject("FollowUp");
        follow.AddComponent<WebLinkBehaviour>().myLink = link;
        return new SendMessageObject { target = follow, methodName = "ShowLink" };
    }

    /// <summary>
    /// Runs frames until Quit or LoadLevel, or until input has ended, every line is used and nothing
    /// is left running.
    /// </summary>
    static void Run(GameObject scene, Action start)
    {
        ConcurrentQueue<string> lines = new ConcurrentQueue<string>();
        bool inputEnded = false;
        TextReader input = Console.In;
        // Lines are read on a task so a blocking ReadLine never stalls the frame loop.
        Task.Run(() =>
        {
            string typed;
            while ((typed = input.ReadLine()) != null)
            {
                lines.Enqueue(typed.Trim());
            }
            inputEnded = true;
        });
        // Runs Awake and Start before start calls into the job.
        Engine.Frame();
        start?.Invoke();
        while (!Engine.ended)
        {
            // Read before the dequeue: inputEnded turns true only after the last line is queued,
            // so true plus an empty queue means every line is used.
            bool noMoreInput = inputEnded;
            string line;
            // A line is taken only once GUI.Button has used the previous click and set it back to
            // null.
            if (Engine.click == null && lines.TryDequeue(out line))
            {
                if (line == "resume")
                {
                    scene.SendMessage("OnApplicationPause", false);
                }
                else
                {
                    Engine.click = line;
                }
            }
            else if (Engine.click == null && noMoreInput && Engine.idle)
            {
                // No pending click, no input left, no coroutine or Invoke waiting: nothing more
                // can happen.
                break;
            }
            Engine.Frame();
            // Frames are paced in real time so WaitForSeconds and Invoke delays elapse.
            Thread.Sleep(10);
        }
    }
}
