/*
 * Asset holding a single Vector2, creatable from the editor's asset menu.
 */
using UnityEngine;

namespace MelleVel.Settings.Types
{
    [CreateAssetMenu]
    public class Vector2Variable : ScriptableObject
    {
        public Vector2 Value;
    }
}
