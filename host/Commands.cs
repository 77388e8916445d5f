using System;
using System.ComponentModel;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Text.RegularExpressions;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Host
{
    /// <summary>
    /// The player's input, one command a line: tap, touch, wait, pause, resume, quit, screen (see Program).
    /// </summary>
    public static class Commands
    {
        public static void Run(string line)
        {
            // Words, or "quoted words" for names with spaces.
            var words = Regex.Matches(line, "\"([^\"]*)\"|(\\S+)").Select(m => m.Groups[1].Success ? m.Groups[1].Value : m.Value).ToArray();
            if (words.Length == 0 || words[0].StartsWith("#")) return;
            try
            {
                switch (words[0])
                {
                    case "tap" when words.Length >= 2: Tap(words[1], words.ElementAtOrDefault(2), words.Skip(3).ToArray()); break;
                    case "touch" when words.Length == 2: Touch(words[1]); break;
                    case "wait" when words.Length == 2: EngineHost.RunSeconds(float.Parse(words[1], System.Globalization.CultureInfo.InvariantCulture)); break;
                    case "pause": EngineHost.Pause(); EngineHost.Step(); break;
                    case "resume": EngineHost.Resume(); EngineHost.Step(); break;
                    case "quit": EngineHost.Quit(); break;
                    case "screen": Screen(); break;
                    default: Console.WriteLine("[host] unknown command: " + line); break;
                }
            }
            catch (Exception e)
            {
                Console.WriteLine("[host] " + line + ": " + (e is TargetInvocationException t ? t.InnerException.ToString() : e.Message));
            }
        }

        /// <summary>
        /// Calls a public method of a component on an active object of that name, as a button or
        /// touch handler would (no method: presses the object's Button), then runs a frame. The
        /// arguments are converted from text to the method's parameter types (enums by name).
        /// </summary>
        public static void Tap(string name, string method, params string[] args)
        {
            var objects = Named(name);
            if (objects.Count == 0) throw new ArgumentException("no active object named " + name);
            if (method == null)
            {
                var button = objects.Select(g => g.GetComponent<Button>()).FirstOrDefault(b => b != null);
                if (button == null) throw new ArgumentException(name + " has no Button");
                button.onClick.Invoke();
            }
            else
            {
                var found = objects.SelectMany(g => g.GetComponents<MonoBehaviour>())
                    .SelectMany(c => c.GetType().GetMethods().Where(m => m.Name == method && m.GetParameters().Length == args.Length).Select(m => (c, m)))
                    .FirstOrDefault();
                if (found.m == null) throw new ArgumentException(name + " has no public method " + method + " taking " + args.Length + " argument(s)");
                var types = found.m.GetParameters().Select(p => p.ParameterType).ToArray();
                found.m.Invoke(found.c, args.Select((a, i) => TypeDescriptor.GetConverter(types[i]).ConvertFromInvariantString(a)).ToArray());
            }
            EngineHost.Step();
        }

        /// <summary>
        /// The active objects of that name; "Name@n" picks the n-th (from 0) of them in the order
        /// the screen command lists them.
        /// </summary>
        static System.Collections.Generic.List<GameObject> Named(string name)
        {
            var at = Regex.Match(name, "^(.+)@(\\d+)$");
            if (!at.Success) return EngineHost.AllObjects.Where(g => g.name == name && g.activeInHierarchy).ToList();
            var listed = new System.Collections.Generic.List<GameObject>();
            void Walk(Transform t)
            {
                if (t.name == at.Groups[1].Value) listed.Add(t.gameObject);
                for (int i = 0; i < t.childCount; i++) if (t.GetChild(i).gameObject.activeSelf) Walk(t.GetChild(i));
            }
            foreach (var go in EngineHost.AllObjects.Where(g => g.transform.parent == null && g.activeInHierarchy)) Walk(go.transform);
            return listed.Skip(int.Parse(at.Groups[2].Value)).Take(1).ToList();
        }

        /// <summary>
        /// A finger's tap on the active world object of that name: a touch at its screen point
        /// (Camera.main) begins one frame and ends the next, for TouchController to cast and handle.
        /// </summary>
        public static void Touch(string name)
        {
            var go = EngineHost.AllObjects.FirstOrDefault(g => g.name == name && g.activeInHierarchy) ?? throw new ArgumentException("no active object named " + name);
            var at = (Vector2)Camera.main.WorldToScreenPoint(go.transform.position);
            foreach (var phase in new[] { TouchPhase.Began, TouchPhase.Ended })
            {
                Input.SimulateTouches(new UnityEngine.Touch { phase = phase, position = at });
                EngineHost.Step();
            }
        }

        /// <summary>Prints the active objects as an indented tree with the texts they show.</summary>
        public static void Screen()
        {
            var sb = new StringBuilder();
            foreach (var go in EngineHost.AllObjects.Where(g => g.transform.parent == null && g.activeInHierarchy)) Print(go.transform, 0, sb);
            Console.Write(sb.ToString());
        }

        static void Print(Transform t, int depth, StringBuilder sb)
        {
            var texts = t.GetComponents<Text>().Select(x => x.text).Concat(t.GetComponents<TMP_Text>().Select(x => x.text)).Where(x => !string.IsNullOrEmpty(x));
            sb.Append(' ', depth * 2).Append(t.name);
            foreach (var text in texts) sb.Append(" \"").Append(text.Replace("\n", "\\n")).Append('"');
            sb.AppendLine();
            for (int i = 0; i < t.childCount; i++)
            {
                if (t.GetChild(i).gameObject.activeSelf) Print(t.GetChild(i), depth + 1, sb);
            }
        }
    }
}
