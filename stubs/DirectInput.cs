// Stand-in for Managed DirectX DirectInput (Microsoft.DirectX.DirectInput): this machine has no
// game controller. Manager.GetDevices lists the devices attached to the stand-in: none, unless a
// test attaches a virtual one (Manager.Attached) and sets its state and buttons. Started
// force-feedback effects are counted on that device, which plays the effect types in its Effects
// list; an effect disposed after its device throws.
using System;
using System.Collections.Generic;
using System.Windows.Forms;

namespace Microsoft.DirectX.DirectInput
{
    public enum Key { Tab = 15 }
    public enum DeviceClass { GameControl = 4 }
    public enum EnumDevicesFlags { AttachedOnly = 1 }
    public enum DeviceDataFormat { Joystick }
    [Flags] public enum CooperativeLevelFlags { Exclusive = 1, Background = 8 }
    public enum DeviceObjectInstanceFlags { FFActuator = 0x01000000 }
    public enum EffectType { All = 0, ConstantForce = 1 }
    [Flags] public enum EffectFlags { ObjectOffsets = 2, Cartesian = 0x10, Spherical = 0x40 }

    /// <summary>
    /// Axes run from 0 to 65535 with the centre at 32767; a button is down at 128 and up.
    /// </summary>
    public class JoystickState
    {
        public int X, Y, Z, Rx, Ry, Rz, AX, AY, AZ, ARx, ARy, ARz;
        public int FX, FY, FZ, FRx, FRy, FRz, VX, VY, VZ, VRx, VRy, VRz;
        public byte[] Buttons = new byte[128];

        public byte[] GetButtons()
        {
            return (byte[])Buttons.Clone();
        }
    }

    /// <summary>
    /// An attached controller: what the enumeration lists and what a Device reads.
    /// </summary>
    public class DeviceInstance
    {
        public Guid InstanceGuid = Guid.NewGuid();
        public string ProductName = "Virtual gamepad";
        public JoystickState State = new JoystickState();
        public List<EffectType> Effects = new List<EffectType> { EffectType.ConstantForce };
        public int EffectsStarted;
    }

    public static class Manager
    {
        public static List<DeviceInstance> Attached = new List<DeviceInstance>();

        public static List<DeviceInstance> GetDevices(DeviceClass deviceClass, EnumDevicesFlags flags)
        {
            return new List<DeviceInstance>(Attached);
        }
    }

    public class DeviceProperties
    {
        public bool AxisModeAbsolute;
    }

    public struct DeviceObjectInstance
    {
        public int Flags;
        public int Offset;
    }

    public struct EffectInformation
    {
        public int EffectType;
        public Guid EffectGuid;
    }

    public static class DInputHelper
    {
        public static int GetTypeCode(int effectType)
        {
            return effectType & 0xFF;
        }
    }

    public class Device : IDisposable
    {
        public DeviceInstance DeviceInformation;
        public DeviceProperties Properties = new DeviceProperties();
        public bool Disposed;

        public Device(Guid instance)
        {
            DeviceInformation = Manager.Attached.Find(d => d.InstanceGuid == instance);
            if (DeviceInformation == null) throw new ArgumentException("No such device attached");
        }

        public void SetDataFormat(DeviceDataFormat format) { }
        public void SetCooperativeLevel(Control parent, CooperativeLevelFlags flags) { }

        public void Acquire() { }
        public void Poll() { }

        public JoystickState CurrentJoystickState
        {
            get { return DeviceInformation.State; }
        }

        /// <summary>
        /// The X and Y axes, both force-feedback actuators.
        /// </summary>
        public DeviceObjectInstance[] Objects
        {
            get
            {
                int flags = (int)DeviceObjectInstanceFlags.FFActuator;
                return new[] { new DeviceObjectInstance { Flags = flags, Offset = 0 }, new DeviceObjectInstance { Flags = flags, Offset = 4 } };
            }
        }

        public EffectInformation[] GetEffects(EffectType type)
        {
            return DeviceInformation.Effects.ConvertAll(e => new EffectInformation { EffectType = (int)e, EffectGuid = Guid.NewGuid() }).ToArray();
        }

        public void Dispose()
        {
            Disposed = true;
        }
    }

    public class ConstantForce
    {
        public int Magnitude;
    }

    public class Condition
    {
    }

    public class Effect
    {
        public EffectType EffectType;
        public Condition[] ConditionStruct;
        public int Duration, Gain, SamplePeriod, TriggerButton, TriggerRepeatInterval;
        public ConstantForce Constant;
        public EffectFlags Flags;
        public bool UsesEnvelope;

        public void SetDirection(int[] direction) { }
        public void SetAxes(int[] axes) { }
    }

    public class EffectObject : IDisposable
    {
        private readonly Device device;

        public EffectObject(Guid effect, Effect parameters, Device device)
        {
            this.device = device;
        }

        public void Start(int iterations)
        {
            device.DeviceInformation.EffectsStarted += iterations;
        }

        public void Dispose()
        {
            if (device.Disposed) throw new ObjectDisposedException("Device", "The effect's device was disposed first");
        }
    }
}
