// Stand-in for the engine's and the game's input (Monocle.MInput, Celeste.Input) and the mod
// loader's ButtonBinding. The host sets what is held before each frame; pressed and released come
// from the change since the last frame.
using System.Collections.Generic;
using Celeste;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;

namespace Monocle
{
    public static class MInput
    {
        public static MouseData Mouse = new MouseData();

        private static readonly List<VirtualButton> buttons = new List<VirtualButton>();

        internal static void Track(VirtualButton button) => buttons.Add(button);

        /// <summary>Called at the end of each frame: what is held now is last frame's state next time.</summary>
        internal static void EndFrame()
        {
            Mouse.EndFrame();
            foreach (VirtualButton button in buttons)
                button.EndFrame();
        }

        public class MouseData
        {
            public bool LeftHeld;
            public bool RightHeld;
            /// <summary>The mouse in game pixels on the screen.</summary>
            public Vector2 Position;

            private bool leftWas;
            private bool rightWas;

            public bool CheckLeftButton => LeftHeld;
            public bool PressedLeftButton => LeftHeld && !leftWas;
            public bool ReleasedLeftButton => !LeftHeld && leftWas;
            public bool CheckRightButton => RightHeld;
            public bool PressedRightButton => RightHeld && !rightWas;
            public bool ReleasedRightButton => !RightHeld && rightWas;

            internal void EndFrame()
            {
                leftWas = LeftHeld;
                rightWas = RightHeld;
            }
        }
    }

    public class VirtualButton
    {
        public bool Held;
        private bool was;

        public VirtualButton() => MInput.Track(this);

        public bool Check => Held;
        public bool Pressed => Held && !was;
        public bool Released => !Held && was;

        internal void EndFrame() => was = Held;

        public static implicit operator bool(VirtualButton button) => button.Held;
    }

    public class VirtualIntegerAxis
    {
        public int Value;

        public static implicit operator int(VirtualIntegerAxis axis) => axis.Value;
    }
}

namespace Celeste
{
    using Monocle;

    public static class Input
    {
        public static VirtualButton Grab = new VirtualButton();
        public static VirtualButton Jump = new VirtualButton();
        public static VirtualIntegerAxis MoveX = new VirtualIntegerAxis();
        public static VirtualIntegerAxis MoveY = new VirtualIntegerAxis();
    }
}

namespace Celeste.Mod
{
    using Monocle;

    public class ButtonBinding : VirtualButton
    {
        public List<Buttons> Buttons = new List<Buttons>();
        public List<Keys> Keys = new List<Keys>();

        public ButtonBinding() { }

        public ButtonBinding(Buttons button, Keys key)
        {
            Buttons.Add(button);
            Keys.Add(key);
        }
    }
}
