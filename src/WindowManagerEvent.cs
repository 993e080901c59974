using System;

/// <summary>
/// Which button of which message window was clicked.
/// </summary>
public class WindowManagerEvent : EventArgs
{
    public int windowID;
    public MyGuiWindowManager.WindowBtnState buttonState;
}
