/*
 * Solves a two-bone limb in the XY plane so the end of the second bone reaches the target
 * position. The law of cosines turns the root-to-target distance and the two bone lengths into a
 * root offset angle and a joint bend angle. These are combined with the target direction, measured
 * in the root's parent space, and written to the two solver poses.
 */
using System;
using UnityEngine;

namespace Anima2D
{
	[Serializable]
	public class IkSolver2DLimb : IkSolver2D
	{
		public bool flip;

		public IkSolver2DLimb()
		{
		}

		protected override void DoSolverUpdate()
		{
			if (!this.rootBone || this.solverPoses.Count != 2)
			{
				return;
			}
			IkSolver2D.SolverPose solverPose = this.solverPoses[0];
			IkSolver2D.SolverPose solverPose2 = this.solverPoses[1];
			Vector3 vector = this.targetPosition - this.rootBone.transform.position;
			vector.z = 0f;
			float magnitude = vector.magnitude;
			float num = 0f;
			float num2 = 0f;
			float sqrMagnitude = vector.sqrMagnitude;
			float num3 = solverPose.bone.length * solverPose.bone.length;
			float num4 = solverPose2.bone.length * solverPose2.bone.length;
			float num5 = (sqrMagnitude + num3 - num4) / (2f * solverPose.bone.length * magnitude);
			float num6 = (sqrMagnitude - num3 - num4) / (2f * solverPose.bone.length * solverPose2.bone.length);
			// Out-of-range cosines (target beyond reach, too close, or at zero distance giving
			// NaN) leave both angles zero, so the limb points straight at the target; lengths 1
			// and 1 at distance 2 give cosines of exactly 1 and a straight limb too.
			if (num5 >= -1f && num5 <= 1f && num6 >= -1f && num6 <= 1f)
			{
				num = Mathf.Acos(num5) * 57.29578f;
				num2 = Mathf.Acos(num6) * 57.29578f;
			}
			// Flip mirrors which side the joint bends to by negating both angles.
			float num7 = (!this.flip) ? 1f : -1f;
			Vector3 vector2 = Vector3.ProjectOnPlane(this.targetPosition - this.rootBone.transform.position, this.rootBone.transform.forward);
			if (this.rootBone.transform.parent)
			{
				vector2 = this.rootBone.transform.parent.InverseTransformDirection(vector2);
			}
			float num8 = Mathf.Atan2(vector2.y, vector2.x) * 57.29578f;
			solverPose.solverRotation = Quaternion.Euler(0f, 0f, num8 - num7 * num);
			solverPose2.solverRotation = Quaternion.Euler(0f, 0f, num7 * num2);
		}
	}
}
