using UnityEngine;

namespace MelleVel.Common {
    public class iPhoneXGuide : MonoBehaviour {

        public static void Create() {
            #if UNITY_EDITOR
            if(CameraResizer.IsIPhoneX) {
                GameObject iPhoneX = GameObject.CreatePrimitive(PrimitiveType.Cube);
                iPhoneX.name = "iPhoneX";
                iPhoneX.transform.localScale = new Vector3(CameraResizer.iPhoneXScreen.x, CameraResizer.iPhoneXScreen.y, 0.01f);
            }
            if(CameraResizer.IsIPhoneXMax) {
                GameObject iPhoneXMax = GameObject.CreatePrimitive(PrimitiveType.Cube);
                iPhoneXMax.name = "iPhoneXMax";
                iPhoneXMax.transform.localScale = new Vector3(CameraResizer.iPhoneXMaxScreen.x, CameraResizer.iPhoneXMaxScreen.y, 0.01f);
            }
            #endif
        }

    }

}
