// Stand-in for the AppOnboard ads SDK: no zone is ever ready, so nothing is shown.
using System;
using UnityEngine;

public class AppOnboard
{
    public static AppOnboard Instance { get; } = new AppOnboard();

    public event Action OnExperienceBegan;
    public event Action<bool, bool> OnExperienceCompleted;

    public void InitWithAppIdZoneIds(string appId, string[] zoneIds) { Debug.Log("[AppOnboard] init " + appId); }
    public bool IsZoneIdReady(string zoneId) { return false; }
    public void ShowPresentationForZoneId(string zoneId) { Debug.Log("[AppOnboard] zone not ready: " + zoneId); }
}
