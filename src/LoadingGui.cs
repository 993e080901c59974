using UnityEngine;

/// <summary>
/// Shows loading progress: a bar with its percentage, or the platform's own activity indicator.
/// </summary>
public class LoadingGui : MonoBehaviour
{
    public enum LoadingGuiType { Normal, UndeterminedNative }

    public LoadingGuiType loadingBarType;
    /// <summary>From 0 to 1.</summary>
    public float LoadingPercent;

    void OnGUI()
    {
        if (loadingBarType == LoadingGuiType.Normal)
        {
            int filled = (int)(LoadingPercent * 20);
            GUI.Label(new Rect(20, Screen.height - 50, Screen.width - 40, 30),
                      new string('#', filled) + new string('-', 20 - filled) + string.Format(" {0:0}%", LoadingPercent * 100f));
        }
        else
        {
            Handheld.StartActivityIndicator();
        }
    }
}
