/*
 * Pools projectiles in one static array, then moves, collides and draws them each frame.
 * AddProjectile reuses the first inactive slot or grows the array by one, and ResetProjectile
 * loads that slot and counts it as active. Update calls MoveOne on each active slot. MoveOne
 * advances the position by speed times delta along dir, asks Gfx.SweepFastWithActor for a hit,
 * applies the type's effect and marks the slot to die one update later. Render calls RenderOne,
 * which draws a trail from the previous position. The shared counts item_count and active_items
 * must stay in step with the array and the active flags.
 */
namespace CodenameZ {
	using System;
	using IrrKlang;
	using System.Drawing;

	public class Projectile {
		#region Variables
		/// <summary>
		/// Slots are never removed, and the array length always equals item_count; inactive slots
		/// stay in place so AddProjectile can reuse them.
		/// </summary>
		private static Projectile[] item = new Projectile[0];

		/// <summary>
		/// Raised in ResetProjectile and lowered in Destroy. Update and Render stop scanning once
		/// they have seen this many active slots.
		/// </summary>
		private static int active_items = 0;
		private static int item_count = 0;

		public bool active;

		private int type;

		private double speed;
		private double dir;
		/// <summary>
		/// dx/dy hold the exact position as doubles, and ix/iy are rounded from them on each move
		/// rather than being accumulated themselves. A rocket at delta 1/60 moves only 2.5 px per
		/// update.
		/// </summary>
		private double dx;
		private double dy;

		private int ix;
		private int iy;
		/// <summary>
		/// This is the position before the latest move; RenderOne draws the trail from here to
		/// ix/iy.
		/// </summary>
		private int lastX;
		private int lastY;
		/// <summary>
		/// Counts the updates left before Destroy, and 0 means the projectile is still flying.
		/// MoveOne sets it to 1 on impact.
		/// </summary>
		private int suicide;

		private Light light;
		private Actor owner;
        private ISound sound;
        #endregion

        #region Projectile types
        public const int ROCKET = 0;
		public const int MINIGUN = 1;
		public const int RAIL_BEAM = 2;
        public const int DESERT = 3;
        #endregion

        #region Properties
		public static int Count {
			get 
			{
				return item_count;
			}
		}

		public static int CountActive {
			get 
			{
				return active_items;
			}
		}

        public int x {
			get 
			{
				return ix;
			}
		}

		public int y {
			get 
			{
				return iy;
			}
		}
        #endregion

		public Projectile() {}

        #region "Static and managational functions"
		/// <summary>
		/// Scans for the first inactive slot and stops there; if every slot is active, the array
		/// grows by one. Example: with 3 slots all active, the array becomes length 4 and index 3
		/// is used. If slot 1 is inactive, slot 1 is reused and the array is unchanged.
		/// </summary>
		public static void AddProjectile(int startX, int startY, double dir, Actor newOwner, int newType = ROCKET) 
		{
			int newItem = -1;
			if (item_count > 0) 
			{
				int i = 0;
				do 
				{
					if (!item[i].active)
						newItem = i;

					i++;
				} while (i < item_count && newItem == -1);
			}

			if (newItem == -1) 
			{
				Array.Resize(ref item, item_count + 1);
				newItem = item_count;
				item[newItem] = new Projectile();
				item_count++;
			}

			item[newItem].ResetProjectile(startX, startY, dir, newOwner, newType);
		}

		/// <summary>
		/// totalCount snapshots the active count before any MoveOne runs. Projectiles that Destroy
		/// themselves during this pass therefore still count toward the early stop, and later
		/// active slots are not skipped.
		/// </summary>
		public static void Update(double delta) 
		{
			int procCount = 0;
			int totalCount = active_items;
			for (int i = 0; i < item_count && procCount != totalCount; i++) 
			{
				if (item[i].active) 
				{
					procCount++;
					item[i].MoveOne(delta);
				}
			}
		}

