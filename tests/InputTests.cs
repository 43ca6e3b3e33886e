/*
 * Drives the input handlers directly with synthesized keyboard, mouse and gamepad events, and
 * checks the game state they change: key slots, the developer console, menus, the weapon wheel,
 * the flashlight, screenshots, fullscreen and aim. Each test begins with Game.Load, which resets
 * the screen, pause and menu state, so a test that pauses or opens a menu does not leak into the
 * next one. Tests that change other shared statics, such as the app path, the display mode or the
 * attached pads, restore them in finally blocks.
 */
using System;
using System.Drawing;
using System.IO;
using System.Windows.Forms;
using CodenameZ;
using Microsoft.DirectX.DirectInput;
using Xunit;

namespace CodenameZ.Tests
{
    /// <summary>
    /// Keyboard, mouse, menu buttons and gamepad, through the handlers Scene.Init wires to the form.
    /// </summary>
    public class InputTests
    {
        /// <summary>
        /// Sends a full press as a down followed by an up, so no key stays held in KeyState for the
        /// next step or test.
        /// </summary>
        static void Press(Keys key)
        {
            Input.Key.KeyDown(null, new KeyEventArgs(key));
            Input.Key.KeyUp(null, new KeyEventArgs(key));
        }

        [Fact]
        public void KeyDownAndUpSetAndClearTheSlot()
        {
            Game.Load();
            Input.Key.KeyDown(null, new KeyEventArgs(Keys.D));
            Input.Key.KeyDown(null, new KeyEventArgs(Keys.Tab));
            // D lands in slot 3, and Tab lands in the slot of its DirectInput key code.
            Assert.True(Input.Key.KeyState[3]);
            Assert.True(Input.Key.KeyState[(int)Microsoft.DirectX.DirectInput.Key.Tab]);
            Input.Key.KeyUp(null, new KeyEventArgs(Keys.D));
            Input.Key.KeyUp(null, new KeyEventArgs(Keys.Tab));
            Assert.False(Input.Key.KeyState[3]);
            // Slot 15 is DirectInput's Key.Tab, the same slot that was checked by the cast above.
            Assert.False(Input.Key.KeyState[15]);
        }

        [Fact]
        public void ConsoleRunsACheatAndClearsTheLine()
        {
            Game.Load();
            Weapon.item[Weapon.WEAP_ROCKETL].owned = false;
            Weapon.item[Weapon.WEAP_PISTOL].ammo = 0;
            Gfx.showDebug = 1;
            // While the console is open (showDebug 1), keys are typed instead of moving the
            // player: "givealx" is typed, Back removes the x, and L completes "giveall".
            foreach (Keys key in new[] { Keys.G, Keys.I, Keys.V, Keys.E, Keys.A, Keys.L, Keys.X, Keys.Back, Keys.L })
            {
                Input.Key.KeyDown(null, new KeyEventArgs(key));
                // Typing does not move the player.
                Assert.False(Input.Key.KeyState[2]);
            }
            Assert.Equal("giveall", Scene.devUserInput);
            // Enter runs the typed line as a cheat, empties the line and closes the console; this
            // cheat grants the rocket launcher and fills the pistol to its capacity.
            Press(Keys.Enter);

            Assert.Equal("", Scene.devUserInput);
            Assert.Equal(0, Gfx.showDebug);
            Assert.True(Weapon.item[Weapon.WEAP_ROCKETL].owned);
            Assert.Equal(Weapon.item[Weapon.WEAP_PISTOL].ammo_capacity, Weapon.item[Weapon.WEAP_PISTOL].ammo);
        }

        [Fact]
        public void ConsolePageKeysToggleItsOptions()
        {
            Game.Load();
            Gfx.showDebug = 1;
            // With the console open, number keys pick a view mode, and pressing the key of the
            // current mode turns it off: 4, then 2, then 2 again gives 0.
            Press(Keys.D4);
            Assert.Equal(4, Gfx.devViewMode);
            Press(Keys.D2);
            Assert.Equal(2, Gfx.devViewMode);
            Press(Keys.D2);
            Assert.Equal(0, Gfx.devViewMode);
            // The debug key steps through the five pages and back to none.
            for (int page = 2; page <= 5; page++)
            {
                Press(Keys.Oemtilde);
                Assert.Equal(page, Gfx.showDebug);
            }
            // After page 5, one more press wraps to 0 and closes the console.
            Press(Keys.Oemtilde);
            Assert.Equal(0, Gfx.showDebug);
        }

