/*
 * Swaps the drone's model for decoration items. While enabled it is registered with
 * ItemDecorationManager and answers only the Drone type. Apply passes the item's clone object to
 * ApplyInternal, which hides the active model and shows a cached or new instance of the same name;
 * RestoreDefault defers to the replaceable item setting.
 */
namespace MelleVel.Scenes.Game.Elements.Doopers
{
	using System.Collections.Generic;
	using System.Linq;
	using UnityEngine;

    using Extensions;
	using ItemDecoration;
	using ItemDecoration.Elements;
    using Zenject;

	public class DefaultDrone : Drone, IItemDecorationController
	{
		public ReplaceableItemSetting DroneReplaceableItem;

		/// <summary>
		/// Instances made by ApplyInternal, matched by name; destroyed entries read as null and are
		/// dropped.
		/// </summary>
		public List<GameObject> ObjectsCache = new List<GameObject>();

        public ItemDecorationType[] SupportedTypes
        {
            get
            {
                return new ItemDecorationType[] { ItemDecorationType.Drone };
            }
        }

		protected DiContainer DiContainer;
		protected ItemDecorationManager ItemDecorationManager;

    /// <summary>
    /// ItemDecorationManager must be injected before this runs, or registration throws.
    /// </summary>
    public override void OnEnable()
    {
      base.OnEnable();
      ItemDecorationManager.RegisterController(this);
    }

    public void OnDisable()
    {
      ItemDecorationManager.UnregisterController(this);
    }

    public void Apply(RemoteDecorationItem prefabGameObject, ItemDecorationType key)
    {
      if (key == ItemDecorationType.Drone)
      {
        this.ApplyInternal(this.DroneReplaceableItem, prefabGameObject.CloneObject);
      }
    }

    public void RestoreDefault(ItemDecorationType itemType)
    {
		if (itemType == ItemDecorationType.Drone)
		{
			this.DroneReplaceableItem.RestoreDefault();
		}
    }

		public GameObject ApplyInternal(ReplaceableItemSetting ReplacableItem, GameObject SourceObject)
		{
			if (SourceObject == null)
			{
				return null;
			}

			// A matching name means that model already shows; nothing changes and null is
			// returned.
			if (ReplacableItem.Active.name == SourceObject.name)
			{
				return null;
			}

			// The concept here is to
			//
			// - disablethe current active objects;
			ReplacableItem.Active.SetActive(false);

			// - Filter the ObjectsCache, removing the NULLs
			this.ObjectsCache = this.ObjectsCache.Where(x => x != null).ToList();

			// - Search for the cached previously based on this name
			GameObject AnCachedItem = this.ObjectsCache.Where(x => x != null && x.name == SourceObject.name).FirstOrDefault();
			if (AnCachedItem != null)
			{
				// - if it exists,  activate it;
				AnCachedItem.SetActive(true);
				ReplacableItem.Active = AnCachedItem;

				return AnCachedItem;
			}

			// - otherwise, instantiate it
			GameObject NewInstancedObject = this.DiContainer.InstantiatePrefab(SourceObject, ReplacableItem.Container);
			// Unity appends "(Clone)" to copies; restoring the source name lets the cache lookup
			// and the name check above match it later.
			NewInstancedObject.name = SourceObject.name;

			// - cache it
			this.ObjectsCache.Add(NewInstancedObject);

			// - activate it
			ReplacableItem.Active = NewInstancedObject;

			return NewInstancedObject;
		}

		GameObject IItemDecorationController.gameObject { get { return this.gameObject; } }

		[Inject]
		public void Construct(DiContainer diContainer, ItemDecorationManager itemDecorationManager)
		{
			this.DiContainer = diContainer;
			this.ItemDecorationManager = itemDecorationManager;
		}
	}
}
