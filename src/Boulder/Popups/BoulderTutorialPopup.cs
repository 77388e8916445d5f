/*
 * Runs a step-by-step tutorial overlay on top of the game menu. OnEnable caches the menu's left
 * and tab button objects and the hand's RectTransform, then calls GoToNextStep. GoToNextStep
 * advances CurrentStep, shows the matching child of StepContentRoot, applies that step's
 * visibility and menu changes, and restarts a looping hand tween. OnButtonClicked advances on any
 * step, while the menu and plot-upgrade handlers advance only at steps 3 and 6. Once CurrentStep
 * passes the number of step children, Close re-enables buttons and raycasters, marks the tutorial
 * as seen in the boulder state and switches back to gameplay.
 */
using DG.Tweening;
using MelleVel.Boulder;
using MelleVel.Boulder.Setting;
using MelleVel.Boulder.State;
using MelleVel.Common;
using MelleVel.Common.Base;
using MelleVel.DataTypes;
using MelleVel.Extensions;
using MelleVel.IAP;
using MelleVel.Location;
using MelleVel.Localization;
using MelleVel.PlotMultiplier;
using MelleVel.Scenes.Game;
using MelleVel.Scenes.Game.Elements;
using MelleVel.Scenes.Game.Elements.UI;
using MelleVel.Scenes.Game.Menu;
using MelleVel.Scenes.Game.Popups;
using MelleVel.Scenes.Game.Popups.NeedMoreGems;
using MelleVel.Settings;
using MelleVel.State;
using MelleVel.Game;
using MelleVel.Game.Elements;
using MelleVel.Persisting;
using System;
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using UniRx;


namespace MelleVel.Boulder.Popups
{
    public class BoulderTutorialPopup : BaseBoulderPopup
    {
        // Editor
        public int CurrentStep;
        /// <summary>
        /// Each child holds one step's content, in order. The child count sets how many steps run
        /// before Close is called.
        /// </summary>
        public Transform StepContentRoot;
        public Button MenuButton;
        public Button PlotMultiplierButton;
        public GameObject Hand;

        // Editor
        public GameObject[] StepData;

        // Editor
        public SlideComponent[] SlideData;

        // State
        protected ComponentVisibilityContainer Containers = new ComponentVisibilityContainer();

        // State
        protected GameObject[] LeftButtonsList;

        // State
        protected GameObject[] TabButtonsList;

        // State
        protected Transform LeftButtons;

        // State
        protected Transform TabButtons;

        // State
        protected RectTransform HandRectTransform;

        // State
        protected Canvas AddedCanvas;

        // State
        protected UnityEngine.UI.GraphicRaycaster[] DisabledGraphicRaycasters;

        // Container
        protected GameScene GameScene;

        public void OnEnable()
        {
            // Takes the first child of the menu's "[Container] Buttons" and "Container" children,
            // so both names must exist directly under the menu.
            LeftButtons = GameScene.ControllerSettings.MenuManager.transform.Find("[Container] Buttons").GetChild(0);
            TabButtons = GameScene.ControllerSettings.MenuManager.transform.Find("Container").GetChild(0);

            // The arrays are sized from the child counts at enable time. Children added to the
            // menu afterwards are not in the lists.
            LeftButtonsList = new GameObject[LeftButtons.childCount];
            TabButtonsList = new GameObject[TabButtons.childCount];

            HandRectTransform = this.Hand.GetComponent<RectTransform>();

            for (var i = 0; i < LeftButtons.childCount; i++)
            {
                LeftButtonsList[i] = LeftButtons.GetChild(i).gameObject;
            }

            for (var i = 0; i < TabButtons.childCount; i++)
            {
                TabButtonsList[i] = TabButtons.GetChild(i).gameObject;
            }

            // Starts at CurrentStep + 1, which is step 1 after Close has reset the counter to 0.
            this.GoToNextStep();
        }