        [Fact]
        public void EscapeOpensTheMenuAndLeavesTheHelpPage()
        {
            Game.Load();
            // In game with no menu shown, Escape opens the main menu (1) and pauses; on the help
            // page (2) it returns to the main menu.
            Press(Keys.Escape);
            Assert.Equal(1, Gfx.showMenu);
            Assert.True(Scene.gmPaused);
            Gfx.showMenu = 2;
            Press(Keys.Escape);
            Assert.Equal(1, Gfx.showMenu);
        }

        [Fact]
        public void ClickOnAMenuButtonClicksOnlyThatButton()
        {
            Game.Load();
            for (int i = 0; i < 3; i++)
            {
                // The buttons get Ids 1 to 3 and stack 16 pixels apart: y 100 to 114, 116 to 130
                // and 132 to 146, all spanning x 100 to 219.
                Scene.btn[i] = new CtrButton(i + 1, new Rectangle(100, 100 + i * 16, 120, 15), "button");
                Scene.btn[i].Click += new EventHandler(Scene.EventMenuButton);
            }
            int clicked = 0;
            // A second handler on the middle button records the Id carried in the ControlEvent
            // arguments.
            Scene.btn[1].Click += (sender, e) => clicked = ((ControlEvent)e).Id;
            Gfx.showMenu = 1;
            Scene.gmPaused = true;

            // The form shows the render space at twice its size.
            Input.Mouse.MouseDown(null, new MouseEventArgs(MouseButtons.Left, 1, 2 * 90, 2 * 120, 0));
            Input.Mouse.MouseUp(null, new MouseEventArgs(MouseButtons.Left, 1, 2 * 90, 2 * 120, 0));
            Assert.Equal(1, Gfx.showMenu);
            // Render point (110, 120) falls on the middle button, Id 2, which opens the help page.
            Input.Mouse.MouseDown(null, new MouseEventArgs(MouseButtons.Left, 1, 2 * 110, 2 * 120, 0));
            Assert.True(Input.Mouse.BtnState[0]);
            Input.Mouse.MouseUp(null, new MouseEventArgs(MouseButtons.Left, 1, 2 * 110, 2 * 120, 0));
            Assert.False(Input.Mouse.BtnState[0]);
            Assert.Equal(2, clicked);
            Assert.Equal(2, Gfx.showMenu);

            // Start game starts play and becomes resume.
            Gfx.showMenu = 1;
            // Render point (110, 104) falls on the first button. Only a press is sent here, and
            // the menu is expected to be closed straight away.
            Input.Mouse.MouseDown(null, new MouseEventArgs(MouseButtons.Left, 1, 2 * 110, 2 * 104, 0));
            Assert.Equal(0, Gfx.showMenu);
            Assert.False(Scene.gmPaused);
            Assert.Equal("resume", Scene.btn[0].Text);
        }

        [Fact]
        public void WeaponWheelTakesTheOwnedWeaponUnderTheAim()
        {
            var player = Game.Load();
            Weapon.ChangeWeapon(Weapon.WEAP_HOLSTER, true);
            Weapon.item[Weapon.WEAP_PISTOL].owned = true;
            Weapon.item[Weapon.WEAP_SHOCK_RIFLE].owned = false;

            // The pistol sits north-east on the wheel; the HUD picks the slot the player faces.
            Input.Key.KeyDown(null, new KeyEventArgs(Keys.Q));
            Assert.True(Gfx.showInventory);
            // -π/4 points up and to the right on screen, where the pistol's slot lies.
            player.Dir = -Math.PI / 4;
            Gfx.RenderGameHud();
            Input.Key.KeyUp(null, new KeyEventArgs(Keys.Q));
            Assert.False(Gfx.showInventory);
            Assert.Equal(Weapon.WEAP_PISTOL, Weapon.Selected);

            // A weapon the player does not own is not taken.
            Input.Key.KeyDown(null, new KeyEventArgs(Keys.Q));
            // Setting the slot directly to an unowned weapon shows that release checks ownership
            // and keeps the current weapon.
            Gfx.gmInventoryIndex = Weapon.WEAP_SHOCK_RIFLE;
            Input.Key.KeyUp(null, new KeyEventArgs(Keys.Q));
            Assert.Equal(Weapon.WEAP_PISTOL, Weapon.Selected);
        }

