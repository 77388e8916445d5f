/*
 * Shows a countdown overlay for a configured number of seconds, then tells the adapter it was
 * given that the ad closed and succeeded, and hides itself. Show must run first, because it
 * records the start time, duration and adapter that Update reads every frame to redraw the seconds
 * left and the fill fraction.
 */
using UnityEngine;
using TMPro;
using Zenject;
using MelleVel.Base;
using MelleVel.Common;
using MelleVel.DataTypes;
using MelleVel.Extensions;
using MelleVel.Localization;
using MelleVel.Monetization;
using MelleVel.Settings;
using MelleVel.State;
using MelleVel.Persisting;
using MelleVel.Scenes.Game.Controllers;
using MelleVel.Scenes.Game.Popups.AppOnboardMultiplier;


public class AdsGuard : MonoBehaviour 
{
    float Duration = 0f;
    BaseMonetizationAdapter Adapter = null;
    float StartTime = 0f;
    public TextMeshProUGUI TextTimeLeft;
    public UnityEngine.UI.Image ImageTimeLeft;

    protected bool IsCameraSetup = false;

    public void Show(BaseMonetizationAdapter pAdapter)
    {
        // Unscaled time keeps the countdown running even when Time.timeScale is zero.
        StartTime = UnityEngine.Time.unscaledTime;
        Duration = GameSettingsManager.Instance.Setting.Defaults.AdsGuardTime;
        Adapter = pAdapter;

        SetupCamera();
        gameObject.SetActive(true);
    }

    protected void SetupCamera()
    {
        // The flag is set only once a canvas is found, so a failed lookup is retried on the next
        // Show.
        if (!IsCameraSetup)
        {
            var tCanvas = GetComponentInChildren<Canvas>(true);
            if (tCanvas != null)
            {
                tCanvas.worldCamera = Camera.main;
                IsCameraSetup = true;
            }
        }
    }

    public void Hide()
    {
        gameObject.SetActive(false);
    }

    protected void Update()
    {
        float tTimePassed = UnityEngine.Time.unscaledTime - StartTime;
        float tTimeLeft = Duration - tTimePassed;
        // Fraction of time remaining for the fill image: with Duration 5 and 2 seconds passed, 3
        // are left and the fill is 0.6.
        float tLeftProgress = tTimeLeft / Duration;

        TextTimeLeft.SetLocalText(tTimeLeft.ToString("##"));
        ImageTimeLeft.fillAmount = tLeftProgress;

        if (tTimePassed >= Duration)
        {
            if (Adapter != null)
            {
                // The adapter hears the close first and the success second.
                Adapter.OnAdClosed();
                Adapter.OnAdSuccess();
            }

            Hide();
        }
    }
}
