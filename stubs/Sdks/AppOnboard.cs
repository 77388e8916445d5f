// Stand-in for the AppOnboard ads SDK: the zones given at init are ready; a presentation shown in a
// ready zone begins on the next frame and is played to its end (no store visit) a few frames later.
using System;
using System.Collections.Generic;
using UnityEngine;

public class AppOnboard
{
    public static AppOnboard Instance { get; } = new AppOnboard();

    public event Action OnExperienceBegan;
    public event Action<bool, bool> OnExperienceCompleted;

    readonly HashSet<string> mZones = new HashSet<string>();

    public void InitWithAppIdZoneIds(string appId, string[] zoneIds)
    {
        foreach (var zone in zoneIds) if (!string.IsNullOrEmpty(zone)) mZones.Add(zone);
        Debug.Log("[AppOnboard] init " + appId + " zones " + string.Join(", ", mZones));
    }

    public bool IsZoneIdReady(string zoneId) { return zoneId != null && mZones.Contains(zoneId); }

    public void ShowPresentationForZoneId(string zoneId)
    {
        if (!IsZoneIdReady(zoneId))
        {
            Debug.Log("[AppOnboard] zone not ready: " + zoneId);
            return;
        }
        Debug.Log("[AppOnboard] presentation " + zoneId);
        Sdks.Later.Run(1, () => OnExperienceBegan?.Invoke());
        Sdks.Later.Run(3, () => OnExperienceCompleted?.Invoke(true, false));
    }
}