        public void GoToNextStep()
        {
            // Stops the previous step's hand tween and calls Release on the previous step's
            // visibility set before this step registers its own.
            DOTween.Kill("AnimateHand");
            this.Containers.Release();

            this.CurrentStep++;

            Transform Data = null;
            var ChildCount = this.StepContentRoot.childCount;

            // Steps are numbered from 1. With 8 step children, the ninth call closes the popup
            // instead of reading past the end.
            if (this.CurrentStep > ChildCount)
            {
                this.Close();
            }
            else
            {
                // StepData is indexed by step - 1, so it needs at least as many entries as
                // StepContentRoot has children.
                Data = this.StepData[this.CurrentStep - 1].transform;

                for (var i = 0; i < ChildCount; i++)
                {
                    var Child = this.StepContentRoot.GetChild(i);
                    var Index = i + 1;

                    // Only the child whose 1-based position equals CurrentStep stays active. At
                    // step 3, for example, child index 2 is shown.
                    Child.gameObject.SetActive(Index == this.CurrentStep);
                }

                // Each case registers that step's objects with Containers. Steps 3 and 6 wait for
                // the menu or plot-upgrade handler, each of which checks CurrentStep before
                // advancing.
                switch (this.CurrentStep)
                {
                    case 1:
                    case 2:
                        this.Containers.Add(this.Hand, this.MenuButton.gameObject, this.PlotMultiplierButton.gameObject);
                        break;
                    case 3:
                        this.Containers.Add(this.PlotMultiplierButton.gameObject);
                        // Hides this popup's overlay and container while the menu is used; step 8
                        // turns them back on.
                        this.Overlay.gameObject.SetActive(false);
                        this.Container.gameObject.SetActive(false);
                        this.ShowPlots();
                        break;
                    case 4:
                        this.Containers.Add(this.Hand, this.PlotMultiplierButton.gameObject);
                        this.Containers.Add(this.LeftButtonsList);

                        // SlideData is also indexed by step - 1, so index 3 here. A null entry
                        // skips the slide.
                        if (this.SlideData[this.CurrentStep - 1] != null)
                        {
                            this.SlideData[this.CurrentStep - 1].Show();
                        }
                        break;
                    case 5:
                        this.Containers.Add(this.Hand, this.PlotMultiplierButton.gameObject);
                        this.Containers.Add(this.LeftButtonsList);

                        if (this.SlideData[this.CurrentStep - 1] != null)
                        {
                            this.SlideData[this.CurrentStep - 1].Show();
                        }

                        // Lifts the harvest bonus card above the tutorial by giving it its own
                        // sorting canvas.
                        this.ShowHighlight();
                        break;
                    case 6:
                        this.Containers.Add(this.MenuButton.gameObject);

                        // Removes the canvas that ShowHighlight added at step 5, so the card
                        // returns to its parent's sorting.
                        if (AddedCanvas != null)
                        {
                            UnityEngine.Object.Destroy(AddedCanvas);
                        }

                        GameScene.ToggleMenu(MenuTabs.General, null, GameInterfaceType.PopupGeneric);

                        // Moves the hand 100 units left of its current local position.
                        this.Hand.transform.localPosition = new Vector3(this.Hand.transform.localPosition.x - 100, this.Hand.transform.localPosition.y);

                        this.ShowPlots();
                        break;
                    case 7:
                        this.Containers.Add(this.Hand, this.MenuButton.gameObject, this.PlotMultiplierButton.gameObject);

                        if (this.SlideData[this.CurrentStep - 1] != null)
                        {
                            this.SlideData[this.CurrentStep - 1].Show();
                        }
                        break;
                    case 8:
                        this.Containers.Add(this.Hand, this.MenuButton.gameObject, this.PlotMultiplierButton.gameObject);

                        this.Overlay.gameObject.SetActive(true);
                        this.Container.gameObject.SetActive(true);

                        // Hides the plot multiplier popup that OnPlotUpgradeButtonClicked opened
                        // at step 6.
                        GameScene.ControllerSettings.PopupManager.PlotMultiplierPopup.ManualHide();
                        break;
                    // Reached for any step above 8 that still has a content child.
                    default:
                        this.Containers.Add(this.MenuButton.gameObject, this.PlotMultiplierButton.gameObject);
                        break;
                }

                // Loops forever as a yoyo: the hand moves to 7 units below its current anchored Y
                // over 0.3s, then to 7 units above that same starting Y over 0.4s. Both targets
                // are fixed when the sequence is built. The id lets the next step or Close kill
                // the tween.
                DOTween.Sequence().SetId("AnimateHand").SetLoops(-1, LoopType.Yoyo).Append(this.HandRectTransform.DOAnchorPosY(this.HandRectTransform.anchoredPosition.y - 7, 0.3f)).Append(this.HandRectTransform.DOAnchorPosY(this.HandRectTransform.anchoredPosition.y + 7, 0.4f)).Play();
            }
        }

