using System;
using System.Drawing;
using System.Windows.Forms;

using DirectInputWrapper;

namespace CodenameZ
{
    /// <summary>
    /// Keyboard, mouse and gamepad state, read by Scene and Gfx each frame. Key and Mouse are fed
    /// by the form's events, wired in Scene.Init.
    /// </summary>
    public static class Input
    {
        public static Form TargetForm;

        /// <summary>
        /// Keyboard: held keys in KeyState slots, one-shot actions on KeyDown.
        /// </summary>
        public static class Key
        {
            public static bool[] KeyState = new bool[16];

            /// <summary>
            /// The key of each slot: 0-3 move, 4-7 aim, 8 walk forward, 12 fire, 13 Escape, 15
            /// Tab. Slot 10 is written by Scene only.
            /// </summary>
            private static Keys[] slotKeys = new Keys[] {
                Keys.W, Keys.S, Keys.A, Keys.D, Keys.Up, Keys.Down, Keys.Left, Keys.Right,
                Keys.ShiftKey, Keys.None, Keys.None, Keys.None, Keys.Space, Keys.Escape, Keys.None, Keys.Tab };

            public static void KeyDown(object sender, KeyEventArgs e)
            {
                // While the console page is open, typing goes to the console line only.
                if (Gfx.showDebug == 1 && ConsoleKey(e.KeyCode)) return;

                int slot = Array.IndexOf(slotKeys, e.KeyCode);
                if (slot != -1) KeyState[slot] = true;

                bool inGame = Scene.gmCurrentScreen == Scene.SCREEN_GAME && !Scene.gmPaused;
                switch (e.KeyCode)
                {
                    case Keys.Escape:
                        if (Gfx.showMenu == 2) Gfx.showMenu = 1;
                        else if (inGame && Gfx.showMenu == 0)
                        {
                            Gfx.showMenu = 1;
                            Scene.gmPaused = true;
                        }
                        break;
                    case Keys.Oemtilde:
                        Gfx.showDebug = (Gfx.showDebug + 1) % 6;
                        break;
                    case Keys.Q:
                        if (inGame) Gfx.showInventory = true;
                        break;
                    case Keys.F:
                        if (inGame) Scene.player.flashlight.Switch(true);
                        break;
                    case Keys.H:
                        if (inGame) Scene.player.flashlight.ShroudWithHandSwitch();
                        break;
                    case Keys.F11:
                        Gfx.Scr.ToggleFullscreen();
                        break;
                    case Keys.F12:
                        Gfx.captureScreen = true;
                        break;
                }
            }

            public static void KeyUp(object sender, KeyEventArgs e)
            {
                int slot = Array.IndexOf(slotKeys, e.KeyCode);
                if (slot != -1) KeyState[slot] = false;

                // Releasing the wheel key takes the weapon under the aim.
                if (e.KeyCode == Keys.Q && Gfx.showInventory)
                {
                    Gfx.showInventory = false;
                    Weapon.ChangeWeapon(Gfx.gmInventoryIndex);
                }
            }

            /// <summary>
            /// Letters, space, Backspace and Enter edit and run the console line; 1 to 4 toggle
            /// what the console page draws. False for any other key.
            /// </summary>
            private static bool ConsoleKey(Keys key)
            {
                if (Keys.A <= key && key <= Keys.Z) Scene.devUserInput += (char)('a' + (key - Keys.A));
                else if (key == Keys.Space) Scene.devUserInput += " ";
                else if (key == Keys.Back)
                {
                    if (Scene.devUserInput.Length > 0) Scene.devUserInput = Scene.devUserInput.Substring(0, Scene.devUserInput.Length - 1);
                }
                else if (key == Keys.Enter) Scene.ConsoleEnter();
                else if (key == Keys.D1) Scene.devDebugMode = !Scene.devDebugMode;
                else if (Keys.D2 <= key && key <= Keys.D4)
                {
                    int mode = key - Keys.D0;
                    Gfx.devViewMode = Gfx.devViewMode == mode ? 0 : mode;
                }
                else return false;
                return true;
            }
        }

        /// <summary>
        /// Mouse: buttons from the form's events, the cursor read in Update.
        /// </summary>
        public static class Mouse
        {
            public static bool[] BtnState = new bool[3];
            /// <summary>
            /// The cursor in render space, and relative to the render centre, where the player is.
            /// </summary>
            public static Point Pos, PosMid, PosMidLast;
            public static double PlayerDir;

            private static int Button(MouseButtons button)
            {
                return button == MouseButtons.Left ? 0 : (button == MouseButtons.Right ? 1 : 2);
            }

            public static void MouseDown(object sender, MouseEventArgs e)
            {
                BtnState[Button(e.Button)] = true;
                if (e.Button == MouseButtons.Left && Gfx.showMenu == 1)
                {
                    Point pos = ToRender(e.Location);
                    foreach (CtrButton btn in Scene.btn)
                    {
                        if (btn.Rect.Contains(pos)) btn.PerformClick();
                    }
                }
            }

