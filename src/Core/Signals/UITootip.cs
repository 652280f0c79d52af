/*
 * Signals that move an object relative to the camera or rotate it toward the camera. Each
 * dispatches a mutable Config class holding the target Transform plus offsets or timing values.
 * ChangeHandsTypeSignal carries a plain string.
 */
using Supyrb;
using UnityEngine;

namespace Core.Signals
{
    public class MoveObjectRelativeToCameraSignal : Signal<MoveObjectRelativeToCameraSignal.Config>
    {
        public class Config
        {
            public Transform objectTransform;
            public float forward;
            public float up;
            public float right;
            public float time;
        }
    }
    
    /// <summary>
    /// Unlike the full move config, this one has no right offset and no time.
    /// </summary>
    public class MoveObjectRelativeToCameraLockXAxisSignal : Signal<MoveObjectRelativeToCameraLockXAxisSignal.Config>
    {
        public class Config
        {
            public Transform objectTransform;
            public float forward;
            public float up;
        }
    }

    public class RotateObjectToCameraSignal : Signal<RotateObjectToCameraSignal.Config>
    {
        /// <summary>
        /// Holds only timing values, with no offsets.
        /// </summary>
        public class Config
        {
            public Transform objectTransform;
            public float time;
            public float delay;
        }
    }

    public class ChangeHandsTypeSignal : Signal<string> { }
}
