/*
 * Bundles the bounds an orbit camera works within: distance range, pitch range, slide range along
 * the target's forward axis, and flags that block axes or yaw. Instances come only from the three
 * factory methods because the constructor is private; each starts from a 0.5..1.4 distance range
 * and ±60 pitch, and overrides part of that.
 */
namespace CoreNonVr.PlayerManager.PlayerControllerOrbit
{
    public class OrbitCameraLimit
    {
        public readonly float MinDistance;

        /// <summary>
        /// Read by the mouse controller to decide how horizontal drag slides the centre while the
        /// patient lies down.
        /// </summary>
        public bool IsBlockAxisX;
        public bool IsBlockAxisZ;
        public float MaxDistance;


        /// <summary>
        /// When true, horizontal mouse drag leaves yaw unchanged and the A/D keys are ignored.
        /// </summary>
        public bool Rotation;
        public float RotationYMax = 60;
        public float RotationYMin = -60;

        public float MaxTranslation = 0.8f;
        public float MinTranslation = -1;
        private OrbitCameraLimit() {
            MinDistance = 0.5f;
            MaxDistance = 1.4f;
        }

        public static OrbitCameraLimit GetStandSitPoseLimit() {
            return new OrbitCameraLimit();
        }
        
        public static OrbitCameraLimit GetLayPoseLimit() {
            // Lying and table poses widen the pitch range and cap the distance at 1.
            return new OrbitCameraLimit {
                                            MinTranslation = -.5f,
                                            MaxTranslation = 1,
                                            IsBlockAxisX = true,
                                            IsBlockAxisZ = true,
                                            Rotation = true,
                                            RotationYMax = 90,
                                            RotationYMin = -90,
                                            MaxDistance = 1
                                        };
        }
        
        public static OrbitCameraLimit GetTableModeLimit() {
            return new OrbitCameraLimit {
                                            MinTranslation = -.8f,
                                            MaxTranslation = 1,
                                            IsBlockAxisX = true,
                                            IsBlockAxisZ = true,
                                            Rotation = true,
                                            RotationYMax = 104,
                                            RotationYMin = -30,
                                            MaxDistance = 1
                                        };
        }
    }
}
