/*
 * Each test sets process-wide state (the console's input and output, environment variables and the
 * engine's statics) before calling the host's Main, so tests run one at a time, as the assembly
 * attribute makes them. The class starts one local server on a free loopback port, rooted in a
 * temporary folder where Write puts files for it to serve and where posted uploads and mail
 * attachments land. Storage builds a fake device storage and points EXTERNAL_STORAGE at it, and
 * Run feeds typed lines as input and returns all that was printed.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Net;
using System.Net.Http;
using System.Net.Sockets;
using System.Threading;
using System.Threading.Tasks;
using UnityEngine;
using Xunit;
using static MyGuiWindowManager;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// Runs each job from the host example's entry point, typed clicks in and printed lines out, against
/// the server stand-in started in a folder of the tests' own.
/// </summary>
public class JobTests
{
    /// <summary>
    /// Must stay declared before url: static initializers run in order, and StartServer reads
    /// folder.
    /// </summary>
    static readonly string folder = Directory.CreateTempSubdirectory().FullName;
    static readonly string url = StartServer();
    static readonly HttpClient client = new HttpClient();

    static string StartServer()
    {
        // Port 0 lets the system pick a free port, released at once for the server to bind.
        TcpListener probe = new TcpListener(IPAddress.Loopback, 0);
        probe.Start();
        string address = "http://127.0.0.1:" + ((IPEndPoint)probe.LocalEndpoint).Port;
        probe.Stop();
        string[] args = { "--urls", address, "--contentRoot", folder, "--Logging:LogLevel:Default=Warning" };
        Task.Run(() => Server.Main(args));
        // Polls up to 100 times, 100 ms apart, until a GET gets any response; even a 404 counts,
        // as only the task's success is checked.
        for (int i = 0; i < 100 && !Task.Run(() => new HttpClient().GetAsync(address)).ContinueWith(t => t.IsCompletedSuccessfully).Result; i++)
        {
            Thread.Sleep(100);
        }
        return address;
    }

    static string Run(string typed, params string[] args)
    {
        StringWriter output = new StringWriter();
        // Main's reader thread reads this string, and its end lets the job stop once idle.
        Console.SetIn(new StringReader(typed));
        Console.SetOut(output);
        // Main runs on a task so a job that never ends fails here after 30 seconds instead of
        // hanging the run.
        Assert.True(Task.Run(() => Program.Main(args)).Wait(30000), "the job did not end");
        return output.ToString();
    }

    static string Write(string name, string text)
    {
        File.WriteAllText(name = Path.Combine(folder, name), text);
        return name;
    }

    /// <summary>A device whose storage holds nothing, or a zipped main OBB with a.bin and b.bin.</summary>
    static string Storage(bool withObb)
    {
        string storage = Directory.CreateTempSubdirectory().FullName;
        string obbFolder = Directory.CreateDirectory(storage + "/Android/obb").FullName;
        if (withObb)
        {
            using ZipArchive zip = ZipFile.Open(Path.Combine(obbFolder, "main.1.app.obb"), ZipArchiveMode.Create);
            // Empty entries, named as the zipped-OBB tests request them.
            zip.CreateEntry("a.bin");
            zip.CreateEntry("b.bin");
        }
        // Process-wide, and left set for later tests.
        Environment.SetEnvironmentVariable("EXTERNAL_STORAGE", storage);
        return obbFolder;
    }

    [Theory]
    [InlineData(WindowType.okBtn, "OK", WindowBtnState.Ok)]
    [InlineData(WindowType.YesNoBtn, "Yes", WindowBtnState.Yes)]
    [InlineData(WindowType.YesNoBtn, "No", WindowBtnState.No)]
    public void WindowButtonRaisesItsEvent(WindowType type, string label, WindowBtnState state)
    {
        Engine.Clear();
        MyGuiWindowManager manager = new GameObject("Windows").AddComponent<MyGuiWindowManager>();
        List<WindowManagerEvent> events = new List<WindowManagerEvent>();
        manager.onButtonWindowChanged += (sender, e) => events.Add(e);
        manager.createMessageWindow(7, new Vector2(300, 100), "Title", "Text", type);
        // The first frame prints the window and keeps it as lastGui; only the second frame's
        // Button finds the label in it and clicks.
        Engine.click = label;
        Engine.Frame();
        Engine.Frame();
        Assert.Equal(7, Assert.Single(events).windowID);
        Assert.Equal(state, events[0].buttonState);
    }

    [Fact]
    public void ObbLoaderLoadsTheMainFileThenTheNextScene()
    {
        Storage(true);
        Assert.EndsWith("LoadLevel scene02\n", Run("", "obb", "scene02"));
    }

    [Theory]
    [InlineData(null, "only on Android")]
    [InlineData("/nonexistent", "No external storage.")]
    public void ObbLoaderWithoutStorageShowsAnErrorWhoseOkQuits(string storage, string message)
    {
        // Null removes the variable, so the job is not on Android; "/nonexistent" is storage that
        // does not exist.
        Environment.SetEnvironmentVariable("EXTERNAL_STORAGE", storage);
        string output = Run("OK\n", "obb", "scene02");
        Assert.Contains(message, output);
        Assert.EndsWith("Quit\n", output);
    }

    [Theory]
    [InlineData(true, "a.bin", "b.bin")]
    [InlineData(false, "a.bin", "c.bin", "b.bin")]
    public void ZippedObbLoadsEachEntryOrStopsAtAMissingOne(bool loads, params string[] entries)
    {
        Storage(true);
        // c.bin is not in the archive Storage built, so its jar read throws "c.bin is not in ..."
        // and the job shows that error instead of loading on.
        string output = Run("", ["obb", "scene02", .. entries]);
        Assert.Equal(loads, output.Contains("LoadLevel scene02"));
        Assert.Equal(!loads, output.Contains("Download process error\n  c.bin is not in"));
    }

    [Theory]
    [InlineData("Yes", "LoadLevel scene02\n")]
    [InlineData("No", "Quit\n")]
    public void NoMainObbAsksWhetherToFetchIt(string answer, string end)
    {
        string store = Storage(true);
        // The first Storage holds the main file and serves as the download source; the second
        // repoints EXTERNAL_STORAGE at an empty device.
        Storage(false);
        Environment.SetEnvironmentVariable("OBB_DOWNLOAD", store);
        string output = Run(answer + "\n", "obb", "scene02", "a.bin");
        Assert.Contains("[Information]", output);
        Assert.EndsWith(end, output);
    }

    [Fact]
    public void UpdateCheckOffersANewerVersionAndOpensItsLink()
    {
        // Version 5 against the running 3 is newer, so the window is offered.
        Write("version.txt", "5\nhttp://localhost/app.apk\n");
        string output = Run("Yes\n", "update", url + "/version.txt", "3");
        Assert.Contains("[Mise à jour]", output);
        Assert.EndsWith("OpenURL http://localhost/app.apk\n", output);
    }

    [Theory]
    [InlineData("5\nhttp://localhost/app.apk", "No update found")]
    [InlineData("five\nhttp://localhost/app.apk", "Invalide File")]
    public void UpdateCheckOpensNoWindowUnlessNewer(string file, string log)
    {
        Write("same.txt", file);
        string output = Run("resume\n", "update", url + "/same.txt", "5");
        // The log appears twice: once from the first check and once after "resume" sends
        // OnApplicationPause(false).
        Assert.Equal(log + "\n" + log + "\n", output);
    }

    [Theory]
    [InlineData("facebook", "OpenURL http")]
    [InlineData("mail", "OpenURL mailto:?subject=La%20Fabrique%20Cubiste&body=http")]
    public void SharePostsThePhotoAndOpensItsLink(string shareType, string opened)
    {
        string output = Run("", "share", url + "/share", shareType, "Titre", Write("shared.jpg", "photo " + shareType));
        string line = output.Substring(output.IndexOf("OpenURL")).TrimEnd();
        Assert.StartsWith(opened, line);
        // The link is the last http in the line, past the mailto prefix; fetching it must give
        // back the posted bytes.
        Assert.Equal("photo " + shareType, client.GetStringAsync(line.Substring(line.LastIndexOf("http"))).Result);
    }

    [Theory]
    [InlineData("/missing")]
    [InlineData("/mail")]
    public void ShareErrorShowsErreurWhoseOkSendsTheMessage(string path)
    {
        // /missing gets a 404 and /mail never answers "OK " with a link, so both paths end in the
        // ERREUR window.
        string output = Run("OK\n", "share", url + path, "facebook", "Titre", Write("shared.jpg", "photo"), "http://localhost/next");
        Assert.Contains("[ERREUR]", output);
        Assert.EndsWith("OpenURL http://localhost/next\n", output);
    }

    /// <summary>Mails a 3x2 PNG to the recipients.</summary>
    static string Mail(params string[] recipients)
    {
        string image = Path.Combine(folder, "photo.png");
        using (FileStream png = File.Create(image))
        {
            // 24 zero bytes are 3 by 2 pixels of 4 channels.
            new StbImageWriteSharp.ImageWriter().WritePng(new byte[24], 3, 2, StbImageWriteSharp.ColorComponents.RedGreenBlueAlpha, png);
        }
        return Run("", ["mail", url + "/mail", image, .. recipients]);
    }

    [Fact]
    public void MailSendsTheJpegToEachRecipient()
    {
        string output = Mail("ann@example.org", "bob@example.org");
        Assert.Contains("[Envoi 2/2]", output);
        Assert.Contains("[Information]", output);
        foreach (string recipient in new[] { "ann@example.org", "bob@example.org" })
        {
            // The server keeps each attachment as mail/<recipient>/photo.jpg.
            StbImageSharp.ImageResult jpeg = StbImageSharp.ImageResult.FromMemory(File.ReadAllBytes(Path.Combine(folder, "mail", recipient, "photo.jpg")));
            Assert.Equal((3, 2), (jpeg.Width, jpeg.Height));
        }
    }

    [Fact]
    public void MailListsOnlyTheFailedRecipient()
    {
        // "nobody" fails MailAddress.TryCreate, so only that recipient gets a reason instead of
        // "ok".
        string output = Mail("ann@example.org", "nobody", "bob@example.org");
        Assert.EndsWith("[Erreur]\n  Échec de l'envoi à:\n  nobody\n  \n  (OK)\n", output);
    }

    [Fact]
    public void LinkOpensAfterItsDelayThenTheFollowUp()
    {
        // The space is sent as %20, and the follow-up opens after the 0.2 second delay.
        Assert.Equal("OpenURL http://localhost/a%20b\nOpenURL http://localhost/next\n", Run("", "link", "http://localhost/a b", "0.2", "http://localhost/next"));
    }

    [Fact]
    public void MalformedLinkOpensAndSendsNothing()
    {
        Assert.DoesNotContain("OpenURL", Run("", "link", "not a link", "0", "http://localhost/next"));
    }
}
