// Stand-in for the IronSource ads SDK: after init, a rewarded video that always completes (opened,
// started, ended, rewarded, closed on the next frames) and an offerwall whose one offer is completed
// each time it is shown (opened, credited with OfferCredits, closed).
using System;
using System.Collections.Generic;
using UnityEngine;

public class IronSource
{
    public static IronSource Agent { get; } = new IronSource();

    /// <summary>What the offerwall's offer credits when completed.</summary>
    public const int OfferCredits = 20;

    public bool Initialized { get; private set; }
    public string UserId { get; private set; }
    public bool Consent { get; private set; }

    public void init(string appKey)
    {
        Initialized = true;
        Debug.Log("[IronSource] init " + appKey);
        Sdks.Later.Run(1, () => IronSourceEvents.RaiseAvailability(true));
        Sdks.Later.Run(1, () => IronSourceEvents.RaiseOfferwallAvailability(true));
    }

    public void setUserId(string userId) { UserId = userId; }
    public void setConsent(bool consent) { Consent = consent; }
    /// <summary>
    /// Empty here, while the SDK checks its adapters and logs the result.
    /// </summary>
    public void validateIntegration() { }
    public void onApplicationPause(bool paused) { }
    /// <summary>
    /// True as soon as init has run, since nothing is loaded; the SDK answers whether a video is
    /// actually loaded and ready.
    /// </summary>
    public bool isRewardedVideoAvailable() { return Initialized; }
    public bool isOfferwallAvailable() { return Initialized; }

    public void showRewardedVideo(string placementName)
    {
        Debug.Log("[IronSource] showRewardedVideo " + placementName);
        if (!Initialized)
        {
            Sdks.Later.Run(1, () => IronSourceEvents.RaiseShowFailed(new IronSourceError(509, "No ads to show")));
            return;
        }
        IronSourceEvents.PlayRewardedVideo(placementName);
    }

    public void showOfferwall()
    {
        Debug.Log("[IronSource] showOfferwall");
        if (!Initialized)
        {
            Sdks.Later.Run(1, () => IronSourceEvents.RaiseOfferwallShowFailed(new IronSourceError(509, "Offerwall not available")));
            return;
        }
        // Every show credits OfferCredits with no user action, unlike the real offerwall, which
        // credits only offers the user completes.
        IronSourceEvents.PlayOfferwall(OfferCredits);
    }
}

public class IronSourceConfig
{
    public static IronSourceConfig Instance { get; } = new IronSourceConfig();
    public bool ClientSideCallbacks { get; private set; }
    /// <summary>
    /// Only stored: credits are raised whether or not this is set, whereas the SDK sends offerwall
    /// credit callbacks to the client only when it is enabled.
    /// </summary>
    public void setClientSideCallbacks(bool status) { ClientSideCallbacks = status; }
}

public class IronSourceError
{
    private readonly int mCode;
    private readonly string mDescription;
    public IronSourceError(int code, string description) { mCode = code; mDescription = description; }
    public int getCode() { return mCode; }
    public int getErrorCode() { return mCode; }
    public string getDescription() { return mDescription; }
}

public class IronSourcePlacement
{
    private readonly string mName;
    public IronSourcePlacement(string placementName) { mName = placementName; }
    public string getPlacementName() { return mName; }
}

public class IronSourceEvents
{
    public static event Action onRewardedVideoAdOpenedEvent;
    public static event Action onRewardedVideoAdClosedEvent;
    public static event Action onRewardedVideoAdStartedEvent;
    public static event Action onRewardedVideoAdEndedEvent;
    public static event Action<bool> onRewardedVideoAvailabilityChangedEvent;
    public static event Action<IronSourcePlacement> onRewardedVideoAdRewardedEvent;
    public static event Action<IronSourceError> onRewardedVideoAdShowFailedEvent;
    public static event Action onOfferwallOpenedEvent;
    public static event Action onOfferwallClosedEvent;
    public static event Action<IronSourceError> onOfferwallShowFailedEvent;
    public static event Action<Dictionary<string, object>> onOfferwallAdCreditedEvent;
    public static event Action<IronSourceError> onGetOfferwallCreditsFailedEvent;
    public static event Action<bool> onOfferwallAvailableEvent;

    internal static void RaiseAvailability(bool available) { onRewardedVideoAvailabilityChangedEvent?.Invoke(available); }
    internal static void RaiseShowFailed(IronSourceError error) { onRewardedVideoAdShowFailedEvent?.Invoke(error); }
    internal static void RaiseOfferwallShowFailed(IronSourceError error) { onOfferwallShowFailedEvent?.Invoke(error); }
    internal static void RaiseOfferwallAvailability(bool available) { onOfferwallAvailableEvent?.Invoke(available); }
    static int sTotalCredits;

    internal static void PlayOfferwall(int credits)
    {
        sTotalCredits += credits;
        var credited = new Dictionary<string, object> { { "credits", credits }, { "totalCredits", sTotalCredits }, { "totalCreditsFlag", false } };
        Sdks.Later.Run(1, () => onOfferwallOpenedEvent?.Invoke());
        Sdks.Later.Run(2, () => onOfferwallAdCreditedEvent?.Invoke(credited));
        Sdks.Later.Run(3, () => onOfferwallClosedEvent?.Invoke());
    }

    // One callback per frame, in the SDK's order.
    internal static void PlayRewardedVideo(string placementName)
    {
        Sdks.Later.Run(1, () => onRewardedVideoAdOpenedEvent?.Invoke());
        Sdks.Later.Run(2, () => onRewardedVideoAdStartedEvent?.Invoke());
        Sdks.Later.Run(3, () => onRewardedVideoAdEndedEvent?.Invoke());
        Sdks.Later.Run(4, () => onRewardedVideoAdRewardedEvent?.Invoke(new IronSourcePlacement(placementName)));
        Sdks.Later.Run(5, () => onRewardedVideoAdClosedEvent?.Invoke());
    }
}
