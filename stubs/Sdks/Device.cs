// Stand-in helper for the SDK stand-ins: what an SDK keeps on the device (an account, a push token),
// as a small text file in the data folder (Application.persistentDataPath), so each data folder is
// a device and a user of its own.
using System;
using System.IO;
using UnityEngine;

namespace Sdks
{
    internal static class Device
    {
        /// <summary>The file's non-empty lines; a missing file is first written with one new id (prefix and random hex).</summary>
        public static string[] Lines(string file, string prefix)
        {
            var path = Path.Combine(Application.persistentDataPath, file);
            if (!File.Exists(path)) File.WriteAllText(path, prefix + Guid.NewGuid().ToString("N").Substring(0, 16) + "\n");
            return Array.FindAll(File.ReadAllLines(path), l => l.Trim().Length > 0);
        }
    }
}
