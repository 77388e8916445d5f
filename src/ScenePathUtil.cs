/*
 * Builds a readable scene path for a Transform by walking up its parents and joining their names
 * with " > ".
 */
using System.Collections.Generic;
using UnityEngine;

public class ScenePathUtil {

    public static string GetFullPath (Transform t) {
        var list = new List<string> ();
        // The root is left out: starting at B under Root/A the result is "A > B", and a root or
        // null gives an empty string.
        while (t != null && t.parent != null) {
            list.Add (t.name);
            t = t.parent;
        }
        list.Reverse ();
        return string.Join (" > ", list.ToArray ());
    }
}
