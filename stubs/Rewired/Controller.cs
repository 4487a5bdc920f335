// Stand-in for Rewired's controllers (Controller, Joystick, the Xbox One gamepad extension); no device is read.
using System;
using System.Collections.Generic;
using Rewired.ControllerExtensions;

namespace Rewired
{
    public abstract class Controller
    {
        public abstract ControllerType type { get; }
    }

    public class Joystick : Controller
    {
        readonly float[] motors = new float[2];
        readonly List<ControllerExtension> extensions;

        internal Joystick(bool supportsVibration, ControllerExtension[] extensions)
        {
            this.supportsVibration = supportsVibration;
            this.extensions = new List<ControllerExtension>(extensions);
        }

        public override ControllerType type => ControllerType.Joystick;
        public bool supportsVibration { get; }
        public Guid deviceInstanceGuid { get; } = Guid.NewGuid();

        /// <summary>
        /// In this stub the levels are only stored for GetVibration to read back; Rewired sends
        /// them to the device's motors.
        /// </summary>
        public void SetVibration(float leftMotorLevel, float rightMotorLevel)
        {
            if (!supportsVibration)
            {
                return;
            }
            motors[0] = leftMotorLevel;
            motors[1] = rightMotorLevel;
        }

        public float GetVibration(int motorIndex)
        {
            return motorIndex >= 0 && motorIndex < motors.Length ? motors[motorIndex] : 0f;
        }

        public void StopVibration()
        {
            Array.Clear(motors, 0, motors.Length);
        }

        public T GetExtension<T>() where T : ControllerExtension
        {
            foreach (var e in extensions)
            {
                if (e is T found)
                {
                    return found;
                }
            }
            return null;
        }
    }
}

namespace Rewired.ControllerExtensions
{
    public abstract class ControllerExtension
    {
    }
}

namespace Rewired.Platforms.XboxOne
{
    public enum XboxOneGamepadMotorType
    {
        LeftMotor,
        RightMotor,
        LeftTriggerMotor,
        RightTriggerMotor
    }

    public class XboxOneGamepadExtension : ControllerExtensions.ControllerExtension
    {
        readonly float[] motors = new float[4];

        public void SetVibration(XboxOneGamepadMotorType motor, float motorLevel)
        {
            motors[(int)motor] = motorLevel;
        }

        public float GetVibration(XboxOneGamepadMotorType motor)
        {
            return motors[(int)motor];
        }
    }
}
