using UnityEngine;

namespace MelleVel.Common
{
    public class ConstantRotator : MonoBehaviour
    {
        public Vector3 Speed;

        public void Update()
        {
            // Speed is in degrees per second; the per-frame step is applied to the current quaternion
            // so the rotation never passes through Euler angles read back from it.
            transform.localRotation = transform.localRotation * Quaternion.Euler(Speed.x * Time.deltaTime, Speed.y * Time.deltaTime, Speed.z * Time.deltaTime);
        }
    }
}
