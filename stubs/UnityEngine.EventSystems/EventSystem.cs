// Stand-in for UnityEngine.EventSystems (Unity UI): the event system and pointer handler interface.
using System.Collections.Generic;

namespace UnityEngine.EventSystems
{
    public abstract class UIBehaviour : MonoBehaviour
    {
    }

    public class EventSystem : UIBehaviour
    {
        static readonly List<EventSystem> sEnabled = new List<EventSystem>();

        // The first enabled event system, as the engine keeps it.
        public static EventSystem current
        {
            get
            {
                sEnabled.RemoveAll(e => e == null);
                return sEnabled.Count > 0 ? sEnabled[0] : null;
            }
        }

        // Nothing is drawn, so no pointer is ever over a UI object.
        public bool IsPointerOverGameObject() { return false; }

        void OnEnable() { sEnabled.Add(this); }

        void OnDisable() { sEnabled.Remove(this); }
    }

    public class PointerEventData
    {
        public PointerEventData(EventSystem eventSystem) { }
    }

    public interface IPointerClickHandler
    {
        void OnPointerClick(PointerEventData eventData);
    }
}
