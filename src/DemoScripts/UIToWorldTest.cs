/*
 * Each frame, in edit mode too, moves WorldObject to the world-space center of UIObject's
 * rectangle, with z forced to 0.
 */
using UnityEngine;

namespace DemoScripts
{
    [ExecuteInEditMode]
    public class UIToWorldTest : MonoBehaviour
    {
        public RectTransform UIObject;
        public Transform     WorldObject;

        public void Update()
        {
            if(UIObject != null && WorldObject != null)
            {
                Vector3[] corners = new Vector3[4];
                // GetWorldCorners fills the array as bottom-left, top-left, top-right,
                // bottom-right, so corners 0 and 2 are opposite corners of the rectangle.
                UIObject.GetWorldCorners(corners);
                var   rect  = new Rect(corners[0].x, corners[0].y, corners[2].x - corners[0].x, corners[2].y - corners[0].y);
                WorldObject.transform.position = new Vector3(rect.x + rect.width * 0.5f, rect.y + rect.height * 0.5f, 0);
            }
        }
    }
}
