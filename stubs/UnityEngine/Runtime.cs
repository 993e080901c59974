// Stand-in for the Unity engine: the GUI, application, log and value types that the scripts use.
using System;

namespace UnityEngine
{
    public struct Vector2
    {
        public float x;
        public float y;

        public Vector2(float x, float y)
        {
            (this.x, this.y) = (x, y);
        }
    }

    public struct Rect
    {
        public float x, y, width, height;

        public Rect(float x, float y, float width, float height)
        {
            (this.x, this.y, this.width, this.height) = (x, y, width, height);
        }
    }

    public enum NetworkReachability { NotReachable, ReachableViaCarrierDataNetwork, ReachableViaLocalAreaNetwork }

    public class TextAsset
    {
        public string text;

        public TextAsset(string text)
        {
            this.text = text;
        }
    }

    public class WaitForSeconds
    {
        internal float seconds;

        public WaitForSeconds(float seconds)
        {
            this.seconds = seconds;
        }
    }

    public class WaitForFixedUpdate
    {
    }

    /// <summary>
    /// Draws by printing: a window's title in brackets, its labels indented, its buttons in parentheses.
    /// </summary>
    public static class GUI
    {
        public delegate void WindowFunction(int id);

        public static Rect Window(int id, Rect clientRect, WindowFunction func, string text)
        {
            Engine.gui.AppendLine("[" + text + "]");
            func(id);
            return clientRect;
        }

        public static void Label(Rect position, string text)
        {
            Engine.gui.AppendLine("  " + text.Replace("\n", "\n  "));
        }

        /// <summary>True when the host clicked a button of that label, once it has been shown.</summary>
        public static bool Button(Rect position, string text)
        {
            string line = "  (" + text + ")" + Environment.NewLine;
            Engine.gui.Append(line);
            if (text != Engine.click || !Engine.lastGui.Contains(line)) return false;
            Engine.click = null;
            Engine.clicked = true;
            return true;
        }
    }

    public static class Screen
    {
        /// <summary>
        /// Fixed at 800 by 600 in this stub, unlike Unity, which gives the real screen size.
        /// </summary>
        public static int width => 800;
        public static int height => 600;
    }

    public static class Handheld
    {
        /// <summary>The device's spinner is not here: does nothing.</summary>
        public static void StartActivityIndicator()
        {
        }
    }

    public static class Application
    {
        /// <summary>
        /// Always a local network in this stub, unlike Unity, which can report NotReachable or a
        /// carrier network.
        /// </summary>
        public static NetworkReachability internetReachability => NetworkReachability.ReachableViaLocalAreaNetwork;

        public static void OpenURL(string url)
        {
            Console.WriteLine("OpenURL " + url);
        }

        public static void LoadLevel(string name)
        {
            // Loads nothing in this stub, only printing and ending the host's frame loop, unlike
            // Unity, which loads the named scene.
            Console.WriteLine("LoadLevel " + name);
            Engine.ended = true;
        }

        public static void Quit()
        {
            Console.WriteLine("Quit");
            Engine.ended = true;
        }
    }

    public static class Debug
    {
        public static void Log(object message)
        {
            Console.WriteLine(message);
        }

        public static void LogError(object message)
        {
            Console.WriteLine(message);
        }
    }

    public static class Random
    {
        static System.Random random = new System.Random();

        public static int Range(int min, int max)
        {
            return random.Next(min, max);
        }
    }
}
