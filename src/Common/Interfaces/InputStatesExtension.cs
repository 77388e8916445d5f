/*
 * Converts a touch's phase into the shared InputStates value.
 */
namespace MelleVel.Common.Interfaces {
    using UnityEngine;

    public static class InputStatesExtension {

        public static InputStates GetInputState(this Touch Touch) {
            // Only Began and Ended map to Down and Up; Moved, Stationary and Canceled all report
            // Move.
            switch (Touch.phase)
            {
                case TouchPhase.Began:
                    return InputStates.Down;
                case TouchPhase.Ended:
                    return InputStates.Up;
                default:
                    return InputStates.Move;
            }
        }

    }
}
