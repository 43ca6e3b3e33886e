/*
 * An actor steered through InputMove, which turns a direction and speed into sub-pixel steps
 * checked against walls and other colliding actors, sliding along whichever axis stays free.
 * MoveOne then sets visibility from map brightness and the flashlight, advances a walk-cycle phase
 * and plays alternating footstep sounds. RenderOne uses that phase and the facing to pick a sprite
 * cell. DealDamage plays hurt or death sounds and, at zero health, hands over to Die, which
 * respawns the player on its spawn tile with restored health and ammo and uses up a life.
 */
using System;
using System.Windows.Forms;

using System.Drawing;
using System.Drawing.Imaging;
using IrrKlang;

namespace CodenameZ
{
    using System;

    public class Player : Actor
    {
        public int Lives = 5;
        public bool GameOver = false;
        public bool GodMode = false;
        public bool Noclip = false;
        public Flashlight flashlight = new Flashlight(0, 0, 0.0);
        /// <summary>
        /// Walk-cycle phase from 0 up to 4; because it is static, every Player instance shares and
        /// advances it.
        /// </summary>
        private static double animPlayer = 0.0;

        /// <summary>
        /// Speed factor from the last InputMove, used to scale the animation rate.
        /// </summary>
        private double CurrentSpeed;

        private ISound snd_step_left;
        private ISound snd_step_right;
        private BasicStructs.SndInfo[] snd_hurt;
        private BasicStructs.SndInfo[] snd_die;

        /// <summary>
        /// Which footstep plays next: 0 for left, 1 for right.
        /// </summary>
        private int snd_step_next = 0;

        public Player(int x, int y)
            : base(x, y) {
            GunOffset.x = 5;
            GunOffset.y = 3;

            Layer = LAYER_TORSO;

            // MakeSound2D picks one of these at random on each hit.
            snd_hurt = new BasicStructs.SndInfo[5];
            snd_hurt[0] = new BasicStructs.SndInfo("player/max_gethit_A_1.wav", 0.5f);
            snd_hurt[1] = new BasicStructs.SndInfo("player/max_gethit_B_1.wav", 0.5f);
            snd_hurt[2] = new BasicStructs.SndInfo("player/max_gethit_C_1.wav", 0.5f);
            snd_hurt[3] = new BasicStructs.SndInfo("player/max_gethit_D_1.wav", 0.5f);
            snd_hurt[4] = new BasicStructs.SndInfo("player/max_gethit_E_1.wav", 0.5f);

            snd_die = new BasicStructs.SndInfo[3];
            snd_die[0] = new BasicStructs.SndInfo("player/max_randomdeath_A_1.wav", 0.6f);
            snd_die[1] = new BasicStructs.SndInfo("player/max_randomdeath_B_1.wav", 0.6f);
            snd_die[2] = new BasicStructs.SndInfo("player/max_randomdeath_C_1.wav", 0.6f);
        }

        /// <summary>
        /// In God mode nothing changes. Unlike the base class, this never frees the player's slot;
        /// a fatal hit hands over to Die instead. When the joystick is in use, every hit triggers
        /// force feedback.
        /// </summary>
        public override bool DealDamage ( int ammount ) {
            if (!GodMode) {
                Health -= ammount;
                if (Health <= 0) {
                    MakeSound2D(snd_die);
                    Health = 0;
                    // Stamps a sprite cell onto the persistent map background in map coordinates,
                    // without the screen offset used for workfield drawing.
                    Gfx.mapBack.DrawImage(Gfx.sprite_player, new Rectangle(x - 5, y - 5, 11, 11), 0, 48, 11, 11, GraphicsUnit.Pixel);
                    Die();
                }
                else MakeSound2D(snd_hurt);
                if (Scene.useJoystick) Input.Joystick.ForceFeedback();
            }
            return Health <= 0;
        }

