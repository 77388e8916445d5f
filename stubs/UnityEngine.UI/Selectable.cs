// Stand-in for UnityEngine.UI (Unity UI): selectables (button, input field) as value holders.
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    public struct ColorBlock
    {
        public Color disabledColor;
    }

    public class Selectable : UIBehaviour
    {
        Graphic mTargetGraphic;

        public bool interactable { get; set; } = true;

        public ColorBlock colors { get; set; } = new ColorBlock { disabledColor = new Color(0.78f, 0.78f, 0.78f, 0.5f) };

        // Unset, it is the graphic on the same object, as the editor assigns it.
        public Graphic targetGraphic
        {
            get { return mTargetGraphic != null ? mTargetGraphic : (mTargetGraphic = GetComponent<Graphic>()); }
            set { mTargetGraphic = value; }
        }

        public Image image
        {
            get { return targetGraphic as Image; }
            set { targetGraphic = value; }
        }

        // Gives the keyboard focus; there is no keyboard here.
        public virtual void Select() { }
    }

    public class Button : Selectable
    {
        public class ButtonClickedEvent : UnityEvent
        {
        }

        public ButtonClickedEvent onClick { get; set; } = new ButtonClickedEvent();
    }

    public class InputField : Selectable
    {
        public string text { get; set; } = "";
    }
}
