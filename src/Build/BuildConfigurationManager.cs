/*
 * Caches the build configuration read from the "BuildScheme" resource on first use. Load errors
 * are swallowed and leave the cache null, so each later access tries again. HasBuildConfiguration
 * runs the same load before answering. Save replaces the cache and writes the configuration to a
 * file under the project's Resources folder.
 */
using MelleVel.Build.Serializable;
using MelleVel.Utils;

namespace MelleVel.Build
{
    public static class BuildConfigurationManager
    {
        static BuildConfiguration buildConfiguration;
        public static BuildConfiguration BuildConfiguration
        {
            get
            {
                try {
                    if (buildConfiguration == null)
                    {
                        buildConfiguration = ObjectUtil.DeserializeFromResource<BuildConfiguration>("BuildScheme");
                    }
                } catch {}
                return buildConfiguration;
            }
        }

        public static bool HasBuildConfiguration
        {
            get
            {                
                try {
                    if (buildConfiguration == null)
                    {
                        buildConfiguration = ObjectUtil.DeserializeFromResource<BuildConfiguration>("BuildScheme");
                    }
                } catch {}
                
                if (buildConfiguration == null)
                    return false;
                else
                    return true;
            }
        }

        public static void Save(BuildConfiguration mBuildConfiguration)
        {
            buildConfiguration = mBuildConfiguration;
            ObjectUtil.SerializeToFile(buildConfiguration, "Assets/Resources/BuildScheme.txt");   
        }
    }
}
