namespace UnityEditor.iOS.Xcode.Custom
{
   /// <summary>
   /// Absolute is 0, so an unset source tree reads as Absolute.
   /// </summary>
   public enum PBXSourceTree
   {
      Absolute,
      Source,
      Group,
      /// <summary>
      /// <para>Build products directory (e.g. Release-iphoneos).</para>
      /// </summary>
      Build,
      /// <summary>
      /// <para>Developer directory (e.g. /Developer).</para>
      /// </summary>
      Developer,
      Sdk
   }
}
