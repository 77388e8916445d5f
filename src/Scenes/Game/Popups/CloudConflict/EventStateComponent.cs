/*
 * Fills a location row for one event of a saved state, but only when the event is active or
 * collectible. The caption is the event title followed by its progress as a whole percentage, and
 * the rest is handled by the shared skinned setup.
 */
using System;
using MelleVel.DestinationEvent;
using MelleVel.Server.Endpoints.Player.Response.StateSaveResponseElements;

namespace MelleVel.Scenes.Game.Popups.CloudConflict
{
    public class EventStateComponent : LocationStateComponent
    {
        public bool Setup(ConflictingStateEventLocationStats Event)
        {
            var Exit = (Event.IsActive || Event.IsCollectible);
            if (!Exit)
            {
                return false;
            }

            var Text = Event.EventSetting.Title;
            try
            {
                // Progress is treated as a fraction and floored after scaling, so 0.456 gives 45
                // and the caption ends with " (45%)"; if this throws, the plain title is kept.
                var Per = Math.Floor(Event.Progress * 100.0);
                Text += string.Format(" ({0})", Per.ToString("n0") + "%");
            }
            catch
            {
            }

            return Setup<DestinationEventSkin>(
                Text,
                Event.EventSetting);
        }
    }
}
