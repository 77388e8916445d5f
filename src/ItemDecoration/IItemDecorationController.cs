/*
 * Applies a RemoteDecorationItem for one of SupportedTypes, or restores the default look for a
 * type. The lowercase gameObject matches Unity's Component property, so a MonoBehaviour satisfies
 * that member without extra code.
 */
using MelleVel.ItemDecoration.Elements;
using MelleVel.Scenes.Game.Controllers;
using UnityEngine;

namespace MelleVel.ItemDecoration
{
    public interface IItemDecorationController
    {
        GameObject gameObject { get; }
        ItemDecorationType[] SupportedTypes { get; }
        void Apply(RemoteDecorationItem prefabGameObject, ItemDecorationType key);
        void RestoreDefault(ItemDecorationType itemType);
    }
}