        [Fact]
        public void FSwitchesTheFlashlightAndHShroudsIt()
        {
            var player = Game.Load();
            player.flashlight.SwitchTo(false);
            player.flashlight.ShroudWithHand(false);
            // F switches the light and H shrouds it, each as a toggle: one press of each turns
            // both on, and a second press of each turns both off.
            Press(Keys.F);
            Press(Keys.H);
            Assert.True(player.flashlight.enabled);
            Assert.True(player.flashlight.shrouded);
            Press(Keys.F);
            Press(Keys.H);
            Assert.False(player.flashlight.enabled);
            Assert.False(player.flashlight.shrouded);

            // Not while paused.
            Scene.gmPaused = true;
            // While the game is paused F is ignored, so the light stays off.
            Press(Keys.F);
            Assert.False(player.flashlight.enabled);
        }

        [Fact]
        public void F12SavesTheNextFrameIntoTheScreenshotFolder()
        {
            Game.Load();
            Game.InTempAppPath(() =>
            {
                // F12 asks for a capture. Two frames are rendered yet exactly one file is
                // expected, so the request covers a single frame. The image has the render
                // buffer's size, not the form's.
                Press(Keys.F12);
                Gfx.RenderBufferToForm();
                Gfx.RenderBufferToForm();
                string shot = Assert.Single(Directory.GetFiles(Scene.AppPath + "screenshot", "*.png"));
                using (var image = new Bitmap(shot)) Assert.Equal(Gfx.Scr.Render.Size, image.Size);
            });
        }

        [Fact]
        public void F11TogglesFullscreenAndSavesItInEngineIni()
        {
            Game.Load();
            Game.InTempAppPath(() =>
            {
                // The config is pointed at an Engine.ini in the temporary folder, so the toggle
                // writes there instead of to the shipped file.
                Scene.cfgEngine = new Ini.IniFile(Scene.AppPath + "Engine.ini");
                try
                {
                    Press(Keys.F11);
                    // Fullscreen takes the primary screen's height and records FullScreen true;
                    // the second press restores the 640 by 480 window from Game.Load and records
                    // false.
                    Assert.Equal(Screen.PrimaryScreen.Bounds.Height, Gfx.Scr.Display.Height);
                    Assert.True(new Ini.IniFile(Scene.AppPath + "Engine.ini").ReadBool("Screen", "FullScreen"));

                    Press(Keys.F11);
                    Assert.Equal(new Rectangle(0, 0, 640, 480), Gfx.Scr.Display);
                    Assert.False(new Ini.IniFile(Scene.AppPath + "Engine.ini").ReadBool("Screen", "FullScreen"));
                }
                finally
                {
                    // Leaves windowed mode even when an assertion fails, so later tests see the
                    // 640 by 480 form that their doubled mouse coordinates assume.
                    Gfx.Scr.Fullscreen(false);
                }
            });
        }

        [Fact]
        public void MouseUpdateMapsTheCursorToRenderSpaceAndAim()
        {
            var player = Game.Load();
            Input.TargetForm.Show();
            player.Dir = 0;
            // The gun sits 5 ahead and 3 to the side; the cursor 45 ahead and 3 to the side.
            Cursor.Position = Input.TargetForm.PointToScreen(new Point(2 * (160 + 45), 2 * (120 + 3)));
            Input.Mouse.Update(player.GunOffset);
            Assert.Equal(new Point(205, 123), Input.Mouse.Pos);
            Assert.Equal(new Point(45, 3), Input.Mouse.PosMid);
            Assert.Equal(0, Input.Mouse.PlayerDir, 6);

            // Render point (165, 163) is (5, 43) from the centre and (0, 40) from the gun,
            // straight down on screen, so the aim is π/2.
            Cursor.Position = Input.TargetForm.PointToScreen(new Point(2 * (160 + 5), 2 * (120 + 43)));
            Input.Mouse.Update(player.GunOffset);
            Assert.Equal(Math.PI / 2, Input.Mouse.PlayerDir, 6);
            Input.TargetForm.Hide();
        }

