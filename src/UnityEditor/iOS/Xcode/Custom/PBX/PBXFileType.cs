/*
 * Classifies Xcode project files into six kinds, with NotBuildable as the default value.
 */
namespace UnityEditor.iOS.Xcode.Custom.PBX
{
   internal enum PBXFileType
   {
      NotBuildable,
      Framework,
      Source,
      Resource,
      CopyFile,
      ShellScript
   }
}
