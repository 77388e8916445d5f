/*
 * Decoration card whose layout refresh hook is empty, so it updates nothing.
 */
using DG.Tweening;
using UnityEngine;
namespace MelleVel.ItemDecoration.Popups
{
	public class HeadDecorationCard : BaseDecorationCard
	{
		protected override void RefreshLayoutInternal()
		{
		}
	}
}