        /// <summary>
        /// Switches to the game-over screen and resets the player to the centre of its spawn tile
        /// with 100 health, extra ammo and the pistol selected. Lives counts down to 0 first, so
        /// starting from 5, the sixth death is the one that sets GameOver.
        /// </summary>
        public void Die () {
            if (Scene.snd != null) {
                ISound s = Scene.snd.Play2D("sfx/game-over.wav", false, true);
                s.Volume = 1.0f;
                s.PlaybackSpeed = (float)Scene.gmSpeed;
                s.Paused = false;
            }
            Scene.gmCurrentScreen = Scene.SCREEN_GAMEOVER;
            Teleport(SpawnPoint.X / 16, SpawnPoint.Y / 16);
            Health = 100;
            Weapon.item[Weapon.WEAP_PISTOL].AddAmmo(27);
            Weapon.item[Weapon.WEAP_MACHINEGUN].AddAmmo(30);
            Weapon.item[Weapon.WEAP_DETPACK].AddAmmo(2);
            Weapon.ChangeWeapon(Weapon.WEAP_PISTOL, true);
            if (Lives == 0) GameOver = true;
            else Lives--;
        }

        public override void MoveOne(double delta)
        {
            // Visibility is the map brightness under the player, raised by 255 while the
            // flashlight is on and not shrouded.
            Visibility = Gfx.GetBrightnessAt(x, y);
            flashlight.Update(x, y, dir);
            if (flashlight.enabled) if (!flashlight.shrouded) Visibility += 255;
            // The phase grows by 6 * delta * CurrentSpeed while moving and wraps at 4. At delta
            // 0.05 and speed 1 it advances 0.3 per call, so a cycle takes about 14 calls.
            if (Moving) { animPlayer += (6 * delta * CurrentSpeed); if (animPlayer >= 4) animPlayer = 0; }
            // Footsteps alternate: the left one fires once the phase is between 1 and 3, and the
            // right one once it reaches 3, giving two steps per cycle. Without a sound engine the
            // step state does not advance.
            if (snd_step_next == 0 && animPlayer >= 1 && animPlayer < 3) {
                if (Scene.snd != null) {
                    snd_step_left = Scene.snd.Play2D("sfx/player/gen_StepMetal" + Gfx.rnd.Next(1, 4) + ".ogg", false, true);
                    snd_step_left.Volume = 0.07f;
                    snd_step_left.PlaybackSpeed = (float)Scene.gmSpeed;
                    snd_step_left.Paused = false;
                    snd_step_next = 1;
                }
            }
            else if (snd_step_next == 1 && animPlayer >= 3) {
                if (Scene.snd != null) {
                    snd_step_right = Scene.snd.Play2D("sfx/player/gen_StepMetal" + Gfx.rnd.Next(1, 4) + ".ogg", false, true);
                    snd_step_right.Volume = 0.07f;
                    snd_step_right.PlaybackSpeed = (float)Scene.gmSpeed;
                    snd_step_right.Paused = false;
                    snd_step_next = 0;
                }
            }
        }