		public static void Render() 
		{
			int procCount = 0; 
			// Compares against the live active_items, since RenderOne changes no counts.
			for (int i = 0; i < item_count && procCount != active_items; i++) 
			{
				if (item[i].active) 
				{
					procCount++;
                    Projectile.item[i].RenderOne();
				}
			}
		}
        #endregion

		/// <summary>
		/// Every field is reset here, because slots are reused. light is set only for rockets, so
		/// other types may keep that reference from an earlier use of the slot.
		/// </summary>
		public void ResetProjectile(int startX, int startY, double dir, Actor newOwner, int newType = ROCKET) 
		{
			owner = newOwner;

			dx = startX;
			dy = startY;
			ix = startX;
			iy = startY;
			this.dir = dir;
            type = newType;

			lastX = startX;
			lastY = startY;
			suicide = 0;
			// Cleared so that MoveOne's position updates and the rocket's Stop only touch a sound
			// started for this use of the slot.
			sound = null;

			// Speeds are in pixels per second, because MoveOne multiplies them by delta in
			// seconds. At delta 1/60 a minigun round moves 40 px per update, a DESERT round 15 px,
			// a rocket 2.5 px and a rail beam 5000 px.
			switch (type)
			{
                case DESERT:
                    speed = 900.0;
					break;
				case ROCKET:
					speed = 150.0;
					// The rocket carries a grey light; MoveOne moves it along with the rocket and
					// destroys it on impact.
					light = Light.AddLight(ix, iy, Light.TYPE_DINAMIC_NS);
					light.r = 120;
					light.g = 120;
					light.b = 120;
					light.Radius = 20;
                    if (Scene.snd != null)
                    {
                        // The looping flight sound starts paused at the spawn point, gets the game
                        // speed as its playback speed, and is then unpaused. MoveOne keeps its
                        // position in step and stops it on impact.
                        sound = Scene.snd.Play3D("sfx/weap_rocket/fly.ogg", (float)dx, (float)dy, 0.0F, true, true);
                        sound.PlaybackSpeed = (float)Scene.gmSpeed;
                        sound.Looped = true;
                        sound.Paused = false;
                    }
					break;
				case MINIGUN:
					speed = 2400.0;
					break;
				case RAIL_BEAM:
					speed = 300000.0;
					break;
			}
        
			// Destroy undoes both of these steps.
			active_items++;
			active = true;
		}
      
		public void Destroy() 
		{
			active_items--;
			active = false;
		}

