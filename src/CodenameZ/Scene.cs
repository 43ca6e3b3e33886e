/*
 * Holds the game's global state and drives it frame by frame. Init builds the window, sound
 * engine, settings, controller, starting weapons, display and menu buttons, then enters MainLoop,
 * which does not return until KillApp is set. Each pass of the loop takes the previous frame's
 * stopwatch ticks, caps them, turns them into delta seconds, pumps window messages and calls
 * RenderScreen, then spins until the frame limit tmrMaxTime is reached. RenderScreen is a state
 * machine on gmCurrentScreen: PRELOAD starts BackWork, and MAPLOAD shows a spinner until BackWork
 * switches to INTRO_LOGO, which fades into GAME. GAME can lead to ENDGAME, and GAMEOVER returns to
 * GAME or quits.
 */
using System;
using System.Linq;
using System.Windows.Forms;
using System.ComponentModel;
using System.Drawing;
using System.Diagnostics;

using Ini;
using IrrKlang;

using CodenameZ.Properties;

namespace CodenameZ
{
    public static class Scene
    {
        // Program startup
        #region Startup

        /// <summary>
        /// Sets up the window, sound, input and menu, then starts the main loop
        /// </summary>
        public static void Init()
        {
            // Gfx and Input share this one form. Its key and mouse events feed Input, and closing
            // it only sets KillApp.
            TargetForm = new Form();

            Gfx.TargetForm = TargetForm;
            Input.TargetForm = TargetForm;

            // The client area matches the display size. The form is centred on the primary screen
            // using its outer size, and is centred again after Show.
            TargetForm.ClientSize = new Size(Gfx.Scr.DisplayW, Gfx.Scr.DisplayH);
            TargetForm.Left = Screen.PrimaryScreen.Bounds.Width / 2 - TargetForm.Width / 2;
            TargetForm.Top = Screen.PrimaryScreen.Bounds.Height / 2 - TargetForm.Height / 2;
            TargetForm.FormBorderStyle = FormBorderStyle.FixedSingle;
            TargetForm.BackColor = Color.Black;
            TargetForm.MaximizeBox = false;
            TargetForm.Name = "frmMain";
            TargetForm.Text = "TopDown Game Engine DEMO - Jane Doe, Example Works (c) 2012";
            TargetForm.Icon = Resources.codenamez_icon;
            TargetForm.KeyDown += new KeyEventHandler(Input.Key.KeyDown);
            TargetForm.KeyUp += new KeyEventHandler(Input.Key.KeyUp);
            TargetForm.MouseDown += new MouseEventHandler(Input.Mouse.MouseDown);
            TargetForm.MouseUp += new MouseEventHandler(Input.Mouse.MouseUp);
            TargetForm.FormClosing += new FormClosingEventHandler(TargetForm_FormClosing);
            TargetForm.Cursor.Dispose();

            TargetForm.AllowDrop = false;
            TargetForm.AllowTransparency = false;

            // AppPath is the executable's folder; Engine.ini and sounds.vpk are read from there.
            AppPath = System.Windows.Forms.Application.ExecutablePath;
            AppPath = System.IO.Path.GetDirectoryName(AppPath);
            // AppPath always ends in a directory separator, so file names such as "Engine.ini" and
            // "sounds.vpk" can be appended to it directly.
            if (AppPath.Substring(AppPath.Length - 1) != System.IO.Path.DirectorySeparatorChar.ToString()) AppPath += System.IO.Path.DirectorySeparatorChar;

            // If the sound engine cannot start, snd stays null and the game runs silent; every
            // sound call in this class checks snd first.
            try
            {
                snd = new ISoundEngine();
                // The file factory makes IrrKlang open each sound name as a VpkFileStream over
                // SoundEngine.vpk_sound, so sound names are looked up in that archive.
                MyIrrKlangFileFactory fact = new MyIrrKlangFileFactory();
                snd.AddFileFactory(fact);
                // Play3D positions in this game are map pixel coordinates, so the minimum distance
                // of 32 is in pixels.
                snd.SetRolloffFactor(1);
                snd.Default3DSoundMinDistance = 32; 
            }
            catch
            {
                snd = null;
                MessageBox.Show("Can't initialize sound engine. This can be due to the lack of a sound card or proper audio drivers.",
                                "Error", MessageBoxButtons.OK, MessageBoxIcon.Warning);
            }

            // Needs AppPath, and must run before any sound plays, because the file factory reads
            // from the archive this call opens.
            SoundEngine.Init();

            // A missing Engine.ini is created with FullScreen set to true, which is the value read
            // back when the display is set up below.
            cfgEngine = new IniFile(AppPath + "Engine.ini");
            if (!cfgEngine.Exists)
            {
                cfgEngine.CurrentSection = "Screen";
                cfgEngine.WriteBool("FullScreen", true);
            }

            // The console's show and hide commands can change FramePerSec and CollisionBoxes at
            // run time and write them back to this file.
            Scene.devDebugMode = cfgEngine.ReadBool("Dev", "DebugMode");
            Scene.devCollisionBox = cfgEngine.ReadBool("Dev", "CollisionBoxes");
            Scene.devFramePerSec = cfgEngine.ReadBool("Dev", "FramePerSec");

            try 
            {
                // GrabDevice's result chooses between controller and keyboard/mouse for menus,
                // prompts and play. Any exception falls back to keyboard and mouse.
                Scene.useJoystick =  CodenameZ.Input.Joystick.GrabDevice();
            }
            catch
            {
                Scene.useJoystick = false;
                MessageBox.Show("DirectX not found, if you wish to play with a game controller, please install DirectX 9 or later.\nPress OK to continue playing with keyboard and mouse.",
                    "No DirectX found", MessageBoxButtons.OK, MessageBoxIcon.Information);
            }

            // Weapon classes must exist before any pickups. The player starts with the pistol, the
            // assault rifle and time bombs and their ammo amounts, and the pistol is selected.
            Weapon.InitClasses();
            Weapon.PickUpWeapon(Weapon.WEAP_PISTOL, 45);
            Weapon.PickUpWeapon(Weapon.WEAP_MACHINEGUN, 90);
            Weapon.PickUpWeapon(Weapon.WEAP_DETPACK, 4);
            Weapon.ChangeWeapon(Weapon.WEAP_PISTOL, true);

            // InitDisplay must come before the buttons, whose rectangles use Gfx.Scr.RenderW.
            Gfx.InitDisplay();
            Gfx.Scr.Fullscreen(cfgEngine.ReadBool("Screen", "FullScreen"));

            // Buttons are 120 wide and centred at RenderW / 2 - 60, and 15 tall at y 100, 116 and
            // 132, leaving a 1-pixel gap. Their ids 1, 2 and 3 are the cases in EventMenuButton.
            btn[0] = new CtrButton(1, new Rectangle(Gfx.Scr.RenderW /2 - 60, 100, 120, 15), Scene.useJoystick ? "A: start game" : "start game");
            btn[1] = new CtrButton(2, new Rectangle(Gfx.Scr.RenderW /2 - 60, 116, 120, 15), Scene.useJoystick ? "B: how to play" : "how to play");
            btn[2] = new CtrButton(3, new Rectangle(Gfx.Scr.RenderW /2 - 60, 132, 120, 15), Scene.useJoystick ? "X: quit" : "quit");
            for (int i = 0; i < btn.Length; i++) btn[i].Click += new EventHandler(EventMenuButton);

            // The handler is only attached here; RenderScreen starts the worker once, from the
            // PRELOAD screen.
            Scene.BackWork.DoWork        += new DoWorkEventHandler(BackWork_DoWork);

            TargetForm.Show();
            TargetForm.Left = Screen.PrimaryScreen.Bounds.Width / 2 - TargetForm.Width / 2;
            TargetForm.Top = Screen.PrimaryScreen.Bounds.Height / 2 - TargetForm.Height / 2;
            // The form's graphics are taken again now that the window is shown at its final size.
            Gfx.Scr.InitScreenBuffer(true);

            // MainLoop blocks until KillApp is set, so Init returns only at shutdown.
            MainLoop();
        }

