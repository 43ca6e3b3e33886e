using System;
using System.Collections.Generic;
using System.Windows.Forms;
using Microsoft.DirectX.DirectInput;
using BasicStructs;

namespace DirectInputWrapper
{
    /// <summary>
    /// Handles DirectInput initialization and usage for two player multiplayer.
    /// </summary>
    public sealed class DirectInput
    {
        /// <summary>
        /// Used to read the state of device1.
        /// </summary>
        public static Device device1;

        /// <summary>
        /// Used to read the state of device2.
        /// </summary>
        private static Device device2;

        /// <summary>
        /// Holds the 24 axis values of device1 from the last Update, in the order X, Y, Z, then the
        /// ARx..VZ groups as assigned there; index 0 and 1 are the main stick.
        /// </summary>
        public static int[] Stick = new int[24];

        /// <summary>
        /// Holds the ForceEffect class for P1.
        /// </summary>
        private static Dictionary<ForceType, EffectObject> P1Forces;

        /// <summary>
        /// Holds the ForceEffect class for P2.
        /// </summary>
        private static Dictionary<ForceType, EffectObject> P2Forces;

        /// <summary>
        /// Types of forces that the force-feedback effect can execute.
        /// </summary>
        public enum ForceType
        {
            /// <summary>
            /// A very brief jolt.
            /// </summary>
            VeryBriefJolt = 0,

            /// <summary>
            /// A brief jolt.
            /// </summary>
            BriefJolt = 1,

            /// <summary>
            /// A low rumble.
            /// </summary>
            LowRumble = 2,

            /// <summary>
            /// A hard rumble.
            /// </summary>
            HardRumble = 3,
        }

        /// <summary>
        /// The last polled state of the first device.
        /// </summary>
        public static JoystickState state;

        /// <summary>
        /// The stick neutral deadzone.
        /// </summary>
        public static int deadzone;

        /// <summary>
        /// Initializes the device connections.
        /// </summary>
        /// <param name="Parent">The parent window.</param>
        public static bool Initialize(Control Parent)
        {
            // Initialize may be called again, so any earlier effects and then their devices are
            // released first and the enumeration below starts from empty slots.
            DisposeForces();

            if(device1 != null)
            {
                device1.Dispose();
                device1 = null;
            }

            if(device2 != null)
            {
                device2.Dispose();
                device2 = null;
            }

            // Only the first two attached controllers are kept; any further ones are skipped. With
            // none attached both stay null and Initialize returns false.
            foreach(DeviceInstance i in Manager.GetDevices(DeviceClass.GameControl, EnumDevicesFlags.AttachedOnly))
            {
                // Set up device1, the player one player character.
                if(device1 == null)
                {
                    device1 = new Device(i.InstanceGuid);
                }
                else if(device2 == null)
                {
                    device2 = new Device(i.InstanceGuid);
                }
            }

            // Fresh dictionaries are needed because DisposeForces nulls both, and InitializeDevice
            // adds into them without a null check.
            P1Forces = new Dictionary<ForceType, EffectObject>();
            P2Forces = new Dictionary<ForceType, EffectObject>();

            // The dictionaries must exist before this call, since each device fills the one chosen
            // by comparing it to device1.
            InitializeDevice(Parent, device1);
            InitializeDevice(Parent, device2);

            return (device1 != null);
        }

        /// <summary>
        /// Updates the position of the sticks.
        /// </summary>
        public static void Update()
        {
            // Assumes Initialize returned true; with no first controller device1 is null and this
            // throws. Only device1 is ever polled, so the second player's axes never reach Stick.
            device1.Poll();
            state = device1.CurrentJoystickState;

            Stick[0] = state.X;
            Stick[1] = state.Y;
            Stick[2] = state.Z;
            Stick[3] = state.ARx;
            Stick[4] = state.ARy;
            Stick[5] = state.ARz;
            Stick[6] = state.AX;
            Stick[7] = state.AY;
            Stick[8] = state.AZ;
            Stick[9] = state.FRx;
            Stick[10] = state.FRy;
            Stick[11] = state.FRz;
            Stick[12] = state.FX;
            Stick[13] = state.FY;
            Stick[14] = state.FZ;
            Stick[15] = state.Rx;
            Stick[16] = state.Ry;
            Stick[17] = state.Rz;
            Stick[18] = state.VRx;
            Stick[19] = state.VRy;
            Stick[20] = state.VRz;
            Stick[21] = state.VX;
            Stick[22] = state.VY;
            Stick[23] = state.VZ;
        }