        [Fact]
        public void VirtualPadGivesDirectionsSpeedsAndButtons()
        {
            Game.Load();
            // A DeviceInstance added to Manager.Attached is the pad that GrabDevice finds; its
            // State and Buttons are set by hand before each Update.
            var pad = new DeviceInstance();
            Manager.Attached.Add(pad);
            try
            {
                Assert.True(Input.Joystick.GrabDevice());
                Assert.Equal(pad.ProductName, Input.Joystick.device_name);

                // Left stick fully down, right stick inside the deadzone, A held.
                pad.State.X = 32767; pad.State.Y = 65535;
                // Axes run from 0 to 65535 with 32767 at rest, so Y 65535 is full down: direction
                // π/2, speed 1. Rx is 3000 off centre, which is still inside the deadzone, so the
                // right speed is 0. Z at rest presses neither trigger. A button byte of 128 has
                // its high bit set, which DirectInput reads as pressed.
                pad.State.Rx = 32767 + 3000; pad.State.Ry = 32767; pad.State.Z = 32767;
                pad.State.Buttons[0] = 128;
                Input.Joystick.Update();
                Assert.Equal(Math.PI / 2, Input.Joystick.LeftDir, 6);
                Assert.Equal(1.0, Input.Joystick.LeftSpeed, 6);
                Assert.Equal(0, Input.Joystick.RightSpeed);
                Assert.True(Input.Joystick.ButtonState[0]);
                Assert.False(Input.Joystick.ButtonState[1]);
                Assert.False(Input.Joystick.trigLeft || Input.Joystick.trigRight);

                // Halfway past the deadzone to the left, and the right trigger.
                pad.State.X = 32767 - (8000 + (32767 - 8000) / 2); pad.State.Y = 32767;
                // X is 32767 - (8000 + 12383) = 12384, which is halfway through the 24767 between
                // the 8000 deadzone and full travel. That gives speed 0.5 to two places and
                // direction π, and Z at 0 presses the right trigger.
                pad.State.Z = 0;
                Input.Joystick.Update();
                Assert.Equal(Math.PI, Input.Joystick.LeftDir, 6);
                Assert.Equal(0.5, Input.Joystick.LeftSpeed, 2);
                Assert.True(Input.Joystick.trigRight);

                // B leaves the help page; Start opens the menu in game.
                Gfx.showMenu = 2;
                // Button 1 (B) leaves the help page for the main menu; button 7 (Start) opens the
                // menu and pauses when no menu is shown.
                pad.State.Buttons[1] = 128;
                Input.Joystick.Update();
                Assert.Equal(1, Gfx.showMenu);
                Gfx.showMenu = 0;
                pad.State.Buttons[7] = 128;
                Input.Joystick.Update();
                Assert.Equal(1, Gfx.showMenu);
                Assert.True(Scene.gmPaused);

                // With the pad's default effects, a jolt starts one effect.
                Input.Joystick.ForceFeedback();
                Assert.Equal(1, pad.EffectsStarted);

                // Grabbed again, a pad that plays no constant force gives no jolt.
                pad.Effects.Clear();
                // After the effects are cleared and the pad is grabbed again, ForceFeedback has
                // nothing to start, so the count stays at 1.
                Assert.True(Input.Joystick.GrabDevice());
                Input.Joystick.ForceFeedback();
                Assert.Equal(1, pad.EffectsStarted);
            }
            finally
            {
                // Removes the pad and initializes DirectInput on the form again, so later tests
                // find no pad attached.
                Manager.Attached.Remove(pad);
                DirectInputWrapper.DirectInput.Initialize(Input.TargetForm);
            }
        }
    }
}