        /// <summary>
        /// Handle developer input from the console
        /// </summary>
        public static void ConsoleEnter()
        {
            bool acceptConsole = false;
            string[] input;
            // Split always yields at least one element, so an empty line reaches the switch as an
            // empty word and falls to default.
            input = devUserInput.Trim().ToLower().Split(' ');

            if (input.Length > 0)
            {
                // A command counts as accepted unless the first word is unknown. show and hide are
                // accepted even with a missing or unknown second word.
                acceptConsole = true;
                switch (input[0])
                {
                    case "suicide":
                        player.Die();
                        break;

                    case "giveall":
                        Weapon.GiveAllWeapons();
                        Weapon.GiveAllAmmo();
                        break;

                    case "giveammo":
                        Weapon.GiveAllAmmo();
                        break;

                    case "givepower":
                        Weapon.GiveAllWeapons();
                        break;

                    case "iwannaplaygod":
                        player.GodMode = !player.GodMode;
                        break;

                    case "ghost":
                        player.Noclip = !player.Noclip;
                        break;

                    case "icantsee":
                        Gfx.fxNightvision = !Gfx.fxNightvision;
                        break;

                    case "ping":
                        Gfx.fxSonar = !Gfx.fxSonar;
                        break;

                    case "gesundheit":
                        player.Heal(player.HealthLimit);
                        break;

                    case "show":
                    case "hide":
                        // show and hide differ only in the value written. The second word picks
                        // the flag, which is also saved to Engine.ini so it holds on the next
                        // start.
                        bool show = input[0] == "show";
                        if (input.Length <= 1) break;

                        switch (input[1])
                        {
                            case "fps":
                                devFramePerSec = show;
                                cfgEngine.WriteBool("Dev", "FramePerSec", devFramePerSec);
                                break;

                            case "collision":
                                devCollisionBox = show;
                                cfgEngine.WriteBool("Dev", "CollisionBoxes", devCollisionBox);
                                break;
                        }
                        break;

                    default:
                        acceptConsole = false;
                        break;
                }
            }

            // The typed line is cleared whether or not it was recognised.
            devUserInput = "";

            if (acceptConsole)
            {
                // An accepted command plays the cheat sound, started paused so its volume is set
                // before it is heard.
                if(snd != null)
                {
                    ISound s = snd.Play2D("sfx/cheat.wav", false, true);
                    s.Volume = 1f;
                    s.Paused = false;
                }
        
                // Resets showDebug after each accepted command; a showDebug of 3 is what turns
                // benchmarking on in RenderScreen.
                Gfx.showDebug = 0;
            }
        }
        #endregion