        /// <summary>
        /// Setup DirectInput for a device.
        /// </summary>
        private static void InitializeDevice(Control Parent, Device Dev)
        {
            // A missing second controller is normal, so a null device is quietly skipped.
            if(Dev == null)
            {
                return;
            }

            Dev.SetDataFormat(DeviceDataFormat.Joystick);
            // Exclusive access is needed for force-feedback effects; Background keeps input and
            // effects working while the parent window is not focused.
            Dev.SetCooperativeLevel(Parent, CooperativeLevelFlags.Exclusive | CooperativeLevelFlags.Background);
            Dev.Properties.AxisModeAbsolute = true;
            Dev.Acquire();

            // Find the objects that support force-feedback.
            int[] Axis = null;

            // Collects the data offsets of up to two actuator objects, growing the array by one
            // each time; with none found Axis stays null and no effects are made.
            foreach(DeviceObjectInstance d in Dev.Objects)
            {
                // If any force-feedback is supported for this object, add it to the list.
                if((d.Flags & (int)DeviceObjectInstanceFlags.FFActuator) != 0)
                {
                    // Object was capable of force-feedback, so add it to the list of axises.
                    if(Axis != null)
                    {
                        int[] newAxis = new int[Axis.Length + 1];
                        Axis.CopyTo(newAxis, 0);
                        Axis = newAxis;
                    }
                    else
                    {
                        Axis = new int[1];
                    }

                    Axis[Axis.Length - 1] = d.Offset;

                    // Stop once two offsets have been found.
                    if(Axis.Length == 2)
                    {
                        break;
                    }
                }
            }

            Dictionary<ForceType, EffectObject> ForceList;

            // Any device that is not device1 is treated as player two.
            if(Dev == device1)
            {
                ForceList = P1Forces;
            }
            else
            {
                ForceList = P2Forces;
            }

            // A failure in one effect shows a message but leaves earlier effects in the list, so a
            // device may end up with only some of the four types.
            try
            {
                if(Axis != null)
                {
                    // Durations are in microseconds: 150000 is 0.15 s, 250000 is 0.25 s, 900000 is
                    // 0.9 s and 2000000 is 2 s. Magnitudes range up to 10000.
                    ForceList.Add(ForceType.VeryBriefJolt, InitializeForce(Dev, EffectType.ConstantForce, Axis, 6000,
                                                  EffectFlags.Spherical | EffectFlags.ObjectOffsets, 150000));

                    ForceList.Add(ForceType.BriefJolt, InitializeForce(Dev, EffectType.ConstantForce, Axis, 10000,
                                                  EffectFlags.Spherical | EffectFlags.ObjectOffsets, 250000));

                    ForceList.Add(ForceType.LowRumble, InitializeForce(Dev, EffectType.ConstantForce, Axis, 2000,
                                                  EffectFlags.Cartesian | EffectFlags.ObjectOffsets, 900000));

                    ForceList.Add(ForceType.HardRumble, InitializeForce(Dev, EffectType.ConstantForce, Axis, 10000,
                                                  EffectFlags.Spherical | EffectFlags.ObjectOffsets, 2000000));

                    // A type the device cannot play came back null and is left out of the list.
                    foreach(ForceType t in new List<ForceType>(ForceList.Keys))
                    {
                        if(ForceList[t] == null)
                        {
                            ForceList.Remove(t);
                        }
                    }
                }
            }
            catch(Exception e)
            {
                MessageBox.Show("Could not initalize force feedback:\n\n" + e);
            }
        }

        /// <summary>
        /// Disposes all forces.
        /// </summary>
        public static void DisposeForces()
        {
            // Dispose P1 forces.
            if(P1Forces != null)
            {
                // Effects must be disposed before the devices they belong to, which is why
                // Initialize calls this before it disposes the devices.
                foreach(EffectObject e in P1Forces.Values)
                {
                    e.Dispose();
                }

                P1Forces = null;
            }

            // Dispose P2 forces.
            if(P2Forces != null)
            {
                foreach(EffectObject e in P2Forces.Values)
                {
                    e.Dispose();
                }

                P2Forces = null;
            }
        }

        /// <summary>
        /// Sends force-feedback to a player.
        /// </summary>
        /// <param name="Type">The type of feedback.</param>
        /// <param name="IsPlayer1">True for P1.</param>
        public static void SendForce(ForceType Type, bool IsPlayer1)
        {
            Dictionary<ForceType, EffectObject> ForceList;
            if(IsPlayer1)
            {
                ForceList = P1Forces;
            }
            else
            {
                ForceList = P2Forces;
            }

            // If the force list or type isn't valid, just bail.
            if(ForceList == null)
            {
                return;
            }

            // Types that failed to initialize, or a player without a force-feedback device, simply
            // produce no effect.
            if(!ForceList.ContainsKey(Type))
            {
                return;
            }

            // Plays the effect once; calling again while it runs restarts it rather than queuing.
            ForceList[Type].Start(1);
        }

        /// <summary>
        /// Initializes a force-feedback effect.
        /// </summary>
        /// <param name="Dev">The device.</param>
        /// <param name="Type">The type of force.</param>
        /// <param name="Axis">The axises to apply the force to (should only contain X and Y axis).</param>
        /// <param name="Magnitude">The magnitude (strength) of the force.</param>
        /// <param name="Flags">The flags.</param>
        /// <param name="Duration">The length of the force (in microseconds, 1,000,000 is one second).</param>
        public static EffectObject InitializeForce(Device Dev, EffectType Type, int[] Axis, int Magnitude,
                                                    EffectFlags Flags, int Duration)
        {
            EffectObject result = null;

            // If several supported effects share the requested type code, the last match wins; if
            // none match, null is returned and InitializeDevice leaves that type out.
            foreach(EffectInformation d in Dev.GetEffects(EffectType.All))
            {
                // If the type of Effect code we found matches the effect code we're looking for, initialize the effect.
                if(DInputHelper.GetTypeCode(d.EffectType) == (int)Type)
                {
                    Effect e = new Effect();

                    // Initialization.
                    e.SetDirection(new int[Axis.Length]);
                    // Gain 10000 below is full scale, so Magnitude alone sets the strength.
                    e.SetAxes(Axis);
                    e.EffectType = Type;
                    e.ConditionStruct = new Condition[Axis.Length];
                    e.Duration = Duration;
                    e.Gain = 10000;
                    e.Constant = new ConstantForce();
                    e.Constant.Magnitude = Magnitude;                        
                    e.SamplePeriod = 0;
                    // -1 means no trigger button and no auto-repeat, so the effect plays only when
                    // started from code.
                    e.TriggerButton = -1;
                    e.TriggerRepeatInterval = -1;
                    e.Flags = Flags;
                    e.UsesEnvelope = false;

                    result = new EffectObject(d.EffectGuid, e, Dev);
                }
            }

            return result;
        }
    }
}
