// Stand-in for the Unity engine: the scene's behaviours, their messages, coroutines and the frame loop.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.Reflection;
using System.Text;

namespace UnityEngine
{
    /// <summary>
    /// The host's hooks: runs one frame, clicks a button by its label, clears the scene.
    /// </summary>
    public static class Engine
    {
        internal static List<MonoBehaviour> behaviours = new();
        internal static List<MonoBehaviour> fresh = new();
        internal static List<Routine> routines = new();
        internal static List<(double at, MonoBehaviour target, string name)> invokes = new();
        internal static StringBuilder gui = new();
        internal static int frame;
        static Stopwatch clock = Stopwatch.StartNew();
        internal static string lastGui = "";
        internal static bool clicked;

        /// <summary>The label of the button to click when it is next drawn; null once clicked.</summary>
        public static string click;
        /// <summary>Set by Quit and LoadLevel.</summary>
        public static bool ended;
        public static bool idle => routines.Count == 0 && invokes.Count == 0;
        internal static double time => clock.Elapsed.TotalSeconds;

        public static void Clear()
        {
            behaviours.Clear();
            fresh.Clear();
            routines.Clear();
            invokes.Clear();
            click = null;
            ended = false;
            lastGui = "";
            clicked = false;
        }

        /// <summary>
        /// Awake and OnEnable of new behaviours, then their Start; due Invokes; ready coroutines; OnGUI,
        /// printing what it drew when that changed.
        /// </summary>
        public static void Frame()
        {
            frame++;
            List<MonoBehaviour> started = new List<MonoBehaviour>(fresh);
            fresh.Clear();
            foreach (MonoBehaviour b in started)
            {
                Call(b, "Awake");
                if (b.enabled) Call(b, "OnEnable");
            }
            foreach (MonoBehaviour b in started)
            {
                if (b.enabled) Call(b, "Start");
            }
            foreach (var invoke in invokes.FindAll(i => i.at <= time))
            {
                invokes.Remove(invoke);
                Call(invoke.target, invoke.name);
            }
            foreach (Routine r in routines.FindAll(r => r.ready))
            {
                r.Step();
            }
            gui.Clear();
            foreach (MonoBehaviour b in behaviours.FindAll(b => b.enabled))
            {
                Call(b, "OnGUI");
            }
            string drawn = gui.ToString();
            if (clicked)
            {
                // What was drawn before the click is out of date: the next frame shows what follows.
                clicked = false;
                lastGui = "";
            }
            else if (drawn != lastGui && !ended)
            {
                lastGui = drawn;
                Console.Write(drawn);
            }
        }

        /// <summary>Calls a method of that name, public or not, printing what it throws.</summary>
        internal static void Call(object target, string name, object[] args = null)
        {
            MethodInfo method = target.GetType().GetMethod(name, BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance);
            try
            {
                method?.Invoke(target, args);
            }
            catch (TargetInvocationException e)
            {
                Print(e.InnerException);
            }
        }

        internal static void Print(Exception e)
        {
            Console.WriteLine(e.GetType().Name + ": " + e.Message);
        }
    }

    /// <summary>
    /// A running coroutine and what its last yield waits for.
    /// </summary>
    class Routine
    {
        IEnumerator body;
        int frame;
        double at;
        WWW www;

        internal Routine(IEnumerator body)
        {
            this.body = body;
        }

        internal bool ready => Engine.frame > frame && Engine.time >= at && (www == null || www.isDone);

        internal void Step()
        {
            bool running;
            try
            {
                running = body.MoveNext();
            }
            catch (Exception e)
            {
                Engine.Print(e);
                running = false;
            }
            if (!running)
            {
                Engine.routines.Remove(this);
                return;
            }
            frame = Engine.frame;
            WaitForSeconds wait = body.Current as WaitForSeconds;
            at = Engine.time + (wait == null ? 0 : wait.seconds);
            www = body.Current as WWW;
        }
    }

    public class GameObject
    {
        public string name;
        List<MonoBehaviour> components = new();

        public GameObject(string name)
        {
            this.name = name;
        }

        public T AddComponent<T>() where T : MonoBehaviour, new()
        {
            T component = new T();
            component.gameObject = this;
            components.Add(component);
            Engine.behaviours.Add(component);
            Engine.fresh.Add(component);
            return component;
        }

        /// <summary>Calls the method of that name on each of the object's behaviours.</summary>
        public void SendMessage(string methodName, object value = null)
        {
            foreach (MonoBehaviour component in components)
            {
                Engine.Call(component, methodName, value == null ? null : new object[] { value });
            }
        }
    }

    public class MonoBehaviour
    {
        public bool enabled = true;
        public GameObject gameObject;

        /// <summary>Runs the coroutine to its first yield at once, the rest in later frames.</summary>
        public void StartCoroutine(IEnumerator routine)
        {
            Routine r = new Routine(routine);
            Engine.routines.Add(r);
            r.Step();
        }

        public void Invoke(string methodName, float time)
        {
            Engine.invokes.Add((Engine.time + time, this, methodName));
        }
    }
}