        // Various events
        #region Events

        /// <summary>
        /// Handles the form's Closing event
        /// </summary>
        private static void TargetForm_FormClosing(object sender, CancelEventArgs e)
        {
            // The close is cancelled so that the main loop can finish its frame. Setting KillApp
            // makes the end of RenderScreen run its shutdown steps.
            e.Cancel = true;
            KillApp = true;
        }

        /// <summary>
        /// Runs on the BackgroundWorker thread while RenderScreen shows the MAPLOAD spinner. Its
        /// last steps switch the screen to the intro, pause play behind the menu and restore the 60
        /// fps frame limit that PRELOAD lowered.
        /// </summary>
        private static void BackWork_DoWork(object sender, DoWorkEventArgs e)
        {
            // load map
            Map.Load("map_001");

            // play some ambient sound effects
            if (snd != null)
            {
                // Music loops in 2D. The two 3D loops are fixed at map positions, each started
                // paused, given its volume, then unpaused. The fan sits at (952, 424), the point
                // passed to fl.Update, and the hum at (952, 88), since 3 * 24 + 16 is 88.
                snd.Play2D("music/Penumbra_BP_A1.mp3", true);
                
                ISound s;
                s = snd.Play3D("sfx/fan1.ogg", 952, 424, 0, true, true);
                s.Volume = 1.2f;
                s.Paused = false;

                s = snd.Play3D("sfx/transformer_hum1.ogg", 952, 3 * 24 + 16, 0, true, true);
                s.Volume = 2f;
                s.Paused = false;
            }

            // move on to the intro screen
            gmCurrentScreen = SCREEN_INTRO_LOGO;
            // gmPaused stops the GAME screen's logic loop until the start button clears it, and
            // showMenu 1 is the state in which the buttons are moved each game frame.
            Gfx.showMenu = 1;
            gmPaused = true;
            
            // set timing to normal
            tmrMaxTime = tick_lbound;
        }

        /// <summary>
        /// Id 1 starts or resumes: the button is relabelled to resume, the menu is hidden and play
        /// is unpaused. Id 2 sets showMenu to 2, and id 3 requests shutdown.
        /// </summary>
        public static void EventMenuButton(object sender, EventArgs e) 
        {
            switch ((e as ControlEvent).Id)
            {
                case 1:
                    btn[0].Text = Scene.useJoystick ? "A: resume" : "resume";

                    Gfx.showMenu = 0;
                    gmPaused = false;
                    break;

                case 2:
                    Gfx.showMenu = 2;
                    break;

                case 3:
                    KillApp = true;
                    break;
            }
        }
        #endregion

        // Main game loop and renderer
        #region Main game loop
        /// <summary>
        /// The main game loop
        /// </summary>
        public static void MainLoop()
        {
            // Carries the previous frame's elapsed stopwatch ticks, including the wait at its end,
            // into the next pass. The first pass uses 0, so its delta is 0.
            long thisTick = 0;

            while (!KillApp)
            {
                gmStopwatch.Reset();
                gmStopwatch.Start();

                // A frame longer than tick_ubound (0.05 s) is counted as 0.05 s and flagged as
                // lag, so a stall slows the game down instead of moving everything one large step.
                if (thisTick > tick_ubound) // lag compensation
                {
                    gmRenderLagg = true;
                    thisTick = tick_ubound;
                }
                else gmRenderLagg = false;

                // gmStopwatchFreq is a double, so this is real division giving seconds, scaled by
                // gmSpeed. Example: at 60 fps a frame takes about Frequency / 60 ticks, giving a
                // delta of about 0.0167 at speed 1; a 0.2 s stall gives 0.05.
                double delta = thisTick / gmStopwatchFreq * gmSpeed;

                // do events
                Application.DoEvents();

                // render game
                RenderScreen(delta);

                // limit frame rate
                do
                {
                    // Busy-waits until at least tmrMaxTime ticks have passed since the frame
                    // began. This caps the frame rate, and the final reading becomes the next
                    // frame's thisTick.
                    thisTick = gmStopwatch.ElapsedTicks;
                } while (thisTick < tmrMaxTime);
            }
        }