            public static void MouseUp(object sender, MouseEventArgs e)
            {
                BtnState[Button(e.Button)] = false;
            }

            /// <summary>
            /// Maps a form client position through the display rectangle into render space.
            /// </summary>
            private static Point ToRender(Point client)
            {
                return new Point(
                    (client.X - Gfx.Scr.Display.X) * Gfx.Scr.RenderW / Gfx.Scr.Display.Width,
                    (client.Y - Gfx.Scr.Display.Y) * Gfx.Scr.RenderH / Gfx.Scr.Display.Height);
            }

            /// <summary>
            /// Reads the cursor; PlayerDir is the angle from the player's gun to it.
            /// </summary>
            public static void Update(BasicStructs.Vect2 gunOffset)
            {
                Pos = ToRender(TargetForm.PointToClient(Cursor.Position));
                PosMid = new Point(Pos.X - Gfx.Scr.RenderWp2, Pos.Y - Gfx.Scr.RenderHp2);

                double dir = Scene.player.Dir;
                double gunX = Math.Cos(dir) * gunOffset.x + Math.Cos(dir + Fn.PIx50) * gunOffset.y;
                double gunY = Math.Sin(dir) * gunOffset.x + Math.Sin(dir + Fn.PIx50) * gunOffset.y;
                PlayerDir = Fn.VectorAngle(PosMid.X - gunX, PosMid.Y - gunY);
            }
        }

        /// <summary>
        /// Gamepad, read through DirectInputWrapper: sticks as direction and speed (0 to 1 past
        /// the deadzone), triggers and buttons (A = 0, B = 1, X = 2, start = 7).
        /// </summary>
        public static class Joystick
        {
            public static string device_name = "No gamepad";
            public static double LeftDir, LeftSpeed, RightDir, RightSpeed, TurnAxis;
            public static bool trigLeft, trigRight;
            public static bool[] ButtonState = new bool[10];
            private static bool[] buttonLast = new bool[10];

            public static bool GrabDevice()
            {
                if (!DirectInput.Initialize(TargetForm)) return false;
                device_name = DirectInput.device1.DeviceInformation.ProductName;
                DirectInput.deadzone = 8000;
                return true;
            }

            /// <summary>
            /// Axes run from 0 to 65535 around 32767. A stick inside the deadzone has speed 0 and
            /// keeps its last direction, so the aim stays where it was.
            /// </summary>
            private static void ReadStick(int x, int y, ref double dir, ref double speed)
            {
                double dx = x - 32767, dy = y - 32767;
                double dist = Math.Sqrt(dx * dx + dy * dy);
                speed = dist <= DirectInput.deadzone ? 0 : Math.Min(1.0, (dist - DirectInput.deadzone) / (32767.0 - DirectInput.deadzone));
                if (speed > 0) dir = Fn.VectorAngle(dx, dy);
            }

            private static bool Pressed(int button)
            {
                return ButtonState[button] && !buttonLast[button];
            }

            public static void Update()
            {
                DirectInput.Update();
                ReadStick(DirectInput.Stick[0], DirectInput.Stick[1], ref LeftDir, ref LeftSpeed);
                ReadStick(DirectInput.Stick[15], DirectInput.Stick[16], ref RightDir, ref RightSpeed);
                TurnAxis = Math.Cos(RightDir) * RightSpeed;
                // Both triggers share the Z axis: left pulls it up, right pulls it down.
                trigLeft = DirectInput.Stick[2] > 32767 + DirectInput.deadzone;
                trigRight = DirectInput.Stick[2] < 32767 - DirectInput.deadzone;

                byte[] buttons = DirectInput.state.GetButtons();
                for (int i = 0; i < ButtonState.Length; i++)
                {
                    buttonLast[i] = ButtonState[i];
                    ButtonState[i] = buttons[i] >= 128;
                }

                if (Scene.gmCurrentScreen != Scene.SCREEN_GAME) return;
                switch (Gfx.showMenu)
                {
                    case 0:
                        if (Pressed(7))
                        {
                            Gfx.showMenu = 1;
                            Scene.gmPaused = true;
                        }
                        break;
                    case 1:
                        for (int i = 0; i < Scene.btn.Length; i++)
                        {
                            if (Pressed(i)) Scene.btn[i].PerformClick();
                        }
                        break;
                    case 2:
                        if (Pressed(1)) Gfx.showMenu = 1;
                        break;
                }
            }

            public static void ForceFeedback()
            {
                DirectInput.SendForce(DirectInput.ForceType.BriefJolt, true);
            }

            public static string[] DebugStatusReport()
            {
                string buttons = "";
                for (int i = 0; i < ButtonState.Length; i++)
                {
                    if (ButtonState[i]) buttons += i + " ";
                }
                return new string[] {
                    "Left stick:  " + DirectInput.Stick[0] + "; " + DirectInput.Stick[1],
                    "Right stick: " + DirectInput.Stick[15] + "; " + DirectInput.Stick[16],
                    "Triggers:    " + DirectInput.Stick[2],
                    "Buttons:     " + buttons };
            }
        }
    }
}
