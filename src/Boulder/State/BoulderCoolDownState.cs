/*
 * Plain struct, copied by value, holding a cooldown snapshot: timer presence, time left, skippable
 * time as a double and as a TimeSpan, and the gem price.
 */
using System;
using MelleVel.Boulder.Setting;

namespace MelleVel.Boulder.State
{
    public struct BoulderCoolDownState
    {
        public bool HasCoolDownTimer;
        public BoulderSpeedupCardSetting SpeedupCardSetting;
        public double CoolDownTimeLeft;
        public double TimeSkippable;
        public TimeSpan TimeSkippableSpan;
        public double SkipGemPrice;
    }
}