		private void MoveOne(double delta) 
		{
			// An impacted projectile stays at its impact point for one more update. The hit update
			// sets suicide to 1, and the next update lowers it to 0 and destroys it, so a render
			// in between still draws the trail ending at the impact.
			if (suicide > 0) 
			{
				suicide--;
				if (suicide == 0)
					Destroy();
			}
			else 
			{
				lastX = ix;
				lastY = iy;

				// Target position from speed and a heading in radians: dir 0 moves along +x and
				// dir π/2 along +y.
				double newX = dx + Math.Cos(dir) * speed * delta;
				double newY = dy + Math.Sin(dir) * speed * delta;
                int newiX = (int)Math.Round(newX);
                int newiY = (int)Math.Round(newY);

                // The sweep runs from the current pixel to the target pixel and is given the
                // owner. When it reports a hit, newiX/newiY are used as the impact point.
                if (Gfx.SweepFastWithActor(ix, iy, ref newiX, ref newiY, owner)) 
				{
					suicide = 1;
					dx = newiX;
					dy = newiY;
					ix = newiX;
					iy = newiY;
                    Actor hit = Actor.ActorAt(newiX, newiY, false, owner);

					switch (type)
					{
                        case DESERT:
                            if (hit != null) {
                                hit.DealDamage(14);
                            }
                            else
                            {
                                // A DESERT round that hits no actor darkens the wall pixel at the
                                // impact by 64 in each channel and plays a hit sound there.
                                Gfx.mapWall_fast.SubPixelRGB(x, y, 64, 64, 64);
                                if (Scene.snd != null)
                                {
                                    sound = Scene.snd.Play3D("sfx/weap_pistol/bullethit_default_" + Gfx.rnd.Next(0, 10) + ".wav", (float)dx, (float)dy, 0, false, true);
                                    sound.Volume = 1.0F;
                                    sound.PlaybackSpeed = (float)Scene.gmSpeed;
                                    sound.Paused = false;
                                }
                            }
                            break;

						case ROCKET:
							// The rocket's light and flight sound end here, before the blast: a
							// BlastCircle, an explosion sprite and a HurtCircle at the impact,
							// plus 10 direct damage to any actor hit.
							light.Destroy();
                            if (sound != null) { sound.Stop(); sound.Dispose(); }
							Gfx.BlastCircle(newiX, newiY, 10, 3);
							Sprite.AddSprite(newiX, newiY, Sprite.EXP2_32);
							Actor.HurtCircle(newiX, newiY, 16, 70, null);
							
							if (hit != null)
								hit.DealDamage(10);

							break;
                        
						case MINIGUN:
							if (hit != null)
								hit.DealDamage(10);
							else 
							{
								Gfx.BlastDot(newiX, newiY, 2, true);
                                if (Scene.snd != null)
                                {
                                    sound = Scene.snd.Play3D("sfx/weap_pistol/bullethit_default_" + Gfx.rnd.Next(0, 10) + ".wav", (float)dx, (float)dy, 0.0F, false, true);
                                    sound.Volume = 0.6F;
                                    sound.PlaybackSpeed = (float)Scene.gmSpeed;
                                    sound.Paused = false;
                                }
                            }
							break;
						
						case RAIL_BEAM:
							Gfx.BlastCircle(newiX, newiY, 3, 1);
							if (hit != null)
								hit.DealDamage(100000);
							break;
					}
				}
				else 
				{
					// With no hit, the exact doubles are kept and re-rounded, so ix/iy follow
					// dx/dy without drift.
					dx = newX;
					dy = newY;
					ix = (int)Math.Round(dx);
					iy = (int)Math.Round(dy);
                    // Sounds are only assigned on a hit, after which the projectile never moves
                    // again, so here only a rocket's flight sound can be non-null.
                    if (sound != null) sound.Position = new IrrKlang.Vector3D((float)dx, (float)dy, 0.0F);

					switch (type)
					{
						case ROCKET:
							// The light follows the rounded position.
							light.x = ix;
							light.y = iy;
							break;

						case MINIGUN:
							break;

						case RAIL_BEAM:
							break;

					}
				}
			}
		}

		/// <summary>
		/// Each type draws a line from the previous position to the current one in its own colour
		/// and width. The rail beam draws a 3-wide translucent blue line under a 1-wide white one,
		/// and a rocket also marks its head with a red map pixel.
		/// </summary>
		private void RenderOne() 
		{
			switch (type)
			{
                case DESERT:
                    Gfx.scrDrawLine(lastX, lastY, ix, iy, Color.FromArgb(30, 255, 230, 127), 1);
                    break;
                    
                case ROCKET:
					Gfx.scrDrawLine(lastX, lastY, ix, iy, Color.FromArgb(120, 255, 255, 255), 1);
                    Gfx.mapDrawPixel(ix, iy, Color.Red);
					break;
                
				case MINIGUN:
					Gfx.scrDrawLine(lastX, lastY, ix, iy, Color.FromArgb(50, 255, 255, 255), 1);
					break;

				case RAIL_BEAM:
					Gfx.scrDrawLine(lastX, lastY, ix, iy, Color.FromArgb(180, 90, 128, 204), 3);
					Gfx.scrDrawLine(lastX, lastY, ix, iy, Color.FromArgb(255, 255, 255, 255), 1);
					break;
			}
		}
    }
}
