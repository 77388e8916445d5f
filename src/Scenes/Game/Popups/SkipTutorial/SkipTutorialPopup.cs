/*
 * A confirmation popup: Show stores a continue callback, replacing any earlier one. Continue hides
 * the popup and then invokes the callback if it is set; Cancel only hides.
 */
using MelleVel.Base;

namespace MelleVel.Scenes.Game.Popups.SkipTutorial
{
    public class SkipTutorialPopup : MelleVel.Base.BasePopup
    {
        #region Fields
        
        protected System.Action ContinueCallBack;

        #endregion Fields

        #region Public methods

        public void Show(System.Action CallBack, bool force = false)
        {
            this.ContinueCallBack = CallBack;
            
            base.Show(force);
        }
        
        public void OnContinueClicked()
        {
            this.ManualHide();
            
            this.ContinueCallBack?.Invoke();
        }

        public void OnCancelClicked()
        {
            this.ManualHide();
        }
        #endregion Public methods
        
    }
}
