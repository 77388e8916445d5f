// Stand-in for the Amplitude analytics SDK: records what it is sent and prints it.
using System.Collections.Generic;
using UnityEngine;

public class Amplitude
{
    public static Amplitude Instance { get; } = new Amplitude();
    public static Amplitude getInstance() { return Instance; }

    public bool logging;
    public string ApiKey { get; private set; }
    public string UserId { get; private set; }
    public bool OptOut { get; private set; }
    public bool TrackSessions { get; private set; }
    public readonly List<KeyValuePair<string, IDictionary<string, object>>> Events = new List<KeyValuePair<string, IDictionary<string, object>>>();
    public readonly Dictionary<string, object> UserProperties = new Dictionary<string, object>();
    public readonly List<string> Revenues = new List<string>();

    public void init(string apiKey) { ApiKey = apiKey; Debug.Log("[Amplitude] init"); }
    public void trackSessionEvents(bool enabled) { TrackSessions = enabled; }
    public void setOptOut(bool optOut) { OptOut = optOut; }
    public void setUserId(string userId) { UserId = userId; Debug.Log("[Amplitude] setUserId " + userId); }

    public void setUserProperty(string property, object value)
    {
        UserProperties[property] = value;
        Debug.Log("[Amplitude] setUserProperty " + property + "=" + value);
    }

    public void setUserProperties(IDictionary<string, object> properties)
    {
        foreach (var p in properties) UserProperties[p.Key] = p.Value;
        Debug.Log("[Amplitude] setUserProperties " + Sdks.Text.Of(properties));
    }

    // An opted-out user's events are dropped, as the SDK does.
    public void logEvent(string eventName, IDictionary<string, object> properties)
    {
        if (OptOut) return;
        Events.Add(new KeyValuePair<string, IDictionary<string, object>>(eventName, properties));
        Debug.Log("[Amplitude] logEvent " + eventName + " " + Sdks.Text.Of(properties));
    }

    /// <summary>
    /// The receipt and signature are ignored and nothing is sent, while the SDK attaches them to
    /// the revenue event it logs.
    /// </summary>
    public void logRevenue(string productId, int quantity, double price, string receipt, string receiptSignature)
    {
        if (OptOut) return;
        var line = productId + " x" + quantity + " " + price;
        Revenues.Add(line);
        Debug.Log("[Amplitude] logRevenue " + line);
    }
}
