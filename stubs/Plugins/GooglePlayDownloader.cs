// Stand-in for Google's Android expansion file plugin: the device's storage is the folder EXTERNAL_STORAGE names, the store's download servers the folder OBB_DOWNLOAD names.
using System;
using System.IO;
using System.Linq;
using System.Threading.Tasks;

/// <summary>
/// Finds the expansion files in &lt;EXTERNAL_STORAGE&gt;/Android/obb and fetches the main one.
/// </summary>
public static class GooglePlayDownloader
{
    static string storage => Environment.GetEnvironmentVariable("EXTERNAL_STORAGE");
    static string obbFolder => Path.Combine(storage, "Android", "obb");

    public static bool RunningOnAndroid()
    {
        return storage != null;
    }

    public static string GetExpansionFilePath()
    {
        return Directory.Exists(storage) ? obbFolder : null;
    }

    public static string GetMainOBBPath(string expPath)
    {
        return Find(expPath, "main");
    }

    public static string GetPatchOBBPath(string expPath)
    {
        return Find(expPath, "patch");
    }

    static string Find(string folder, string kind)
    {
        return Directory.Exists(folder) ? Directory.GetFiles(folder, kind + ".*.obb").FirstOrDefault() : null;
    }

    /// <summary>Copies the main file in the background; it appears under its name only once whole.</summary>
    public static void FetchOBB()
    {
        Task.Run(() =>
        {
            string source = Find(Environment.GetEnvironmentVariable("OBB_DOWNLOAD"), "main");
            string target = Path.Combine(Directory.CreateDirectory(obbFolder).FullName, Path.GetFileName(source));
            File.Copy(source, target + ".part", true);
            File.Move(target + ".part", target);
        });
    }
}