        /// <summary>
        /// Collect data for the current screen
        /// </summary>
        /// <param name="delta">Number of seconds passed since last frame</param>
        /// <remarks>
        /// Should run and deliver a single frame 60 times each second; with a sub-millisecond precision stopwatch.
        /// Much smoother than the standard 'tick' timer. Speed is preserved at different frame rates.
        /// </remarks>
        public static void RenderScreen(double delta)
        {
            // determine if we should do some benchmarking
            devBenchmark = Gfx.showDebug == 3;

            // currently selected screen
            switch (gmCurrentScreen)
            {
                // load map and changle screen
                case SCREEN_PRELOAD:
                    // should be immediate, but it can take a few ms
                    BackWork.RunWorkerAsync();
                    // lower the framerate so that the main thread wouldn't have to run at full speed
                    // which would mean little to nothing computing power left for the BackWork
                    tmrMaxTime = (int)(gmStopwatchFreq / 4.0);
                    // Switching screens on the same frame keeps RunWorkerAsync from being called
                    // again while the worker is busy, which BackgroundWorker rejects with an
                    // exception. tmrMaxTime is now Frequency / 4 ticks, so the spinner screen runs
                    // at about 4 frames a second.
                    gmCurrentScreen = SCREEN_MAPLOAD;
                    break;

                // show loading status while the map loads
                case SCREEN_MAPLOAD:
                    Gfx.workfield.Clear(Color.Black);
                    // The spinner glyph from load_char is shown next to Map.LoadingStatus, then a
                    // black overlay with alpha 196 dims the whole frame.
                    Gfx.DrawString(14, Gfx.Scr.RenderH - 18, load_char[loading] + " " + Map.LoadingStatus, Gfx.TextAlign.Left);

                    #region Fade
                    using (SolidBrush fade = new SolidBrush(Color.FromArgb(196, 0, 0, 0))) Gfx.workfield.FillRectangle(fade, Gfx.Scr.Render);
          
                    #endregion

                    Gfx.RenderBufferToForm();
                    #region Loading animation
                    // The glyph advances every second frame. With delay 0 it advances and the
                    // delay is set to 2; the same frame lowers it to 1 and the next frame to 0. At
                    // about 4 fps that is a change every half second.
                    if (loading_delay == 0)
                    {
                        loading = (loading + 1) % load_char.Length;
                        loading_delay = 2;
                    }
                    loading_delay--;
                    #endregion
                    break;

                // start-up animation after a map is loaded
                case SCREEN_INTRO_LOGO:
                    // fade counter
                    switch(intro_anim_state) 
                    {
                        // intro_anim_fade is the black overlay's opacity, with 1 fully black.
                        // State 0 lowers it by delta so the logo fades in over 1 s, and state 1
                        // waits 3 s. State 2 raises it back to 1 over 1 s and enters GAME with the
                        // screen still black.
                        case 0: // fade in
                            intro_anim_fade -= delta;
                            if (intro_anim_fade <= 0)
                            {
                                intro_anim_fade = 0;
                                intro_wait = 0;
                                intro_anim_state++;
                            }
                            break;
                        case 1: // wait
                            intro_wait += delta;
                            if (intro_wait >= 3)
                                intro_anim_state++;
                            break;
                        case 2: // fade out
                            intro_anim_fade += delta;
                            if (intro_anim_fade >= 1)
                            {
                                intro_anim_fade = 1;
                                gmCurrentScreen = SCREEN_GAME;
                            }
                            break;
                    }

                    // draw
                    Gfx.workfield.DrawImage(Gfx.bg_intro_vblogo, Gfx.Scr.Render, Gfx.Scr.Render, GraphicsUnit.Pixel);
                    // Overlay alpha is fade * 255, truncated, so a fade of 0.5 gives alpha 127.
                    using (SolidBrush fade = new SolidBrush(Color.FromArgb((int)(intro_anim_fade * 255), 0, 0, 0))) Gfx.workfield.FillRectangle(fade, Gfx.Scr.Render);

                    // if the user wants to skip, move on already
                    if (Scene.useJoystick)
                    {
                        // Skipping jumps to GAME with the fade at 1, so the game fades in from
                        // black exactly as it does after the full intro.
                        Input.Joystick.Update();
                        if (Input.Joystick.ButtonState[0])
                        {
                            intro_anim_fade = 1;
                            gmCurrentScreen = SCREEN_GAME;
                        }
                    }
                    else 
                    {
                        Input.Mouse.Update(player.GunOffset);
                        if (Input.Key.KeyState[12] || Input.Key.KeyState[13])
                        {
                            intro_anim_fade = 1;
                            gmCurrentScreen = SCREEN_GAME;
                        }
                    }
                    break;

                // active gameplay
                case SCREEN_GAME:
                    // benchmarkProcess times input and logic up to just before RenderScene.
                    if (devBenchmark) benchmarkProcess.Start();
                    
                    // get image data
                    Gfx.mapMask_fast.LockImage();
                    Gfx.mapWall_fast.LockImage();

					#region User input
					if (Scene.useJoystick)
					{
						Input.Joystick.Update();

                        if (!gmPaused)
                        {
                            Gfx.cursor_visible = false;
                            Input.Key.KeyState[10] = true;

                            // View mode 4 is free look. The right stick turns the player at up to
                            // 0.6π rad/s, and left-stick directions are taken relative to the
                            // facing, offset by π/2. In other modes the right stick sets the
                            // facing outright and movement directions are absolute.
                            if (Gfx.devViewMode == 4) // free look
                            {
                                // change direction
                                if(Input.Joystick.TurnAxis != 0)
                                    player.Dir += Math.PI * 0.6 * Input.Joystick.TurnAxis * delta;
                                
                                // move
                                if (Input.Joystick.LeftSpeed != 0)
                                {
                                    player.InputMove(delta, Input.Joystick.LeftDir + Scene.PIp2 + player.Dir, Input.Joystick.LeftSpeed);
                                    player.Moving = true;
                                }
                                else player.Moving = false;
                            }
                            else
                            {
                                // look at where the right thumb is pointing
                                player.Dir = Input.Joystick.RightDir;

                                // move
                                if (Input.Joystick.LeftSpeed != 0)
                                {
                                    player.InputMove(delta, Input.Joystick.LeftDir, Input.Joystick.LeftSpeed);
                                    player.Moving = true;
                                }
                                else player.Moving = false;
                            }
                            
                            // shoot
                            if (Input.Joystick.trigLeft || Input.Joystick.trigRight)
                                Weapon.item[Weapon.Selected].Shoot(player.x, player.y, player.Dir, player.GunOffset);
                        }
					}
					else
					{
						Input.Mouse.Update(player.GunOffset);

                        if (!gmPaused)
                        {
                            // In free look, keys 6 and 7 turn in opposite directions at Fn.PIx50
                            // rad/s and cancel out when both are held. Keys 0 to 3 move relative
                            // to the facing, as the joystick does.
                            if (Gfx.devViewMode == 4)
                            {
                                // view direction
                                if (Input.Key.KeyState[6] && !Input.Key.KeyState[7])
                                    player.Dir -= Fn.PIx50 * delta;
                                else if (!Input.Key.KeyState[6] && Input.Key.KeyState[7])
                                    player.Dir += Fn.PIx50 * delta;

                                // movement
                                double moveAngle = 0.0;
                                if (Fn.InputDirection(ref moveAngle, Input.Key.KeyState[0], Input.Key.KeyState[1], Input.Key.KeyState[2], Input.Key.KeyState[3]))
                                {
                                    player.InputMove(delta, moveAngle + Scene.PIp2 + player.Dir, 1);
						            player.Moving = true;
                                }
                                else player.Moving = false;
                            }
                            else
                            {
                                // change view direction only by using the cursor keys
                                // when cursor is visible / free, the mouse can change the view direction, too

                                double turnAngle = 0.0;
                                // Keys 4 to 7 set the facing directly and hide the cursor; failing
                                // that, mouse movement since the last frame sets the facing and
                                // shows the cursor. PosMidLast is updated every frame, so a still
                                // mouse never overrides the keys' last choice.
                                if (Fn.InputDirection(ref turnAngle, Input.Key.KeyState[4], Input.Key.KeyState[5], Input.Key.KeyState[6], Input.Key.KeyState[7]))
                                {
                                    player.Dir = turnAngle;
                                    if (Gfx.cursor_visible) Gfx.cursor_visible = false;
                                }
                                else if (Input.Mouse.PosMid != Input.Mouse.PosMidLast)
                                {
                                    if (!Gfx.cursor_visible) Gfx.cursor_visible = true;
                                    player.Dir = Input.Mouse.PlayerDir;
                                }
                                Input.Mouse.PosMidLast = Input.Mouse.PosMid;

                                // movement
                                double moveAngle = 0.0;
                                // Keys 0 to 3 move in an absolute direction; otherwise key 8 moves
                                // forward along the facing.
                                if (Fn.InputDirection(ref moveAngle, Input.Key.KeyState[0], Input.Key.KeyState[1], Input.Key.KeyState[2], Input.Key.KeyState[3]))
                                {
                                    player.InputMove(delta, moveAngle, 1);
						            player.Moving = true;
                                }
                                else if (Input.Key.KeyState[8])
                                {
                                    player.InputMove(delta, player.Dir, 1);
						            player.Moving = true;
                                }
                                else player.Moving = false;
                            }

                            // shoot
                            if (Input.Mouse.BtnState[0] || Input.Key.KeyState[12])
                                Weapon.item[Weapon.Selected].Shoot(player.x, player.y, player.Dir, player.GunOffset);

                        }
					}
					#endregion

					#region Sound engine
                    IrrKlang.Vector3D p;
                    IrrKlang.Vector3D v;
                    IrrKlang.Vector3D f;
                    IrrKlang.Vector3D u;

					// The listener stands at the player's exact position, in the same map-pixel
					// units as the Play3D sources, with +z as up and zero velocity. Free look
					// faces it along player.Dir. Other view modes use the fixed Fn.PIx150 heading,
					// so stereo placement does not change as the player turns.
					p = new Vector3D((float)player.dx, (float)player.dy, 0.0f);
					v = new Vector3D(0, 0, 0);
                    if (Gfx.devViewMode == 4)
                    {
						f = new Vector3D((float)Math.Cos(player.Dir), (float)Math.Sin(player.Dir), 0);
						u = new Vector3D(0.0f, 0.0f, 1f);
                    }
                    else 
                    {   // player is facing at a fixed oblique angle, so sounds too
						f = new Vector3D((float)Math.Cos(Fn.PIx150), (float)Math.Sin(Fn.PIx150), 0);
						u = new Vector3D(0.0f, 0.0f, 1f);
                    }
					// Updated every game frame, paused ones included.
					if (snd != null) snd.SetListenerPosition(p, f, v, u);
					#endregion

					// While paused, the movement and shooting input above is ignored and nothing
					// below advances, but the scene is still rendered.
					if (!gmPaused)
					{
						#region Logic loop
                        Weapon.DecrementDelay(delta);

                        Light.Update(delta);

						Projectile.Update(delta);

						Sprite.Update(delta);

                        Actor.Update(delta);

                        // The flashlight turns about (952, 424) by 0.4π rad, 72 degrees, per
                        // second of delta, after weapons, lights, projectiles, sprites and actors
                        // have updated.
                        fl.Update(952, 424, fl.dir + Math.PI * 0.4 * delta);
						#endregion
					}

					#region Map events
					// The wall bitmap is released before the finish check and RenderScene; the
					// mask stays locked until after RenderScene.
					Gfx.mapWall_fast.UnlockImage();

					// Finish
					if (1056 <= player.x && 1184 <= player.y && player.y <= 1248)
					{
						// The finish zone is x ≥ 1056 with 1184 ≤ y ≤ 1248. Reaching it renders
						// and blurs the scene once for the end screen, and zeroes
						// King_Of_The_World, which ENDGAME then counts up in seconds.
						gmCurrentScreen = SCREEN_ENDGAME;
						
						// blur background map image
						Gfx.RenderGame();
						Gfx.Blur(2, 180);

						// King of the world
						King_Of_The_World = 0;

                        // congratulatory sound effect
                        if (snd != null)
                        {
                            ISound s = snd.Play2D("sfx/secret_area.ogg", false, true);
                            s.Volume = 0.65F;
                            s.Paused = false;
                        }
                    }
					#endregion

                    #region Menu transition
                    // Buttons animate only while showMenu is 1.
                    if (Gfx.showMenu == 1) for (int i = 0; i < btn.Length; i++) btn[i].MoveOne();
                    #endregion

                    #region Render gamescreen to buffer (Gfx.RenderScene)

                    // Process timing stops and render timing wraps RenderScene alone.
                    if (devBenchmark) benchmarkProcess.End();
                    if (devBenchmark) benchmarkRender.Start();
					Gfx.RenderScene();
                    if (devBenchmark) benchmarkRender.End();
					
					Gfx.mapMask_fast.UnlockImage();

                    // fade in
                    intro_anim_fade -= delta;
                    // In GAME the overlay fade keeps counting down from its value on entry, 1
                    // after the intro, and is held at 0. The game therefore fades in over 1 s and
                    // then draws a fully transparent overlay.
                    if (intro_anim_fade <= 0)
                    {
                        intro_anim_fade = 0;
                        intro_anim_state++;
                    }

                    using (SolidBrush fade = new SolidBrush(Color.FromArgb((int)(intro_anim_fade * 255), 0, 0, 0))) Gfx.workfield.FillRectangle(fade, Gfx.Scr.Render);

                    #endregion
                    break;

                // end-game screen
                case SCREEN_ENDGAME:
                    #region Input
                    // ENDGAME quits on controller button 0 or key 13; nothing else leaves this
                    // screen.
                    if (Scene.useJoystick)
                    {
                        Input.Joystick.Update();
                        if (Input.Joystick.ButtonState[0]) KillApp = true;
                    }
                    else
                    {
                        if (Input.Key.KeyState[13]) KillApp = true; // Key.Esc
                    }
                    #endregion

                    #region King of the World easter egg
                    // Plays the King of the World sound once. The timer starts at 0 on entry; on
                    // the first frame after 1.5 s it is set to 100, above the bound of 50, so the
                    // condition never holds again.
                    if (King_Of_The_World > 1.5 && King_Of_The_World < 50)
                    {
                        King_Of_The_World = 100;
                        if (snd != null)
                        {
                            ISound s = snd.Play2D("sfx/du_iamtheking.ogg", false, true);
                            s.Volume = 0.7F;
                            s.Paused = false;
                        }
                    }
                    King_Of_The_World += delta;
                    #endregion

                    #region Render to backbuffer
                    // The end screen is layered as menu background, a black overlay with alpha
                    // 120, the end image, then the quit prompt.
                    Gfx.workfield.DrawImage(Gfx.bmp_menuback, Gfx.Scr.Render, Gfx.Scr.Render, GraphicsUnit.Pixel);
                    using (SolidBrush fade = new SolidBrush(Color.FromArgb(120, 0, 0, 0))) Gfx.workfield.FillRectangle(fade, Gfx.Scr.Render);
                    Gfx.workfield.DrawImage(Gfx.bg_game_end, Gfx.Scr.Render, Gfx.Scr.Render, GraphicsUnit.Pixel);
                    Gfx.DrawString(4, Gfx.Scr.RenderH - 10, useJoystick ? "Press [A] to quit" : "Press [ESC] to quit", Gfx.TextAlign.Left);
                    #endregion
                    break;

                // game over screen
                case SCREEN_GAMEOVER:
                    Gfx.workfield.DrawImage(Gfx.bg_game_over, Gfx.Scr.Render, Gfx.Scr.Render, GraphicsUnit.Pixel);

                    // Without a game over, the prompt offers a respawn and shows the remaining
                    // lives. Lives 0 still allows a respawn, labelled as the last life; for
                    // example, Lives 3 gives " (3 lives left)".
                    string prompt = "";
                    if (player.GameOver)
                    {
                        Gfx.DrawString(Gfx.Scr.RenderWp2, 101, "GAME OVER", Gfx.TextAlign.Center);
                        prompt = "No more lives left, ";
                        prompt += useJoystick ? "Press [A] to quit" : "Press [ESC] to quit";
                    }
                    else
                    {
                        prompt = useJoystick ? "Press [A] to respawn" : "Press [SPACE] to respawn";
                        switch (player.Lives)
                        {
                            case 0:
                                prompt += " (last life)";
                                break;
                            case 1:
                                prompt += " (1 life left)";
                                break;
                            default:
                                prompt += string.Format(" ({0} lives left)", player.Lives);
                                break;
                        }
                    }
                    // Right-aligned, so the text ends at RenderW - 48 and runs leftwards from there.
                    Gfx.DrawString(Gfx.Scr.RenderW - 48, Gfx.Scr.RenderH - 10, prompt, Gfx.TextAlign.Right);

                    // Button 0, or key 12 or 13, either quits on game over or returns to GAME.
                    if (useJoystick)
                    {
                        Input.Joystick.Update();
                        if (Input.Joystick.ButtonState[0])
                        {
                            if (player.GameOver)
                                KillApp = true;
                            else gmCurrentScreen = SCREEN_GAME;
                        }
                    }
                    else
                    {
                        Input.Mouse.Update(player.GunOffset);
                        if (Input.Key.KeyState[12] || Input.Key.KeyState[13])
                        {
                            if (player.GameOver)
                                KillApp = true;
                            else gmCurrentScreen = SCREEN_GAME;
                        }
                    }

                    // The respawn sound plays on the frame the screen switches back to GAME, since
                    // this check follows the input handling.
                    if (gmCurrentScreen == SCREEN_GAME && snd != null)
                    {
                        ISound s = snd.Play2D("sfx/resurrection.wav", false, true);
                        s.Volume = 0.5f;
                        s.Paused = false;
                    }

                    break;
            }

            // benchmarkDraw times copying the finished frame to the form, which happens for every
            // screen.
            if (devBenchmark) benchmarkDraw.Start();
            Gfx.RenderBufferToForm();
            if (devBenchmark) benchmarkDraw.End();

            // before closing the program, clean up
            if (KillApp)
            {
                if (SoundEngine.vpk_sound != null) SoundEngine.vpk_sound.Close();
                TargetForm.Close();
                Application.Exit();
            }
		}
        #endregion

