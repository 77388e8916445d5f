using UnityEngine;

namespace MelleVel.Common
{
    public class ConstantRotator : MonoBehaviour
    {
        public Vector3 Speed;

        public void Update()
        {
            // Speed is in degrees per second; adding to Euler angles read back from the quaternion
            // may wrap or reinterpret them.
            transform.localRotation = Quaternion.Euler(transform.localRotation.eulerAngles.x + Speed.x * Time.deltaTime, transform.localRotation.eulerAngles.y + Speed.y * Time.deltaTime, transform.localRotation.eulerAngles.z + Speed.z * Time.deltaTime);
        }
    }
}
