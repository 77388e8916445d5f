/*
 * Binds a Button to its parent popup's IsManualHideTriggerAllowed flag. A click calls ManualHide
 * only while the flag is true. Each change of the flag either toggles the button's interactable
 * state or, when HideWhenNotAllowed is set, activates or deactivates the whole object.
 */
using UnityEngine;
using UnityEngine.UI;
using MelleVel.Base;
using UniRx;

namespace MelleVel.Scenes.Game.Elements
{
    [RequireComponent(typeof(Button))]
    public class ManualHideTrigger : MonoBehaviour
    {
        public bool		HideWhenNotAllowed;

        /// <summary>
        /// Both properties search the hierarchy on every access; nothing is cached.
        /// </summary>
        public BasePopup	ParentPopup { get { return GetComponentInParent<BasePopup>(); } }
        public Button		CurrentButton { get { return GetComponent<Button>(); } }

        public void		OnEnable(){
	    ChangeStatus();
	    AttachStatusHandler();
	    if(CurrentButton != null && ParentPopup != null && ParentPopup.IsManualHideTriggerAllowed != null){
		// Runtime listeners are cleared first so that repeated enables do not register OnClicked
		// twice.
		CurrentButton.onClick.RemoveAllListeners();
		CurrentButton.onClick.AddListener(OnClicked);
	    }
	}
	protected void	OnClicked(){
	    if(ParentPopup != null && ParentPopup.IsManualHideTriggerAllowed != null && ParentPopup.IsManualHideTriggerAllowed.Value){
		ParentPopup.ManualHide();
	    }
	}
	protected void	AttachStatusHandler(){
	    if(ParentPopup != null){
		ParentPopup
		    .IsManualHideTriggerAllowed
		    .Subscribe(OnHideTriggerStatusChanged)
		    .AddTo(this);
	    }
	}
	protected void	OnHideTriggerStatusChanged(bool status){
	    ChangeStatus();
	}
	protected void	ChangeStatus(){
	    // A missing parent popup counts as not allowed.
	    bool	disable= true;
	    if(ParentPopup != null && ParentPopup.IsManualHideTriggerAllowed.Value){
		disable= false;
	    }
	    if(disable){
		if(HideWhenNotAllowed){
		    this.gameObject.SetActive(false);
		}else{
		    CurrentButton.interactable = false;
		}
	    }else{
		if(HideWhenNotAllowed){
		    this.gameObject.SetActive(true);
		}else{
		    CurrentButton.interactable = true;
		}
	    }
	}
        public void		OnDisable(){
	}
    }
}