        // Local variables
        #region Variables
        public static BackgroundWorker BackWork = new BackgroundWorker();
        public static Form TargetForm;
        public static Player player;
        public static string AppPath = "";
        /// <summary>
        /// The float literals are promoted to double, giving 2π and π/2. PIp2 rotates joystick and
        /// keyboard movement into the facing in free look.
        /// </summary>
        public static double PIx2 = Math.PI * 2.0f;
        public static double PIp2 = Math.PI / 2.0f;

        public static bool gmPaused = false;
        /// <summary>
        /// Screen ids are distinct ints matched by RenderScreen's switch. Play starts in PRELOAD,
        /// which begins loading on the first frame.
        /// </summary>
        public const int SCREEN_PRELOAD = 0;
        public const int SCREEN_INTRO_LOGO = 7;
        public const int SCREEN_MAINMENU = 1;
        public const int SCREEN_MAPLOAD = 2;
        public const int SCREEN_GAME = 3;
        public const int SCREEN_GAMEOVER = 4;
        public const int SCREEN_ENDGAME = 5;
        public const int SCREEN_HELP = 6;
        public static int gmCurrentScreen = SCREEN_PRELOAD;
        public static bool gmBulletTime = false;
        /// <summary>
        /// Scales delta in MainLoop and the playback speed of sounds started by projectiles.
        /// </summary>
        public static double gmSpeed = 1.0f;