        protected void ShowHighlight()
        {
            GameObject HarvestGameObject = GameScene.ControllerSettings.MenuManager.HarvestBonusCard.gameObject;
            // AddComponent puts a nested Canvas on the card. overrideSorting makes it use its own
            // sorting layer and order instead of its parent canvas's.
            AddedCanvas = HarvestGameObject.AddComponent<Canvas>();
            AddedCanvas.overrideSorting = true;
            AddedCanvas.sortingLayerName = "Gameplay [UI] [Tutorial]";
            AddedCanvas.sortingOrder = 1;
        }

        protected void ShowPlots()
        {
            // Passing true includes inactive plots. The second child of each plot is switched on.
            var Components = GameScene.PlotsSettings.PlotsContainer.GetComponentsInChildren<PlotComponent>(true);

            for (var i = 0; i < Components.Length; i++)
            {
                Components[i].transform.GetChild(1).gameObject.SetActive(true);
            }
        }

        public void OnButtonClicked()
        {
            this.GoToNextStep();
        }

        public void OnMenuButtonClicked()
        {
            // Acts only during step 3. Clicks at any other step are ignored.
            if (this.CurrentStep == 3)
            {
                var MenuManager = GameScene.ControllerSettings.MenuManager;
                GameScene.ToggleCashMenu();

                MenuManager.SwitchTabToCash();

                // Stores the returned raycasters so Close can turn them back on.
                this.DisabledGraphicRaycasters = MenuManager.transform.parent.DisableComponents<GraphicRaycaster>();

                this.GoToNextStep();
            }
        }

        public void OnPlotUpgradeButtonClicked()
        {
            if (this.CurrentStep == 6)
            {
                var PlotMultiplierPopup = GameScene.ControllerSettings.PopupManager.PlotMultiplierPopup;
                // Opens the plot multiplier popup without hiding this one, then disables that
                // popup's buttons so it can only be viewed while the tutorial continues.
                PlotMultiplierPopup.SetHidePreviousPopupOnShow(false);
                PlotMultiplierPopup.Show(0);
                EnableButtons(PlotMultiplierPopup, false);

                // Moves this popup to the end of its sibling list so it draws over the popup just
                // shown.
                this.GetComponent<RectTransform>().SetAsLastSibling();

                this.GoToNextStep();
            }
        }

        protected void EnableButtons(BaseComponent Container, bool Status)
        {
            // Called without an argument, GetComponentsInChildren skips inactive objects, so
            // buttons under inactive children keep their state.
            var ComponentsInChild = Container.GetComponentsInChildren<Button>();

            for (var i = 0; i < ComponentsInChild.Length; i++)
            {
                ComponentsInChild[i].enabled = Status;
            }
        }

        public void Close()
        {
            // Re-enables every active Button under the menu and the plot multiplier popup,
            // including buttons the tutorial never disabled.
            EnableButtons(GameScene.ControllerSettings.MenuManager, true);
            EnableButtons(GameScene.ControllerSettings.PopupManager.PlotMultiplierPopup, true);

            if (this.DisabledGraphicRaycasters != null)
            {
                this.DisabledGraphicRaycasters.ToList().ForEach(Item => Item.enabled = true);
            }

            DOTween.Kill("AnimateHand");
            // Records completion in the boulder's player state, which is serialized as
            // seenTutorial.
            BoulderSetting.BoulderState.HasSeenTutorial = true;
            // Resets the counter so a later enable starts again from step 1.
            this.CurrentStep = 0;
            this.ManualHide();

            GameScene.SwitchInterface(GameInterfaceType.Gameplay);
        }

        [Zenject.Inject]
        public void Construct(GameScene gameScene)
        {
            this.GameScene = gameScene;
        }
    }
}
