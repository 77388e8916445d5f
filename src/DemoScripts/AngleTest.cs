/*
 * Each frame finds the direction from PointA to PointB as an angle in radians, logs it, and moves
 * PointA 0.01 units along that direction, so PointA creeps toward PointB.
 */
using UnityEngine;

namespace DemoScripts
{
    public class AngleTest : MonoBehaviour
    {
        public Transform PointA;
        public Transform PointB;

        public float Angle;

        public void Update()
        {
            Angle = AngleBetweenVector2(PointA.transform.position, PointB.transform.position);

            Debug.Log("Angle: " + Angle);
            
            float x = Mathf.Cos(Angle);
            float y = Mathf.Sin(Angle);

            PointA.transform.position += new Vector3(x, y, 0) * 0.01f;
        }

        /// <summary>
        /// Atan2 gives radians in the range -π to π. For example, if B is directly above A, then x
        /// is 0, y is positive, and the result is π/2.
        /// </summary>
        private float AngleBetweenVector2 (Vector2 vec1, Vector2 vec2)
        {
          float x = vec2.x - vec1.x;
          float y = vec2.y - vec1.y;
          float angle = Mathf.Atan2(y, x);
          return angle;
        }
    }
}
