// Stand-in for the Tenjin attribution SDK: records what it is sent and prints it.
using System.Collections.Generic;
using UnityEngine;

public class Tenjin
{
    private static readonly Dictionary<string, Tenjin> Instances = new Dictionary<string, Tenjin>();
    public static readonly List<string> Events = new List<string>();

    public string ApiKey { get; private set; }
    public bool Connected { get; private set; }

    public static Tenjin getInstance(string apiKey)
    {
        if (!Instances.TryGetValue(apiKey, out var instance)) Instances[apiKey] = instance = new Tenjin { ApiKey = apiKey };
        return instance;
    }

    public void Connect() { Connected = true; Record("connect"); }
    public void SendEvent(string eventName) { Record("event " + eventName); }
    public void SendEvent(string eventName, string eventValue) { Record("event " + eventName + "=" + eventValue); }

    /// <summary>
    /// The transactionId and signature are ignored and only whether a receipt exists is noted;
    /// nothing reaches Tenjin's servers.
    /// </summary>
    public void Transaction(string productId, string currencyCode, int quantity, double unitPrice, string transactionId, string receipt, string signature)
    {
        Record("transaction " + productId + " " + quantity + "x" + unitPrice + " " + currencyCode + (receipt != null ? " with receipt" : ""));
    }

    private static void Record(string line)
    {
        Events.Add(line);
        Debug.Log("[Tenjin] " + line);
    }
}
