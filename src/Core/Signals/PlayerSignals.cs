/*
 * Signals that drive the player manager and its cameras. They cover initialising the manager,
 * reporting camera changes and switching camera type. Others limit and aim the orbit camera,
 * toggle reticules, first-person control and keyboard control, and pin or move the player.
 */
using Supyrb;
using UnityEngine;

namespace Core.Signals
{
    public class InitializePlayerManagerSignal : Signal { }
    
    public class PlayerManagerChangedCameraSignal : Signal<Camera> { }
    
    public class ChangePlayerManagerCameraType : Signal<ChangePlayerManagerCameraType.Type>
    {
        /// <summary>
        /// Only two distinct values exist here. Every alias equals Free or Orbit, so for example
        /// Main == RoomMode and Watch == ChairOrTable are both true.
        /// </summary>
        public enum Type
        {
            Free,
            Orbit,

            // Other names the program uses: walking the room, or orbiting the patient/table.
            RoomMode = Free,
            Default = Free,
            Main = Free,
            Normal = Free,
            None = Free,
            V2 = Free,
            CabinetMode = Orbit,
            Full = Orbit,
            Watch = Orbit,
            ChairOrTable = Orbit
        }
    }

    public class SetOrbitCameraRotationToLayDownPointSignal : Signal<Vector3> { }

    /// <summary>
    /// The third payload is a nullable float, so a dispatch can leave it unset.
    /// </summary>
    public class SetOrbitCameraLimitSignal : Signal<SetOrbitCameraLimitSignal.Limit, Transform, float?>
    {
        /// <summary>
        /// This two-argument overload passes null for the float?, so listeners see null whenever it
        /// is used.
        /// </summary>
        public void Dispatch(Limit limit, Transform point) => Dispatch(limit, point, null);

        /// <summary>
        /// The aliases reuse the values of the seven base poses; for example, Both equals LieDown.
        /// Enum.ToString on an aliased value may therefore print any of the names that share it.
        /// </summary>
        public enum Limit
        {
            None,
            Stand,
            LieDown,
            TableMode,
            TableModeInverted,
            Sit,
            Front,

            // Other names the program uses for the same poses.
            StandSitPose = Stand,
            HorizontalAxis = Stand,
            Loose = Stand,
            LayDown = LieDown,
            VerticalAxis = LieDown,
            Both = LieDown,
            Physiology = LieDown,
            TableMonitor = TableMode,
            Beginning = TableMode,
            TableMonitorOpposite = TableModeInverted,
            AfterBeginning = TableModeInverted,
        }
    }
    
    public class CameraLookAtObjectSignal : Signal<Transform> { }
    
    public class CameraLookAtPatientFaceSignal : Signal<Transform, Transform> { }
    
    public class ToggleReticulesSignal : Signal<bool> { }

    public class SelectReticuleSignal : Signal<int> { }
    
    public class ToggleFpcSignal : Signal<bool>
    {
        public static ToggleFpcSignal Get() => Supyrb.Signals.Get<ToggleFpcSignal>();
        public static void Send(bool value) => Get().Dispatch(value);
    }
    
    public class OpenWorldToggleFpcSignal : Signal<bool> { }
    
    public class PinPlayerSignal : Signal<Transform> { }
    
    public class MovePlayerSignal : Signal<GameObject> { }

    public class ToggleKeyboardControlForOrbitCamera : Signal<bool> { }
}
