/*
 * Holds string key names for editor, build, developer and account settings, along with small enums
 * for internet availability, major save events, pause reasons and player id priority. The key
 * strings carry no logic of their own. Any code that reads or writes these keys must use the exact
 * values here, so renaming a constant is harmless but changing its string changes the key itself.
 */
namespace MelleVel.State
{
   public static class EditorState
   {
      /// <summary>
      /// Keys in this group start with the Editor_ prefix, except FieldScreenOrientation, whose
      /// value equals its own name.
      /// </summary>
      public const string FieldInternetAvailability = "Editor_InternetAvailability";
      public const string FieldAllowCloudSave = "Editor_AllowCloudSave";
      public const string FieldScreenOrientation = "FieldScreenOrientation";

      public const string FieldGoogleDocID = "Editor_GoogleDocID";
      public const string FieldAndroidBuildID = "Editor_AndroidBuildID";
      public const string FieldIOSBuildID = "Editor_IOSBuildID";
      public const string FieldAdsSuccessRate = "Editor_AdsSuccessRate";
      public const string FieldOfferWallCallBackCount = "Editor_OfferWallCallBackCount";

      /// <summary>
      /// Build panel keys use their own constant name as the string value, with no prefix.
      /// </summary>
      public const string FieldBuildPanelUploadAssetBundle = "FieldBuildPanelUploadAssetBundle";
      public const string FieldBuildPanelUsingExternalAssets = "FieldBuildPanelUsingExternalAssets";
      public const string FieldBuildAndroidBuildSystem = "FieldBuildAndroidBuildSystem";
      public const string FieldBuildScriptingBackEnd = "FieldBuildScriptingBackEnd";
      public const string FieldUseCustomSheet = "FieldUseCustomSheet";
      public const string FieldCustomSheetID = "FieldCustomSheetID";
      public const string FieldUseOrignalBuildID = "FieldUseOrignalBuildID";


      public const string FieldDevPanelTimeSkipped = "FieldDevPanelTimeSkipped";

      public const string FieldServerInstance = "FieldServerInstance";
      public const string FieldDeviceID = "FieldDeviceID";
      public const string FieldDeviceName = "FieldDeviceName";

      /// <summary>
      /// These keys are private, so only code inside EditorState can refer to them.
      /// </summary>
      private const string FieldFacebookID = "FieldFacebookID";
      private const string FieldFacebookToken = "FieldFacebookToken";
      private const string FieldGameCenterID = "FieldGameCenterID";

      private const string FieldSubscriptionActive = "FieldSubscriptionActive";
      private const string FieldSubscriptionTrialActive = "FieldSubscriptionTrialActive";
      private const string FieldRedeemCodeActive = "FieldRedeemCodeActive";
      private const string FieldRedeemCode = "FieldRedeemCode";
      private const string FieldRedeemCodeLocation = "FieldRedeemCodeLocation";

      private const string FieldInvitedFriendID = "FieldInvitedFriendID";
      private const string FieldInvitedFriendIDActive = "FieldInvitedFriendIDActive";

      private const string FieldAdminGiftActive = "FieldAdminGiftActive"; 

      private const string FieldNewsletterEmail = "FieldNewsletterEmail";
      private const string FieldNewsletterEmailActive = "FieldNewsletterEmailActive";
   }


   /// <summary>
   /// Auto is the first member and so has value 0, which is the default for an uninitialized field
   /// of this enum.
   /// </summary>
   public enum InternetAvailabilityStatus
   {
      Auto,
      Available,
      NotAvailable
   }

   /// <summary>
   /// Members are numbered implicitly from 0 in declaration order, so inserting or reordering one
   /// changes the integer of every later member.
   /// </summary>
   public enum SaveMajorEvents
   {
      PlayerLevelUp,
      GotJar,
      OpenedJar,
      GamePaused,
      GameSuspended,
      GameResumed,
      GotCash,
      GotGems,
      GotMetacurrency,
      FacebookConnected,
      LocationOpened,
      SaveManagerUnlocked,
      SaveManagerLocked
   }

   public enum PlayerStatePauseReason
   {
      Manual,
      IAP,
      Facebook,
      Ad
   }

   /// <summary>
   /// State is 0 and Cached is 1, so an unset PlayerIdPriority defaults to State.
   /// </summary>
   public enum PlayerIdPriority
   {
      State,
      Cached
   }
}
