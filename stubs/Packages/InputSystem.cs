// Stand-in for Unity's Input System keyboard: the host presses SPACE, and it reads as pressed during the next frame.
namespace UnityEngine.InputSystem
{
    using UnityEngine.InputSystem.Controls;

    public class Keyboard
    {
        /// <summary>
        /// Current is never null here, unlike Unity, where it is null while no keyboard is
        /// attached.
        /// </summary>
        public static Keyboard current { get; private set; } = new Keyboard();

        public KeyControl spaceKey { get; } = new KeyControl();

        internal static void Reset()
        {
            current = new Keyboard();
        }

        internal void BeginFrame()
        {
            spaceKey.BeginFrame();
        }
    }
}

namespace UnityEngine.InputSystem.Controls
{
    public class KeyControl
    {
        private bool pressed;

        public bool wasPressedThisFrame { get; private set; }

        public void Press()
        {
            pressed = true;
        }

        internal void BeginFrame()
        {
            wasPressedThisFrame = pressed;
            pressed = false;
        }
    }
}
