/*
 * At game start, builds a default Google Play Games configuration, activates that platform as
 * Unity's social backend and then asks the local user to sign in. The user id is stored only if
 * sign-in succeeds; otherwise GameCenterID stays unset.
 */
using GooglePlayGames;
using GooglePlayGames.BasicApi;
using MelleVel.Persisting.Base;
using UnityEngine;
using UnityEngine.SocialPlatforms;

namespace MelleVel.Facebook
{
    public class GameCenterManager : BasePersistingSubManager
    {
        public string GameCenterID { get; protected set; }
        public override void OnGameStarted()
        {
            PlayGamesClientConfiguration config = new PlayGamesClientConfiguration.Builder().Build();
            PlayGamesPlatform.InitializeInstance(config);
            PlayGamesPlatform.Activate();
            Social.localUser.Authenticate(delegate (bool Response) {

                if (Response) {
                    GameCenterID = Social.localUser.id;
                }
            }); 
        }
    }


}
