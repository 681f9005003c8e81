// Stand-in for the game's input library (not its code): the local player's gamepad, read through the gamepad template's d-pad; the host presses it.
using System.Collections.Generic;
using UnityEngine;

namespace Rewired
{
    public class Player
    {
        public readonly ControllerHelper controllers = new ControllerHelper();
        public class ControllerHelper
        {
            /// <summary>The player's gamepads: one plain pad.</summary>
            public IList<Joystick> Joysticks { get; } = new List<Joystick> { new Joystick() };
        }
    }

    public class Controller
    {
        internal readonly GamepadTemplate template = new GamepadTemplate();
        public T GetTemplate<T>() where T : class, IControllerTemplate => template as T;
    }
    public class Joystick : Controller { }

    public interface IControllerTemplate { }
    public interface IGamepadTemplate : IControllerTemplate { IControllerTemplateDPad dPad { get; } }
    public interface IControllerTemplateDPad { IControllerTemplateButton up { get; } IControllerTemplateButton down { get; } }
    public interface IControllerTemplateButton { bool justPressed { get; } }

    class GamepadTemplate : IGamepadTemplate, IControllerTemplateDPad
    {
        internal readonly Button upButton = new Button(), downButton = new Button();
        public IControllerTemplateDPad dPad => this;
        public IControllerTemplateButton up => upButton;
        public IControllerTemplateButton down => downButton;
    }

    /// <summary>A press counts as just pressed for the next frame, as a key does.</summary>
    class Button : IControllerTemplateButton
    {
        bool held;
        int downAt = -1;
        public void Set(bool down)
        {
            if (down && !held) downAt = Time.frameCount + 1;
            held = down;
        }
        public bool justPressed => held && downAt == Time.frameCount;
    }
}
