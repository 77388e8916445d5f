/*
 * Describes where and how a tutorial hand is placed. It holds a HandMode, a target given directly
 * or through a getter, an optional visibility check, an optional callback supplying the mode, an
 * offset, a rotation and an activation callback. Every shorter constructor forwards to the
 * five-argument one with null for what it omits; the callback-mode constructor stores Flat as
 * Mode. SetOffset and SetActivateCallBack return the instance, so calls can be chained.
 */
using System;
using UnityEngine;

namespace MelleVel.Scenes.Game.Tutorial
{
    public enum HandMode
    {
        FullScreen,
        FullScreenRotate,
        Flat,
        FlatRotate
    }

    public class HandModeType
    {
        public Vector3 Offset { get; private set; }
        public HandMode Mode;
        public Transform Object;
        /// <summary>
        /// Getter alternative to Object for a target found later; each shorter constructor sets at
        /// most one of the two.
        /// </summary>
        public Func<Transform> ObjectReciever;
        public Func<bool> VisibilityCheck;
        public Func<HandMode> HandModeCallback;
        public float Rotation = 0f;
        public Action<HandModeType> ActivateCallBack;

        /// <summary>
        /// The activation callback is assigned after the chained constructor runs, because that
        /// constructor does not take one.
        /// </summary>
        public HandModeType(HandMode mHandMode, Transform mObject, Action<HandModeType> mActivateCallBack)
            : this(mHandMode, mObject, null, null, null)
            => ActivateCallBack = mActivateCallBack;
        public HandModeType(HandMode mHandMode, Transform mObject)
            : this(mHandMode, mObject, null, null, null) { }
        public HandModeType(HandMode mHandMode, Transform mObject, Func<bool> mVisibility)
            : this(mHandMode, mObject, null, mVisibility, null) { }
        public HandModeType(HandMode mHandMode, Func<Transform> mObjectReciever)
            : this(mHandMode, null, mObjectReciever, null, null) { }
        public HandModeType(HandMode mHandMode, Func<Transform> mObjectReciever, Func<bool> mVisibility)
            : this(mHandMode, null, mObjectReciever, mVisibility, null) { }
        public HandModeType(Func<HandMode> mHandModeCallback, Func<Transform> mObjectReciever)
            : this(HandMode.Flat, null, mObjectReciever, null, mHandModeCallback) { }
        public HandModeType(HandMode mHandMode, Transform mObject, Func<Transform> mObjectReciever, Func<bool> mVisibility, Func<HandMode> mHandModeCallback)
        {
            this.Mode = mHandMode;
            this.Object = mObject;
            this.ObjectReciever = mObjectReciever;
            this.VisibilityCheck = mVisibility;
            this.HandModeCallback = mHandModeCallback;
        }

        /// <summary>
        /// Z is always 0, and outside the class the offset can only be set through this method.
        /// </summary>
        public HandModeType SetOffset(float mX, float mY) { Offset = new Vector3(mX, mY, 0); return this; }

        public HandModeType SetActivateCallBack(Action<HandModeType> CallBack)
        {
            ActivateCallBack = CallBack;
            return this;
        }

        public void ReleaseActivateCallBack()
        {
            ActivateCallBack = null;
        }
    }
}
