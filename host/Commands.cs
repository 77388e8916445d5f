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
    /// The player's input, one command a line: tap, touch, key, wait, pause, resume, quit, screen (see Program).
    /// </summary>
    public static class Commands
    {
        // Words, or "quoted words" for names with spaces.
        static string[] Words(string line) => Regex.Matches(line, "\"([^\"]*)\"|(\\S+)").Select(m => m.Groups[1].Success ? m.Groups[1].Value : m.Value).ToArray();

        /// <summary>The command can run now: a tap or touch once the object it names is shown.</summary>
        public static bool Ready(string line)
        {
            var words = Words(line);
            return !(words.Length >= 2 && (words[0] == "tap" || words[0] == "touch")) || Named(words[1]).Count > 0;
        }

        public static void Run(string line)
        {
            var words = Words(line);
            if (words.Length == 0 || words[0].StartsWith("#")) return;
            try
            {
                switch (words[0])
                {
                    case "tap" when words.Length >= 2: Tap(words[1], words.ElementAtOrDefault(2), words.Skip(3).ToArray()); break;
                    case "touch" when words.Length == 2: Touch(words[1]); break;
                    // Game time keeps to the clock, so the game's web requests answer within its own timeouts.
                    case "wait" when words.Length == 2: Boot.RunUntil(() => false, float.Parse(words[1], System.Globalization.CultureInfo.InvariantCulture)); break;
                    case "key" when words.Length == 2: Input.SimulateKeyDown(Enum.Parse<KeyCode>(words[1], true)); EngineHost.Step(); break;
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
        /// A finger's tap on the active world object of that name: a touch at its screen point
        /// (Camera.main) begins one frame and ends the next, for TouchController to cast and handle.
        /// </summary>
        public static void Touch(string name)
        {
            var go = Named(name).FirstOrDefault() ?? throw new ArgumentException("no active object named " + name);
            var at = (Vector2)Camera.main.WorldToScreenPoint(go.transform.position);
            foreach (var phase in new[] { TouchPhase.Began, TouchPhase.Ended })
            {
                Input.SimulateTouches(new UnityEngine.Touch { phase = phase, position = at });
                EngineHost.Step();
            }
        }

        /// <summary>The active objects of that name, in the screen's order; "Name#n", when no object is named so, the n-th of those named Name (from 1).</summary>
        static System.Collections.Generic.List<GameObject> Named(string name)
        {
            var shown = Roots().SelectMany(Shown).ToList();
            var named = shown.Where(g => g.name == name).ToList();
            var nth = Regex.Match(name, "^(.*)#([0-9]+)$");
            return named.Count > 0 || !nth.Success ? named : shown.Where(g => g.name == nth.Groups[1].Value).Skip(int.Parse(nth.Groups[2].Value) - 1).Take(1).ToList();
        }

        static System.Collections.Generic.IEnumerable<GameObject> Roots() => EngineHost.AllObjects.Where(g => g.transform.parent == null && g.activeInHierarchy);

        static System.Collections.Generic.IEnumerable<GameObject> Shown(GameObject go) =>
            Enumerable.Range(0, go.transform.childCount).Select(i => go.transform.GetChild(i).gameObject).Where(c => c.activeSelf).SelectMany(Shown).Prepend(go);

        /// <summary>Prints the active objects as an indented tree with the texts they show.</summary>
        public static void Screen()
        {
            var sb = new StringBuilder();
            foreach (var go in Roots()) Print(go.transform, 0, sb);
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
