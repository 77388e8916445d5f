// Stand-in for UnityEngine (engine runtime): input state; the host or a test feeds it, and "this frame" flags clear after the next frame.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public enum TouchPhase { Began, Moved, Stationary, Ended, Canceled }

    /// <summary>
    /// Only these six codes exist here, unlike Unity's KeyCode, which also names letters, digits,
    /// arrows, function keys and mouse buttons.
    /// </summary>
    public enum KeyCode { None = 0, Backspace = 8, Tab = 9, Return = 13, Escape = 27, Space = 32 }

    public struct Touch
    {
        public int fingerId;
        public Vector2 position;
        public Vector2 deltaPosition;
        public TouchPhase phase;
    }

    public static class Input
    {
        static readonly object gate = new object();
        static readonly HashSet<KeyCode> keysDown = new HashSet<KeyCode>();
        static bool held, pressed, released, clearQueued;
        static Touch[] frameTouches = new Touch[0];

        public static Vector3 mousePosition { get; private set; }
        public static Touch[] touches { get { lock (gate) return (Touch[])frameTouches.Clone(); } }
        public static int touchCount { get { lock (gate) return frameTouches.Length; } }
        public static bool GetKeyDown(KeyCode key) { lock (gate) return keysDown.Contains(key); }
        // Only the left button (0) is fed.
        public static bool GetMouseButton(int button) { lock (gate) return button == 0 && held; }
        public static bool GetMouseButtonDown(int button) { lock (gate) return button == 0 && pressed; }
        public static bool GetMouseButtonUp(int button) { lock (gate) return button == 0 && released; }

        // Feeding, for the host and tests: each call holds for the next frame.
        public static void SimulateKeyDown(KeyCode key) { lock (gate) keysDown.Add(key); QueueClear(); }
        public static void SimulateMouse(Vector3 position, bool down)
        {
            lock (gate)
            {
                mousePosition = position;
                if (down && !held) pressed = true;
                if (!down && held) released = true;
                held = down;
            }
            QueueClear();
        }
        public static void SimulateTouches(params Touch[] touches) { lock (gate) frameTouches = touches ?? new Touch[0]; QueueClear(); }

        static void QueueClear()
        {
            lock (gate) { if (clearQueued) return; clearQueued = true; }
            EngineHost.OnFrame += Clear;
        }
        static void Clear()
        {
            EngineHost.OnFrame -= Clear;
            // Touches vanish one frame after they are fed. In Unity, a finger that is still down
            // stays in touches, as Moved or Stationary, until it lifts.
            lock (gate) { keysDown.Clear(); pressed = released = clearQueued = false; frameTouches = new Touch[0]; }
        }
    }
}