        public override void RenderOne()
        {
            int frame = 0;
            if (Moving) {
                // Phases 0 to 3 give the walk frames 0, 1, 0, 2; standing still uses frame 0.
                switch ((int)animPlayer) {
                    case 0: frame = 0; break;
                    case 1: frame = 1; break;
                    case 2: frame = 0; break;
                    case 3: frame = 2; break;
                }
            }
            int srcX = 0, srcY = 0;
            // The eight facings map to a grid of blocks 2 columns wide and 4 rows high, each block
            // three 12-pixel frames wide.
            switch (Fn.GetEightWayDirection(dir)) {
                case 0: srcX = 0; srcY = 0; break;
                case 1: srcX = 1; srcY = 0; break;
                case 2: srcX = 0; srcY = 1; break;
                case 3: srcX = 1; srcY = 1; break;
                case 4: srcX = 0; srcY = 2; break;
                case 5: srcX = 1; srcY = 2; break;
                case 6: srcX = 0; srcY = 3; break;
                case 7: srcX = 1; srcY = 3; break;
            }
            // Direction 3 with frame 2 gives srcX = 1*36 + 2*12 = 60 and srcY = 12.
            srcX = (srcX * 3 * 12) + (frame * 12);
            srcY = (srcY * 12);
            // The fixed cell at (24, 48) is drawn first, beneath the body sprite.
            Gfx.workfield.DrawImage(Gfx.sprite_player,
                new Rectangle(Gfx.mapLeft + x - 5, Gfx.mapTop + y - 5, 11, 11),
                24, 48, 11, 11, GraphicsUnit.Pixel
                );
            Gfx.workfield.DrawImage(Gfx.sprite_player,
                new Rectangle(Gfx.mapLeft + x - 5, Gfx.mapTop + y - 5, 11, 11),
                srcX, srcY, 11, 11, GraphicsUnit.Pixel
                );
            if (GodMode) using (Pen halo = new Pen(Color.FromArgb(70, 255, 222, 0))) Gfx.workfield.DrawEllipse(halo,
                new Rectangle(Gfx.mapLeft + x - 7, Gfx.mapTop + y - 7, 15, 15));
        }

        /// <summary>
        /// Moves along rotation by MoveSpeed * speed * delta, split into ceil(distance) equal steps
        /// so that no step exceeds one pixel and a thin wall cannot be skipped. At MoveSpeed 90,
        /// delta 0.016 and speed 1, the distance is 1.44, taken as 2 steps of 0.72.
        /// </summary>
        public void InputMove ( double delta, double rotation, double speed = 1.0 ) {
            double actual_speed = (MoveSpeed * speed * delta);
            CurrentSpeed = speed;
            int steps = (int)Math.Ceiling(actual_speed);
            double d_x = 0.0, d_y = 0.0;
            // A zero distance leaves the player in place, but CurrentSpeed has already been
            // recorded.
            if (steps == 0) return;
            // Noclip moves the whole distance at once with no collision tests.
            if (Noclip) {
                dx += (Math.Cos(rotation) * actual_speed);
                dy += (Math.Sin(rotation) * actual_speed);
                x = (int)dx;
                y = (int)dy;
                return;
            }
            d_x = ((Math.Cos(rotation) * actual_speed) / steps);
            d_y = ((Math.Sin(rotation) * actual_speed) / steps);
            int t_x = 0, t_y = 0;
            for ( int i= 0; i<steps; i++ ) {
                t_x = (int)(dx + d_x);
                t_y = (int)(dy + d_y);
                // If the full step is blocked, only the x part is tried, then only the y part, so
                // the player slides along walls; the other axis snaps to its current whole pixel
                // and loses its fraction.
                if (!CheckCollision(t_x, t_y, true, true)) { dx += d_x; dy += d_y; }
                else if (!CheckCollision(t_x, this.y, true, true)) { dx += d_x; dy = this.y; }
                else if (!CheckCollision(this.x, t_y, true, true)) { dx = this.x; dy += d_y; }
                else {
                    // When both single-axis moves are blocked, the step is tried shifted one pixel
                    // up, down, left or right to ease past corners; if all four fail, the position
                    // stays unchanged.
                    if (!CheckCollision(t_x, this.y - 1, true, true)) { dx += d_x; dy = this.y - 1; }
                    else if (!CheckCollision(t_x, this.y + 1, true, true)) { dx += d_x; dy = this.y + 1; }
                    else if (!CheckCollision(this.x - 1, t_y, true, true)) { dx = this.x - 1; dy += d_y; }
                    else if (!CheckCollision(this.x + 1, t_y, true, true)) { dx = this.x + 1; dy += d_y; }
                }
                // Updating the integer position on every step makes the next step's fallbacks
                // start from where this one ended.
                this.x = (int)dx;
                this.y = (int)dy;
            }
        }

    }
}
