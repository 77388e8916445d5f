// Stand-in helper for the SDK stand-ins: runs an SDK callback a number of frames later, as the
// real SDKs answer from their native side on a later frame.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace Sdks
{
    internal static class Later
    {
        public static void Run(int frames, Action action)
        {
            Action tick = null;
            tick = () =>
            {
                if (--frames > 0) return;
                EngineHost.OnFrame -= tick;
                action();
            };
            EngineHost.OnFrame += tick;
        }
    }
}

namespace Sdks
{
    internal static class Text
    {
        public static string Of<T>(IEnumerable<KeyValuePair<string, T>> pairs)
        {
            return pairs == null ? "{}" : "{" + string.Join(", ", pairs.Select(p => p.Key + "=" + p.Value)) + "}";
        }
    }
}
