/*
 * Callers store windows by integer ID, and each OnGUI pass draws every stored window with its
 * label and, for okBtn or YesNoBtn, its buttons. A press removes that window and then notifies
 * subscribers with its ID and button. Windows of type normal have no button, so they stay until
 * removeWindow or removeAllWindow. Awake publishes the component as the static instance.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

/// <summary>
/// Keeps the message windows by ID and draws them centred; a button click closes its window and raises
/// onButtonWindowChanged.
/// </summary>
public class MyGuiWindowManager : MonoBehaviour
{
    public enum WindowType { normal, okBtn, YesNoBtn }
    public enum WindowBtnState { Ok, Yes, No }

    public static MyGuiWindowManager instance;
    public event EventHandler<WindowManagerEvent> onButtonWindowChanged;

    class MessageWindow
    {
        public Vector2 size;
        public string title;
        public string text;
        public WindowType type;
    }

    /// <summary>
    /// Sorted, so windows are drawn in ascending ID order.
    /// </summary>
    private SortedDictionary<int, MessageWindow> windows = new SortedDictionary<int, MessageWindow>();

    void Awake()
    {
        instance = this;
    }

    public void createMessageWindow(int id, Vector2 size, string title, string text, WindowType type)
    {
        // An existing ID is replaced, not duplicated.
        windows[id] = new MessageWindow { size = size, title = title, text = text, type = type };
    }

    public void removeWindow(int id)
    {
        windows.Remove(id);
    }

    public void removeAllWindow()
    {
        windows.Clear();
    }

    void OnGUI()
    {
        // A click may close windows, so the loop runs on a copy of the IDs.
        foreach (int id in new List<int>(windows.Keys))
        {
            MessageWindow w;
            if (windows.TryGetValue(id, out w))
            {
                // Centred: a 300 by 100 window on an 800 by 600 screen sits at 250, 250.
                GUI.Window(id, new Rect((Screen.width - w.size.x) / 2, (Screen.height - w.size.y) / 2, w.size.x, w.size.y), drawWindow, w.title);
            }
        }
    }

    void drawWindow(int id)
    {
        MessageWindow w = windows[id];
        GUI.Label(new Rect(10, 25, w.size.x - 20, w.size.y - 65), w.text);
        if (w.type == WindowType.okBtn && GUI.Button(new Rect(w.size.x / 2 - 40, w.size.y - 35, 80, 25), "OK"))
        {
            click(id, WindowBtnState.Ok);
        }
        // Because of the else, one draw presses at most one of Yes and No, and No is not drawn
        // once Yes is pressed.
        if (w.type == WindowType.YesNoBtn && GUI.Button(new Rect(w.size.x / 2 - 90, w.size.y - 35, 80, 25), "Yes"))
        {
            click(id, WindowBtnState.Yes);
        }
        else if (w.type == WindowType.YesNoBtn && GUI.Button(new Rect(w.size.x / 2 + 10, w.size.y - 35, 80, 25), "No"))
        {
            click(id, WindowBtnState.No);
        }
    }

    void click(int id, WindowBtnState state)
    {
        // Removed before the event, so a handler may open a new window under the same ID and keep
        // it.
        windows.Remove(id);
        if (onButtonWindowChanged != null)
        {
            onButtonWindowChanged(this, new WindowManagerEvent { windowID = id, buttonState = state });
        }
    }
}
