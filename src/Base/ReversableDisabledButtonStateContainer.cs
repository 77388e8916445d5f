/*
 * Disables a UI button in a way that can be reversed. Setup records the original material of each
 * of its graphics and the colour of each TextMeshPro text, swaps in a disabled material and
 * half-transparent black, and turns interaction off. Revert puts the recorded values back and
 * re-enables the button. The two small state classes each hold one element and its saved value.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using DG.Tweening;
using MelleVel.Assets;
using MelleVel.Base;
using MelleVel.Common;
using MelleVel.Dependency;
using MelleVel.Extensions;
using MelleVel.Scenes.Game.Elements;
using MelleVel.Settings;
using ModestTree;
using Newtonsoft.Json;
using UniRx;
using UnityEngine;
using UnityEngine.UI;
using Zenject;
using Object = System.Object;

namespace MelleVel.Base
{
    public class ReversableDisabledImageState
    {
        public Graphic  Element  { get; set; }
        public Material Material { get; set; }
    }
    
    public class ReversableDisabledTextMeshProState
    {
        public TMPro.TextMeshProUGUI Element { get; set; }
        public Color                 Color   { get; set; }
    }

    public class ReversableDisabledButtonStateContainer
    {
        protected List<ReversableDisabledImageState> ImageElements       = new List<ReversableDisabledImageState>();
        protected List<ReversableDisabledTextMeshProState> TextElements = new List<ReversableDisabledTextMeshProState>();
        protected Button                             ButtonElement;

        [NonSerialized, Inject, JsonIgnore] protected AssetResources AssetResources;

        public ReversableDisabledButtonStateContainer() {}

        /// <summary>
        /// Returns null for a missing button or one that is already non-interactable, so the
        /// container only restores buttons it disabled itself. Setup reads the injected
        /// AssetResources, which the plain constructor does not set.
        /// </summary>
        public static ReversableDisabledButtonStateContainer Create(DependencyManager DependencyManager, Button Button)
        {
            if (Button == null)
                return null;
            if (Button.interactable == false)
                return null;
            
            return DependencyManager.Create<ReversableDisabledButtonStateContainer>(e => e.Setup(Button));
        }

        protected void Setup(Button Provided)
        {
            ButtonElement = Provided;
            
            var ImageCandidates = new List<Graphic>();
            // GetComponentsInChildren includes the button's own object, so the target graphic can
            // appear twice. Distinct keeps one saved state per graphic; otherwise the second entry
            // would record the disabled material as the original.
            ImageCandidates.Add(ButtonElement.targetGraphic);
            ImageCandidates.AddRange(ButtonElement.GetComponentsInChildren<Image>());
            ImageCandidates.Where(x => x != null).Distinct().ForEach(Element =>
            {
                ImageElements.Add(new ReversableDisabledImageState()
                {
                    Element = Element, Material = Element.material
                });
                Element.material = AssetResources.UIDisableMaterial;
            });
            ButtonElement.GetComponentsInChildren<TMPro.TextMeshProUGUI>().ForEach(Element =>
            {
                TextElements.Add(new ReversableDisabledTextMeshProState()
                {
                    Element = Element, Color = Element.color
                });
                // Black at alpha 0.5 whatever the original colour, which was saved just above.
                Element.color = new Color(0f, 0f, 0f, 0.5f);
            });

            ButtonElement.interactable = false;
        }

        /// <summary>
        /// Elements destroyed since Setup are skipped; the saved lists are kept, so each call
        /// reapplies the same values.
        /// </summary>
        public void Revert()
        {
            ButtonElement.interactable = true;

            ImageElements.ForEach(e =>
            {
                if (e != null && e.Element != null)
                {
                    e.Element.material = e.Material;
                }
            });
            TextElements.ForEach(e =>
            {
                if (e != null && e.Element != null)
                {
                    e.Element.color = e.Color;
                }
            });
        }
    }
}
