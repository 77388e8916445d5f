/*
 * Fakes height on a 2D object. FakePosition holds the ground x and y plus a height z, and each
 * assignment lifts the sprite by z while a shadow stays on the ground and shrinks. DOMove tweens
 * FakePosition through its setter, so every tween step repositions both. Update records the
 * per-frame displacement in Velocity.
 */
using DG.Tweening;
using UnityEngine;

namespace MelleVel.Scenes.Game.Elements.Base {
	public class BaseFake3D : MonoBehaviour {
		protected Vector3 fakePosition;
		public Transform FakeShadow;
		public Vector3 Velocity;
		protected Vector3 oldPosition;
		public Vector3 FakePosition {
			get {
				return fakePosition;
			}
			set {
				fakePosition = value;
				UpdatePosition();
			}
		}

		protected void UpdatePosition() {
			// A negative height is clamped to 0; assigning through the property re-enters this
			// method once with z equal to 0.
			if (FakePosition.z < 0) {
				FakePosition = new Vector3(FakePosition.x, FakePosition.y, 0);
			}

			transform.position = new Vector3(FakePosition.x, FakePosition.y + FakePosition.z, -10);
			if (FakeShadow != null) {
				FakeShadow.transform.position = new Vector3(FakePosition.x, FakePosition.y, -10);
				// The shadow shrinks linearly with height: z = 3 gives 0.5, and z = 6 or more
				// gives 0.
				float ShadowScale = 1 - FakePosition.z / 6;
				if(ShadowScale < 0) {
					ShadowScale = 0;
				}
				FakeShadow.transform.localScale = new Vector3(ShadowScale, ShadowScale, 0);
			}
		}

		public void Update() {
			// Displacement since the previous frame in world units, not a per-second speed.
			Velocity = transform.position - oldPosition;
			oldPosition = transform.position;
		}
		public Tweener DOMove(Vector3 ToPosition, float Duration) {
			return DOTween.To(() => FakePosition, v => FakePosition = v, ToPosition, Duration);
		}
	}
}
