using UnityEngine;
using Anima2D;

namespace MelleVel.Utils
{
    /// <summary>
    /// This is a helper component to be placed on a group of irrelevantly ordered sprites - who you want to order based on some other criteria.
    /// For example - the characters in battle - where the visible characters should be sorted as per the enemies
    /// so the battle can be viewed like from an isometric visualization
    /// </summary>
    [ExecuteInEditMode]
    public class SpriteGroupWithOffsets : MonoBehaviour
    {
        /// <summary>
        /// Allows you to base the sortingLayerOrder on the transform z position
        /// </summary>
        public bool sortOrderFromZ;
        public int sortingLayerOrder;
        public bool refreshOnStart;

        public string sortingLayerName = "Gameplay [UI] [Popup]";

        /// <summary>
        /// With -1, a larger local z gives a lower order, so it draws behind. z = 2.4 gives
        /// RoundToInt(-2.4) = -2. Note that RoundToInt rounds halves to even, so z = 2.5 also gives
        /// -2.
        /// </summary>
        public float sortOrderZMult = -1;

        /// <summary>
        /// This sentinel makes the first Update refresh when sortOrderFromZ is set.
        /// </summary>
        private int _sortOrderLastRefresh = int.MinValue;

        void Start()
        {
            // Start and Update also run in the editor because of ExecuteInEditMode.
            if (refreshOnStart)
            {
                RefreshSortOrder();
            }
        }

        /// <summary>
        /// Updates the sorting layer and sorting orders for all the sprites inside
        /// </summary>
        public void RefreshSortOrder()
        {
            if (sortOrderFromZ)
            {
                sortingLayerOrder = layerOrderFromLocalZ;
            }
            // Stores the order that was applied, so Update only walks the children again when the
            // rounded z order changes.
            _sortOrderLastRefresh = sortingLayerOrder;

            // sprite renderers
            SpriteRenderer[] spriteRenderers = GetComponentsInChildren<SpriteRenderer>(true);
            // Inactive children are included, so they are already ordered when they are shown.
            foreach (SpriteRenderer sr in spriteRenderers)
            {
                sr.sortingLayerName = this.sortingLayerName;
                // The base order is set before the offset is added. Each refresh therefore resets
                // it, and offsets never add up across calls.
                sr.sortingOrder = this.sortingLayerOrder;

                SpriteSortOrderOffset offset = sr.GetComponent<SpriteSortOrderOffset>();
                if (offset != null)
                {
                    sr.sortingOrder += offset.offset;
                }
            }

            // anima2d meshes
            var spriteMeshInstances = GetComponentsInChildren<SpriteMeshInstance>(true);
            foreach (SpriteMeshInstance sr in spriteMeshInstances)
            {
                sr.sortingLayerName = this.sortingLayerName;
                sr.sortingOrder = this.sortingLayerOrder;

                SpriteSortOrderOffset offset = sr.GetComponent<SpriteSortOrderOffset>();
                if (offset != null)
                {
                    sr.sortingOrder += offset.offset;
                }
            }

            // particle systems
            ParticleSystem[] particleSystem = GetComponentsInChildren<ParticleSystem>(true);
            foreach (ParticleSystem ps in particleSystem)
            {
                // Every ParticleSystem comes with a ParticleSystemRenderer, so this is not null.
                Renderer psRenderer = ps.GetComponent<Renderer>();
                psRenderer.sortingLayerName = this.sortingLayerName;
                psRenderer.sortingOrder = this.sortingLayerOrder;

                SpriteSortOrderOffset psOffset = ps.GetComponent<SpriteSortOrderOffset>();
                if (psOffset != null)
                {
                    psRenderer.sortingOrder += psOffset.offset;
                }
            }
        }

        /// <summary>
        /// Sort order from the current z transform position
        /// </summary>
        public int layerOrderFromLocalZ
        {
            get { return Mathf.RoundToInt(transform.localPosition.z * sortOrderZMult); }
        }

        void Update()
        {
            // Without sortOrderFromZ, RefreshSortOrder must be called by hand after
            // sortingLayerOrder changes.
            if (sortOrderFromZ && _sortOrderLastRefresh != layerOrderFromLocalZ)
            {
                RefreshSortOrder();
            }
        }
    }
    
    /// <summary>
    /// Added to the group's order for this object only. It may be negative to draw below the group.
    /// </summary>
    public class SpriteSortOrderOffset : MonoBehaviour
    {
        public int offset;
    }
}
