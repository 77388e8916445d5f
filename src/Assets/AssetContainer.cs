using System.Linq;
using UnityEngine;

namespace Mellevel.Assets
{

    /// <summary>
    /// A container for asset references.
    /// </summary>
    public class AssetContainer : MonoBehaviour
    {
        public Sprite[] Sprites;
        public GameObject[] Prefabs;

        /// <summary>
        /// Find a sprite in the container by name.
        /// </summary>
        public virtual Sprite FindSprite(string name)
        {
            // Returns the first match by name, so duplicates after it are ignored; null entries
            // are skipped.
            for (int i = 0; i < Sprites.Length; i++)
            {
                if (Sprites[i] != null && Sprites[i].name == name) {
                    return Sprites[i];
                }
            }

            return null;
        }

        /// <summary>
        /// Find a prefab in the container by name.
        /// </summary>
        public virtual GameObject FindPrefab(string name)
        {
            for (int i = 0; i < Prefabs.Length; i++)
            {
                if (Prefabs[i] != null && Prefabs[i].name == name) {
                    return Prefabs[i];
                }
            }

            return null;
        }

        /// <summary>
        /// Find a prefab with a certain component.
        /// </summary>
        /// <typeparam name="T">Type of component to look for.</typeparam>
        /// <returns>The prefab that has the component.</returns>
        public virtual T FindPrefab<T>() where T : Component
        {
            // Also searches inactive children and takes the first component found across all
            // prefabs, which may be a child object's.
            T[] components = Prefabs.SelectMany(x => x.GetComponentsInChildren<T>(true)).ToArray();

            return components.FirstOrDefault();
        }
    }
}
