/*
 * Makes an object a clickable gift that forwards clicks to the scene's global gift controller and
 * pulses its scale while enabled. OnEnable starts an endless tween sequence tagged with a string
 * id, and OnDisable kills every tween under that id.
 */
using UnityEngine;
using MelleVel.Common.Interfaces;
using Zenject;
using MelleVel.Scenes.Game.Elements;
using MelleVel.Extensions;
using DG.Tweening;

namespace MelleVel.Scenes.Game.Elements
{
    public class GlobalGiftComponent : MonoBehaviour, IInteractable, IInteractablePriority
    {
        protected GameScene		GameScene;
	public bool	DisableUIWhenClicked { get{ return false; } }
        public int			Priority { get{ return 25; } }
	public bool	DoesSkipOtherInteractable { get{ return true; } }

	public void		Clicked(GameInterfaceType GameplayInterface){
	    // GameScene is set only by the Zenject Construct call, so clicks that arrive before
	    // injection are ignored.
	    if(GameScene != null){
		GameScene.ControllerSettings.GlobalGiftController.OnGiftClicked ();
	    }
	}
	public void		Interact(InputStates inputState,GameInterfaceType GameplayInterface){
	}
	public void		OnEnable(){
	    // The scale is reset first so that a pulse killed mid-stretch does not leave the object
	    // enlarged when the loop restarts.
	    transform.localScale= new Vector3 (1, 1, 1);
            DOTween.Sequence()
		.SetId("GlobalGiftComponent")
		.SetLoops(-1)
		.Append(transform.DOScale(new Vector3(1.05f, 1.1f, 1.0f), 0.3f).SetEase(Ease.InOutSine))
		.Append(transform.DOScale(new Vector3(1.0f, 1.0f, 1.0f), 0.3f).SetEase(Ease.InOutSine))
	    .Play();	
	}

	public void		OnDisable(){
	    DOTween.Kill("GlobalGiftComponent");
	}

        [Inject]
        public void Construct(GameScene gameScene)
        {
            GameScene = gameScene;
        }
    }
}
