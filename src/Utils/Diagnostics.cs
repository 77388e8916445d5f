/*
 * Formats tagged messages as "[Tag] [Class.cs] values" and sends them to the Unity console or
 * Crashlytics, or returns them as a string. Log2 and LogConditional carry Conditional attributes,
 * so calls to them are compiled out unless LOG_ENABLED or UNITY_EDITOR is defined. LogCrashlytics
 * and LogError2 always run, and the tag lists filter only Log2.
 */
using MelleVel.Dependency;
using Fabric.Crashlytics;
using System.Diagnostics;
using System.Collections.Generic;
using UnityEngine;

namespace MelleVel.Utils
{
	public class Diagnostics
	{
		public Diagnostics()
		{

		}

        public static readonly List<string> IgnoreTags = new List<string>();
        public static readonly List<string> AcceptTags = new List<string>();        
        /// <summary>
        /// Frame 0 is this getter and frame 1 is the logging method, so frame 2 is the class that
        /// called it: in Caller → Log2 → getter, it yields Caller. Shallower stacks use the deepest
        /// frame available.
        /// </summary>
        public static string CurrentClass
		{
			get
			{
				StackTrace Stack=new StackTrace();

                int FrameIndex = Mathf.Min(Stack.FrameCount - 1, 2);
                if (FrameIndex < 0)
                    return "{NoClass}";

				return Stack.GetFrame(FrameIndex).GetMethod().DeclaringType.Name;
			}
		}

        /// <summary>
        /// A non-empty AcceptTags works as an allow-list, and IgnoreTags is then not consulted.
        /// With AcceptTags {"Net"}, "Net" passes and "UI" is blocked. When AcceptTags is empty,
        /// every tag passes except those in IgnoreTags.
        /// </summary>
        private static bool TagAccepted(string Tag)
        {
            if (AcceptTags.Count > 0)
            {
                if (AcceptTags.Contains(Tag))
                    return true;

                return false;
            }

            if (IgnoreTags.Contains(Tag))
                return false;

            return true;
        }

        /// <summary>
        /// Each object is rendered through ObjectUtil.ObjectToString and the results are joined
        /// with ", ", so (3, null) becomes "3, null". The bold flag is fixed at false, so no tags
        /// are added. A null or empty array returns null, which string.Format inserts as empty
        /// text.
        /// </summary>
        private static string Format(params object[] objects)
        {
            var bold = false;

            var bs = string.Empty;
            var be = string.Empty;

            if (bold)
            {
                bs = "<b>";
                be = "</b>";
            }

            if (objects != null && objects.Length > 0)
            {
                var formatted = new string[objects.Length];

                for (var i = 0; i < objects.Length; i++)
                    formatted[i] = bs + ObjectUtil.ObjectToString(objects[i]) + be;

                string message = string.Join(", ", formatted);

                return message;
            }

            return null;
        }

        [Conditional("LOG_ENABLED"), Conditional("UNITY_EDITOR")]
		public static void Log2 (string Tag, params object[] objects)
		{
            if (!TagAccepted(Tag))
                return;

            var message = string.Format("[{0}] [{1}.cs] {2}", Tag, CurrentClass, Format(objects));

            if (!string.IsNullOrEmpty(message))
            {                
                UnityEngine.Debug.Log(message);
            }
        }

        /// <summary>
        /// Runs the action only when v is true, and the whole call exists only under the same
        /// compile symbols as Log2.
        /// </summary>
        [Conditional("LOG_ENABLED"), Conditional("UNITY_EDITOR")]
        public static void LogConditional (bool v, System.Action p)
        {
            if (!v)
                return;

            p();

        }

        public static void LogCrashlytics(string Tag, params object[] objects)
        {
            var message = string.Format("[{0}] [{1}.cs] {2}",
                Tag,
                CurrentClass,
                Format(objects));

            Crashlytics.Log(message);
        }

        public static string LogError2(string Tag, params object[] objects)
        {
            var message = string.Format("[{0}] [{1}.cs] {2}", Tag, CurrentClass, Format(objects));
            return message;
        }
    }
}
