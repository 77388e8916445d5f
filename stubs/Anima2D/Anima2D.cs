// Stand-in for the Anima2D skeletal-sprite package: the parts src/Anima2D does not declare
// itself (mesh instance, bone, IK solver base).
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Anima2D
{
    public class SpriteMeshInstance : MonoBehaviour
    {
        public string sortingLayerName { get; set; } = "Default";
        public int sortingOrder { get; set; }
        // Typed dynamic: the SpriteMesh asset class lives in the game's own src/Anima2D, which
        // this assembly cannot reference.
        public dynamic spriteMesh { get; set; }
    }

    public class Bone2D : MonoBehaviour
    {
        public float length { get; set; } = 1f;
    }

    [Serializable]
    public abstract class IkSolver2D
    {
        [Serializable]
        public class SolverPose
        {
            public Bone2D bone;
            public Quaternion solverRotation = Quaternion.identity;
        }

        public Bone2D rootBone;
        public Vector3 targetPosition;
        public List<SolverPose> solverPoses = new List<SolverPose>();

        protected abstract void DoSolverUpdate();
    }
}
