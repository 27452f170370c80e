// Stand-in for Rewired's controllers: keyboard, mouse and joysticks (hardware GUID, vibration motors, enabled flag), and their keyboard maps.
using System;

namespace Rewired
{
    /// <summary>
    /// This stub has no Custom member, unlike Rewired's ControllerType, so custom controllers
    /// cannot be represented here.
    /// </summary>
    public enum ControllerType
    {
        Keyboard,
        Mouse,
        Joystick
    }

    public struct ControllerIdentifier
    {
        public int controllerId;
        public ControllerType controllerType;
    }

    public class Controller
    {
        public bool enabled = true;
        public ControllerIdentifier identifier { get; }
        public ControllerType type => identifier.controllerType;

        internal Controller(ControllerType type, int id)
        {
            identifier = new ControllerIdentifier { controllerId = id, controllerType = type };
        }
    }

    public class Keyboard : Controller
    {
        internal Keyboard() : base(ControllerType.Keyboard, 0) { }
    }

    public class Mouse : Controller
    {
        internal Mouse() : base(ControllerType.Mouse, 0) { }
    }

    /// <summary>
    /// Motor levels stay as last set; a joystick without vibration support ignores them.
    /// </summary>
    public class Joystick : Controller
    {
        public Guid hardwareTypeGuid { get; }
        public bool supportsVibration { get; }
        public float vibrationLeftMotor { get; private set; }
        public float vibrationRightMotor { get; private set; }

        internal Joystick(int id, Guid hardwareTypeGuid, bool supportsVibration) : base(ControllerType.Joystick, id)
        {
            this.hardwareTypeGuid = hardwareTypeGuid;
            this.supportsVibration = supportsVibration;
        }

        public void SetVibration(float leftMotorLevel, float rightMotorLevel)
        {
            if (!supportsVibration)
            {
                return;
            }
            vibrationLeftMotor = leftMotorLevel;
            vibrationRightMotor = rightMotorLevel;
        }

        public void StopVibration()
        {
            SetVibration(0, 0);
        }
    }

    public class ControllerMap
    {
        public ControllerType controllerType { get; }
        public int controllerId { get; internal set; }
        public string categoryName { get; internal set; }
        public string layoutName { get; internal set; }
        public bool enabled { get; set; } = true;

        protected ControllerMap(ControllerType controllerType)
        {
            this.controllerType = controllerType;
        }
    }

    public class KeyboardMap : ControllerMap
    {
        public KeyboardMap() : base(ControllerType.Keyboard) { }
    }

    public class ControllerStatusChangedEventArgs : EventArgs
    {
        public Controller controller { get; }
        public ControllerType controllerType => controller.type;
        public int controllerId => controller.identifier.controllerId;

        internal ControllerStatusChangedEventArgs(Controller controller)
        {
            this.controller = controller;
        }
    }
}
