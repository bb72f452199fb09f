// Stand-in for the Unity engine: the Input System's Keyboard and Mouse (buttons set by the host).
namespace UnityEngine.InputSystem
{
    public class ButtonControl
    {
        bool pressed, pressedLastFrame;

        public bool isPressed => pressed;
        public bool wasPressedThisFrame => pressed && !pressedLastFrame;

        /// <summary>
        /// The Input System's ButtonControl has no such setter; here the host presses buttons
        /// directly, and a press edge lasts until the next EngineHost.Step.
        /// </summary>
        public void SetPressed(bool value) => pressed = value;
        internal void TakeEdge() => pressedLastFrame = pressed;
    }

    public sealed class KeyControl : ButtonControl { }

    public sealed class Keyboard
    {
        public static Keyboard current { get; set; } = new Keyboard();

        public KeyControl wKey { get; } = new KeyControl();
        public KeyControl aKey { get; } = new KeyControl();
        public KeyControl sKey { get; } = new KeyControl();
        public KeyControl dKey { get; } = new KeyControl();
        public KeyControl qKey { get; } = new KeyControl();

        internal void TakeEdges()
        {
            foreach (var key in new[] { wKey, aKey, sKey, dKey, qKey }) key.TakeEdge();
        }
    }

    public sealed class Mouse
    {
        public static Mouse current { get; set; } = new Mouse();

        public ButtonControl leftButton { get; } = new ButtonControl();

        internal void TakeEdges() => leftButton.TakeEdge();
    }
}
