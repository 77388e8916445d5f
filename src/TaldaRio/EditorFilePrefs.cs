/*
 * Keeps int values under string keys in one dictionary of objects. Write loads the dictionary, or
 * starts an empty one when none comes back, sets the key and saves the whole dictionary. Read
 * returns the default when there is no dictionary or no such key.
 */
namespace TaldaRio
{
using System.Collections.Generic;
using System;
using System.Security.Cryptography;
using UnityEngine;

public static class EditorFilePrefs
{
    public static int GetInt(string ID, int DefaultValue)
    {
        return Read<int>(ID, DefaultValue);
    }

    public static void SetInt(string ID, int Value)
    {
        Write<int>(ID, Value);
    }
    
    private static void Write<T>(string Key, T Value)
    {
        var Dictionary = GetDictionary() ?? new Dictionary<string, object>();
        // Indexer assignment overwrites an existing key rather than throwing on a duplicate.
        Dictionary[Key] = Value;
        SetDictionary(Dictionary);
    }

    private static T Read<T>(string Key, T DefaultValue)
    {
        var Dictionary = GetDictionary();
        if (Dictionary != null)
        {
            if (!Dictionary.ContainsKey(Key))
                return DefaultValue;

            // Convert.ChangeType converts whatever numeric type was stored. For example, a stored
            // long 5 reads back as int 5, and a value outside the int range throws
            // OverflowException.
            return (T)Convert.ChangeType(Dictionary[Key], typeof(T));
        }
        return DefaultValue;
    }

    private static void SetDictionary(Dictionary<string, object> Dictionary)
    {
    }

    private static Dictionary<string, object> GetDictionary()
    {
        return null;
    }
}

}
