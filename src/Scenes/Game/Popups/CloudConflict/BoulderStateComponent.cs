/*
 * Fills a location row for one boulder of a saved state. It looks up the boulder's setting by
 * BoulderID and returns false if none matches, so the caller can hide the row; otherwise it uses
 * the shared skinned setup with the setting's title.
 */
using System.Linq;
using MelleVel.Boulder;
using MelleVel.Boulder.Setting;
using MelleVel.Server.Endpoints.Player.Response.StateSaveResponseElements;

namespace MelleVel.Scenes.Game.Popups.CloudConflict
{
    public class BoulderStateComponent : LocationStateComponent
    {
        public bool Setup(ConflictingStateBoulderLocationStats Boulder)
        {
            var BoulderSetting = GameSettingsManager.Setting.BoulderSettings
                .FirstOrDefault((x) => x.BoulderID == Boulder.BoulderID);

            if (BoulderSetting == null)
            {
                return false;
            }

            return Setup<BoulderSkin>(
                BoulderSetting.Title, BoulderSetting);
        }
    }
}
