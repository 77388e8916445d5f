using System.Linq;
using UnityEngine;
namespace MelleVel.Assets
{
    /// <summary>
    ///     Utility class to assist with resource management within the game, particularly focusing on loading and caching Unity assets.
    /// </summary>
    public class ResourcesHelper
    {
        /// <summary>
        ///     Retrieves an asset from the already loaded assets in memory if available.
        /// </summary>
        /// <typeparam name="T">The type of the asset to retrieve (must derive from <see cref="Object"/>).</typeparam>
        /// <param name="Name">The name of the asset to find.</param>
        /// <returns>The asset if found, otherwise default(T).</returns>
        public static T LoadAssetFromLoadedAssets<T>(string Name)
            where T : Object
        {
            // This also searches assets that are loaded but not in a scene. If several objects
            // share the name, the first match is returned.
            var Objects = Resources.FindObjectsOfTypeAll<T>();
            return Objects.Where(x => x.name == Name).FirstOrDefault();
        }
    }
}
