/*
 * Stores long, bool and double values in Unity's PlayerPrefs, which has no native slots for them.
 * Longs and doubles are written as strings and parsed back, and bools are written as the ints 0 or
 * 1. Each getter returns its default when the key is absent, and the long and double getters also
 * do so when the stored text does not parse.
 */
using System;
using UnityEngine;

public class PrefsUtil
{
    public PrefsUtil()
    {

    }

    public static long GetLong(string key, long defaultValue = 0)
    {
        if (!PlayerPrefs.HasKey(key))
            return defaultValue;

        string val = PlayerPrefs.GetString(key);

        long lVal = defaultValue;

        if (long.TryParse(val, out lVal))
            return lVal;

        return defaultValue;
    }

    public static void SetLong(string key, long val)
    {
        // Appending string.Empty turns the number into its decimal text, so 1234567890123 is
        // stored as "1234567890123" and GetLong parses it back.
        PlayerPrefs.SetString(key, val + string.Empty);
    }

    public static bool GetBool(string key, bool defaultValue = false)
    {
        if (!PlayerPrefs.HasKey(key))
            return defaultValue;

        int val = PlayerPrefs.GetInt(key, (defaultValue ? 1 : 0));

        // Any positive stored int reads as true, so 1 gives true, while 0 or a negative value
        // gives false.
        return (val > 0);
    }

    public static void SetBool(string key, bool val)
    {
        int iVal = (val) ? 1 : 0;

        PlayerPrefs.SetInt(key, iVal);
    }

    public static double GetDouble(string key, double defaultValue = 0.0)
    {
        if (!PlayerPrefs.HasKey(key))
        {
            Debug.LogWarning("Key: " + key + ", doesn't exist.  using default");
            return defaultValue;
        }

        // Both the missing-key path and the parse-failure path log a warning before falling back,
        // unlike GetLong, which falls back silently.
        string val = PlayerPrefs.GetString(key);

        Double dVal = defaultValue;

        if (Double.TryParse(val, out dVal))
            return dVal;

        Debug.LogWarning("Key: " + key + ", failed to parse as a Double");

        return defaultValue;
    }

    public static void SetDouble(string key, double val)
    {
        PlayerPrefs.SetString(key, val.ToString());
    }
}