        public static bool devBenchmark = false;
        public static bool devDebugMode = false;
        public static bool devCollisionBox = false;
        public static bool devFramePerSec = false;
        public static string devUserInput = "";

        public static bool KillApp = false;

        public static IniFile cfgEngine;

        /// <summary>
        /// Minimum frame length in stopwatch ticks for MainLoop's wait. It is 1000 until PRELOAD
        /// sets Frequency / 4, then tick_lbound once BackWork finishes loading.
        /// </summary>
        public static int tmrMaxTime = 1000;

        public static Fn.BenchmarkStopwatch benchmarkProcess     = new Fn.BenchmarkStopwatch();
        public static Fn.BenchmarkStopwatch benchmarkRender      = new Fn.BenchmarkStopwatch();
        public static Fn.BenchmarkStopwatch benchmarkDraw        = new Fn.BenchmarkStopwatch();
        public static Fn.BenchmarkStopwatch benchmarkRenderLight = new Fn.BenchmarkStopwatch();
        public static Fn.BenchmarkStopwatch benchmarkApplyEffects= new Fn.BenchmarkStopwatch();

        private static int loading = 0;
        private static int loading_delay = 0;
        /// <summary>
        /// Spinner glyphs, shown in order on the loading screen.
        /// </summary>
        private static string[] load_char = new string[]{"-", @"\", "|", "/"};

        public static string hudMessage = "";

        public static Flashlight fl;

        public static IrrKlang.ISoundEngine snd;

        public static CtrButton[] btn = new CtrButton[3];

        public static bool mouseVisible = true;
        /// <summary>
        /// Overwritten in Init by the result of Joystick.GrabDevice.
        /// </summary>
        public static bool useJoystick = true;

        public static Stopwatch gmStopwatch = new Stopwatch();
        public static double gmStopwatchFreq = Stopwatch.Frequency;
        public static bool gmRenderLagg = false;

        /// <summary>
        /// Seconds spent on the end screen. It is reset when the finish zone is reached and set to
        /// 100 once its sound has played.
        /// </summary>
        private static double King_Of_The_World = 0;
        
        /// <summary>
        /// Frame bounds in ticks. At a Frequency of 10,000,000, tick_ubound is 500,000 and
        /// tick_lbound is 166,666, since the cast drops the fraction.
        /// </summary>
        private static int tick_ubound = (int) (gmStopwatchFreq * 0.05); //20 fps
        private static int tick_lbound = (int) (gmStopwatchFreq * (1 / 60.0)); //60 fps
        private static int intro_anim_state = 0;
        /// <summary>
        /// Overlay opacity shared by the intro and the start of GAME; 1 is fully black.
        /// </summary>
        private static double intro_anim_fade = 1;
        private static double intro_wait = 0;
        #endregion
    }
}
