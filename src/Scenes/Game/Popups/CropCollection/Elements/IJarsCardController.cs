namespace MelleVel.Scenes.Game.Popups.CropCollection.Elements
{
    /// <summary>
    /// Four separate callbacks. Hide and show act on this controller's visibility only, while
    /// success resets every card.
    /// </summary>
    public interface IJarsCardController
    {
        /// <summary>
        /// Hide, but don't close the parent popup
        /// </summary>
        void CardHideCallBack();
        
        /// <summary>
        /// Show the controller in case it was hidden before,
        /// and reset parent showing state check
        /// </summary>
        void CardShowCallBack();
        
        /// <summary>
        /// Callback when the Get More Jars button is clicked
        /// </summary>
        void CardShowIAPMenu();
        
        /// <summary>
        /// Whenever there is a card success, everything should be reset for all cards
        /// </summary>
        void CardSuccessCallBack();
    }
}
