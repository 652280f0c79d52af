using UnityEngine;

namespace Host
{
    /// <summary>
    /// The desktop scene's own objects that neither an installer nor a prefab field of the program
    /// creates, put in by whoever does Unity's part: the platform cursor, which locks the system cursor
    /// for mouse look on a click in the room and frees it on Escape or a middle click, and the main
    /// menu's keyboard toggler (Q). They stay for the app's life (DontDestroyOnLoad): the program's
    /// location loads unload the scene they open in.
    /// </summary>
    public static class DesktopScene
    {
        public static GameObject Open()
        {
            var scene = new GameObject("DesktopScene");
            Object.DontDestroyOnLoad(scene);
            scene.AddComponent<Platform.PlayerManager.Peripheral.Controller.Cursor>();
            scene.AddComponent<Platform.MainMenu.MainMenuKeyboardToggler>();
            return scene;
        }
    }
}
