/*
 * Gives tap feedback on a plot's panel: a quick squash and one pooled drop. It also raises the
 * panel's sort offset while any drop is showing. On enable it finds the parent PlotComponent and
 * uses the plot's business type to pick the panel icon and the preset to pool: Plant uses the
 * water drop and Machine uses the machine part. The pool is built once with 40 objects under this
 * transform, and each drop's animation component is given the pool. Update scans the children
 * every frame to choose between SortOrderWithDrops and SortOrderWithOutDrops.
 */
using DG.Tweening;
using MelleVel.Assets;
using MelleVel.Common;
using MelleVel.Extensions;
using MelleVel.Game.Elements;
using UnityEngine;

namespace MelleVel.Scenes.Game.Elements
{
    public class PlantingComponent : MonoBehaviour
    {
        public GameObject PlantDropPreset;
        public GameObject MachineDropPreset;

        /// <summary>
        /// With the default of 100, the panel is lifted while any drop child is active. Otherwise
        /// it uses SortOrderWithOutDrops, which is 0 unless set.
        /// </summary>
        public int SortOrderWithDrops = 100;
        public int SortOrderWithOutDrops;

        public Transform PanelTransform;

        private PoolManager PoolManager;

        public SpriteRenderer PanelDropIcon;
				public Sprite WaterDropIcon;
				public Sprite MachineDropIcon;

        protected PlotComponent mPlot;

        protected int sortOrderPrevFrame = -1;


		private void OnEnable()
		{
			// The parent plot must exist and hold a business state, because PlotBusinessType
			// follows that chain directly.
			mPlot = GetComponentInParent<PlotComponent>();

			if (this.PlotBusinessType == "Plant")
				{
					if (PanelDropIcon != null)
					{
						PanelDropIcon.sprite = WaterDropIcon;
					}
				}

			else if (this.PlotBusinessType == "Machine")
			{
				if (PanelDropIcon != null)
				{
					PanelDropIcon.sprite = MachineDropIcon;
				}
			}

            // The pool is built only on the first enable that has a preset.
            if (this.PoolManager == null)
            {
                if (PlantDropPreset != null || MachineDropPreset != null)
                {
                    if (PlantDropPreset != null)
                    {
                        // The templates are hidden so they never show as drops themselves.
                        PlantDropPreset.SetActive(false);
                    }
                    if (MachineDropPreset != null)
                    {
                        MachineDropPreset.SetActive(false);
                    }
                    this.PoolManager = this.gameObject.AddComponent<PoolManager>();
                    this.PoolManager.SetExtendPool(true);
                    // Runs for each pooled object. It hands the pool to whichever drop animation
                    // the object carries and leaves the object inactive until DOPlay_Animation
                    // pulls it.
                    this.PoolManager.SetEachCallBack((drop) =>
                                                       {
                                                           WaterDropAnimation animation = drop.GetComponent<WaterDropAnimation>();
                                                           if (animation != null)
                                                           {
                                                               animation.poolManager = PoolManager;
                                                           }

                                                           MachinePartAnimation machineAnimation = drop.GetComponent<MachinePartAnimation>();
                                                           if (machineAnimation != null)
                                                           {
                                                               machineAnimation.poolManager = PoolManager;
                                                           }

                                                           drop.SetActive(false);
                                                       });

                    // Any other business type generates no objects.
                    if (this.PlotBusinessType == "Plant")
                    {
                        this.PoolManager.Set(PlantDropPreset, 40, transform).GenerateObjects();
                    }

                    else if (this.PlotBusinessType == "Machine")
                    {
                        this.PoolManager.Set(MachineDropPreset, 40, transform).GenerateObjects();
                    }
                }
            }
        }


        private void Update()
        {
	    // When the panel or its SortingGroupOffset is missing, the frame changes nothing.
	    if(PanelTransform != null && PanelTransform.GetComponent<SortingGroupOffset>() != null){
		var SortOrder= (this.AreAnyDropAnimationsActive) ? SortOrderWithDrops : SortOrderWithOutDrops;
		PanelTransform.GetComponent<SortingGroupOffset>().Offset = SortOrder;
	    }
        }


        /// <summary>
        /// Squashes the panel to 105% by 110% and back over 0.1 s in total, then activates one
        /// pooled drop. A null pull is skipped.
        /// </summary>
        public void DOPlay_Animation()
        {
            DOTween.Sequence()
                .Append(PanelTransform.DOScale(new Vector3(1.05f, 1.1f, 0f), 0.05f).SetEase(Ease.OutSine))
                .Append(PanelTransform.DOScale(new Vector3(1.0f, 1.0f, 0f), 0.05f).SetEase(Ease.InSine))
                .Play();

            GameObject drop1 = this.PoolManager.Pull();
            if(drop1 != null){
            	drop1.SetActive(true);
	    }
        }


        private string PlotBusinessType
        {
            get
            {
                return this.mPlot.PlotState.PlotBusinessState.BusinessSetting.BusinessType;
            }
        }

        /// <summary>
        /// True as soon as one active direct child carries either drop animation. For example,
        /// three inactive drops and one active drop give true.
        /// </summary>
        private bool AreAnyDropAnimationsActive
        {
            get
            {
                for (var i = 0; i < this.transform.childCount; i++)
                {
                    var child = this.transform.GetChild(i);
                    if (child.gameObject.activeInHierarchy)
                    {
                        if (child.GetComponent<WaterDropAnimation>() != null)
                        {
                            return true;
                        }

                        if (child.GetComponent<MachinePartAnimation>() != null)
                        {
                            return true;
                        }

                    }
                }

                return false;
            }
        }

    }
}
