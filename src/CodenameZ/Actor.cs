/*
 * Keeps every game object in one shared static array, where empty slots left by destroyed actors
 * are reused before the array grows and active_items counts the filled slots. AddActor builds an
 * actor from a type string, stores its slot index as its id, and sets its real-valued position and
 * direction. Update, Render and RenderHUD then walk the array each frame and call each actor's
 * MoveOne, RenderOne and RenderOneHUD. Several static scans stop once they have counted
 * active_items actors, so that counter must match the number of non-null slots, which AddActor and
 * Destroy maintain. Subclasses share the map and actor collision tests, area damage, healing,
 * health bar and sound helpers defined here.
 */
using System;
using System.Windows.Forms;
using System.IO;

using System.Drawing;
using IrrKlang;

namespace CodenameZ
{
    public abstract partial class Actor
    {
        /// <summary>
        /// Index of this actor's slot in item, set by AddActor; Destroy() uses it to clear that
        /// slot.
        /// </summary>
        protected int id;
        public int Health = 100;
        public int HealthLimit = 100;
        /// <summary>
        /// Set to 2.0 by each non-fatal hit in DealDamage.
        /// </summary>
        protected double HealthBarTimeout = 0.0;
        public bool Moving;
        /// <summary>
        /// Distance per unit of delta at speed 1.0; InputMove multiplies it by the speed factor and
        /// delta.
        /// </summary>
        public double MoveSpeed = 90.0f;
        /// <summary>
        /// Half-width of the square collision box: 4 gives a box spanning x-4 to x+4 inclusive, and
        /// 0 or less makes CheckCollision test only the centre point.
        /// </summary>
        public int CollisionRadius = 4;
        public bool Collide = true;
        public int Visibility = 100;
        /// <summary>
        /// Render draws an actor only in the pass whose render_layer equals this value.
        /// </summary>
        public int Layer = LAYER_TORSO;
        public BasicStructs.Vect2 GunOffset;
        /// <summary>
        /// Pixel position passed to the constructor; Player.Die divides it by 16 to respawn on that
        /// tile.
        /// </summary>
        protected Point SpawnPoint = new Point();

        // Static to Actor base:
        /// <summary>
        /// Returns the ammount of 'preallocated' instances of actors that exist.
        /// </summary>
        public static int Count      { get { return item_count; } }
        /// <summary>
        /// Returns the amount of active actors in the array
        /// </summary>
        public static int CountActive { get { return active_items; } }
        private static double PIx2 = Math.PI * 2.0;
        private static double PIp2 = Math.PI / 2.0;
        /// <summary>
        /// Destroyed actors leave null slots here rather than being removed, so the slot index of
        /// every live actor stays fixed for its lifetime.
        /// </summary>
        public static Actor[] item = new Actor[0];
        /// <summary>
        /// Number of non-null slots in item; the early-exit scans below depend on it being exact.
        /// </summary>
        protected static int active_items = 0;
        /// <summary>
        /// Length of item; it only grows and never shrinks.
        /// </summary>
        protected static int item_count = 0;

        // Actor data:
        protected double dir;
        /// <summary>
        /// 'Rotation' of the actor.
        /// </summary>
        public double Dir {
            get { return dir; }
            set {
                // The remainder keeps the sign of value, so negatives are folded back up: -PI/2
                // stays -PI/2 here, then becomes 2PI - PI/2 = 3PI/2 on the next line.
                dir = value % PIx2; // Clamp dir between 0.0 and a little more than PI*2
                if (dir < 0.0) dir = PIx2 - (-dir % PIx2);
            }
        }
        /// <summary>
        /// Float-variant of position, more precise.
        /// </summary>
        public double dx, dy;
        /// <summary>
        /// Whole-pixel copies of dx and dy used for collision tests and drawing; movement code
        /// truncates dx and dy into them.
        /// </summary>
        public int x, y;

        public Actor ( int x , int y ) {
            SpawnPoint.X = x;
            SpawnPoint.Y = y;
            this.x = x;
            this.y = y;
            this.dx = x;
            this.dy = y;
        }

        /// <summary>
        /// The null check stops a second call on the same slot from lowering active_items twice.
        /// </summary>
        public static void Destroy(int id) {
            if (item[id] != null) { active_items--; item[id] = null; }
        }

        public void Destroy() {
            Destroy(this.id);
        }

        /// <summary>
        /// Reuses the first empty slot or grows item by one element, then constructs the actor
        /// named by class_type. Any name not listed falls through to the default branch and creates
        /// an npc_troll.
        /// </summary>
        public static Actor AddActor(string class_type, int newX, int newY, double newDir = 0.0) {
            int i = -1;
            if (item_count > 0) {
                int o = 0;
                do {
                    // The loop condition requires i to still be -1, so the scan stops at the first
                    // empty slot.
                    if (item[o] == null) i = o;
                    o++;
                } while (o < item_count && i == -1);
            }
            if (i == -1) { Array.Resize(ref item, (item_count + 1)); i = item_count; item_count++; }
            switch (class_type) {
                case "player":             item[i] = new Player(newX, newY);                    break;
                case "exp_time_bomb":      item[i] = new exp_time_bomb(newX, newY);             break;
                case "obj_barrel(exp)":    item[i] = new obj_barrel(newX, newY, 0);             break;
                case "obj_barrel":         item[i] = new obj_barrel(newX, newY, 1);             break;
                case "npc_turret":         item[i] = new npc_turret(newX, newY);                break;
                case "npc_zombie":         item[i] = new npc_zombie(newX, newY);                break;
                case "npc_nyancat":        item[i] = new npc_nyancat(newX, newY);               break;
                case "npc_troll":
                default:                   item[i] = new npc_troll(newX, newY);                 break;
                case "item_pickup(pistol)":    item[i] = new item_pickup(newX, newY, Weapon.WEAP_PISTOL, 9, false);     break;
                case "item_pickup(mg)":        item[i] = new item_pickup(newX, newY, Weapon.WEAP_MACHINEGUN, 30, false); break;
                case "item_pickup(bomb)":      item[i] = new item_pickup(newX, newY, Weapon.WEAP_DETPACK, 1, false);        break;
                case "item_pickup(healthpack)":        item[i] = new item_pickup(newX, newY, 4, 25, true);        break;
            }
            // Counted only after the slot is filled; the id stored next lets the actor free its
            // own slot later.
            active_items++;
            item[i].id = i; // I messed up; item need to know it's own id. A bit redundant, but fuck it.
            // Resyncs the real-valued position with the integer one the constructor produced, and
            // routes newDir through Dir so it is normalised.
            item[i].dx = item[i].x;
            item[i].dy = item[i].y;
            item[i].Dir = newDir;
            return item[i];
        }

        /// <summary>
        /// Calls MoveOne on all actors
        /// </summary>
        public static void Update(double delta) {
            // foreach reads item once, so actors appended by a resize during this loop go into a
            // new array and are first moved on the next call.
            foreach (Actor ac in item) {
                if (ac != null) ac.MoveOne(delta);
            }
        }

        /// <summary>
        /// Calls RenderOne on all actors
        /// </summary>
        public static void Render(int render_layer) {
            // t walks the slots while i counts non-null actors seen, so the loop ends after the
            // last live actor instead of scanning trailing empty slots; i counts actors on every
            // layer, not only the ones drawn.
            for (int i = 0, t = 0; t < Actor.item_count && i != Actor.active_items; t++) {
                Actor ac = Actor.item[t];
                if (ac != null) { if (ac.Layer == render_layer) ac.RenderOne(); i++; }
            }
        }

        /// <summary>
        /// Calls RenderOneHUD on all actors
        /// </summary>
        public static void RenderHUD() {
            for (int i = 0, t = 0; t < Actor.item_count && i != Actor.active_items; t++) {
                // Same early exit as Render, with no layer filter.
                if (Actor.item[t] != null) { i++; Actor.item[t].RenderOneHUD(); }
            }
        }

        /// <summary>
        /// Makes an actor emit sound from its current position.
        /// </summary>
        /// <param name="snd">The .wav file for the looped sound</param>
        /// <param name="loop">Whether or not sound should loop</param>
        protected ISound MakeSound ( BasicStructs.SndInfo[] snd, bool loop = false ) {
            if (snd != null && snd.Length > 0) {
                // The upper bound is exclusive, so any index from 0 to Length-1 can be picked.
                int i = Gfx.rnd.Next(0, snd.Length); // Just select a random sound we have in the array.
                return MakeSound(snd[i], loop);
            }
            else return null;
        }
        /// <summary>
        /// Starts the 3D sound paused at the actor's position so volume and game speed are applied
        /// before it is heard; returns null when there is no sound engine or playback fails.
        /// </summary>
        protected ISound MakeSound ( BasicStructs.SndInfo snd, bool loop = false ) {
            if (Scene.snd != null) {
                string file_path = "sfx/" + snd.File;
                ISound aSound = Scene.snd.Play3D(file_path, (float)dx, (float)dy, 0.0f, loop, true);
                if (aSound != null) {
                    aSound.Volume = snd.Volume;
                    aSound.PlaybackSpeed = (float)Scene.gmSpeed;
                    aSound.Paused = false;
                    return aSound;
                }
            }
            return null;
        }
        protected ISound MakeSound2D ( BasicStructs.SndInfo[] snd, bool loop = false ) {
            if (snd != null && snd.Length > 0) {
                int i = Gfx.rnd.Next(0, snd.Length); // Just select a random sound we have in the array.
                return MakeSound2D(snd[i], loop);
            }
            else return null;
        }
        /// <summary>
        /// Same start-paused sequence as the 3D variant, but the sound is not positioned.
        /// </summary>
        protected ISound MakeSound2D ( BasicStructs.SndInfo snd, bool loop = false ) {
            if (Scene.snd != null) {
                string file_path = "sfx/" + snd.File;
                ISound aSound = Scene.snd.Play2D(file_path, false, true);
                if (aSound != null) {
                    aSound.Volume = snd.Volume;
                    aSound.PlaybackSpeed = (float)Scene.gmSpeed;
                    aSound.Paused = false;
                    return aSound;
                }
            }
            return null;
        }

        /// <summary>
        /// Takes tile coordinates and places the actor on the tile's centre pixel at 16 pixels per
        /// tile, so tile (3, 2) becomes (56, 40).
        /// </summary>
        public void Teleport(int NewX, int NewY) {
            x = NewX * 16 + 8;
            y = NewY * 16 + 8;
            this.dx = x; this.dy = y;
        }

        /// <summary>
        /// Check to see if there is an actor at a certain location
        /// </summary>
        /// <param name="only_with_collision">Only include actors that have collision enabled</param>
        /// <param name="exception">Do not include this actor in the check</param>
        public static Actor ActorAt(int x, int y, bool only_with_collision, Actor exception = null) {
            // Returns the first actor in slot order whose box, CollisionRadius either side of its
            // centre, contains the point. Only actors that pass the collision filter count toward
            // the early exit, so skipped actors make the loop scan further.
            for (int i = 0, t = 0; t < Actor.item_count && i != Actor.active_items; t++) {
                Actor ac = Actor.item[t];
                if (ac != null && ac != exception) {
                    if (ac.Collide == true || !only_with_collision) {
                        if (ac.x - ac.CollisionRadius <= x && x <= ac.x + ac.CollisionRadius) {
                            if (ac.y - ac.CollisionRadius <= y && y <= ac.y + ac.CollisionRadius)
                                return ac;
                        }
                        i++;
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// Damages every actor within radius of the centre, scaling linearly from full at the
        /// centre to nothing at the edge. With radius 10 and ammount 50, an actor 6 pixels away
        /// takes (1 - 0.6) * 50 = 20, and one exactly on the edge takes 0, which the base
        /// DealDamage ignores.
        /// </summary>
        public static void HurtCircle(int x, int y, int radius, int ammount, Actor exception = null) {
            int i = 0, t = 0;
            // Comparing squared distances avoids a square root for actors out of range.
            int r = radius * radius, a, b, c;
            for (; t < Actor.item_count && i != Actor.active_items; t++) {
                Actor ac = Actor.item[t];
                if (ac != null && ac != exception) {
                    a = ac.x - x;
                    b = ac.y - y;
                    c = (a * a) + (b * b);
                    if (c <= r) ac.DealDamage((int)((1.0 - (Math.Sqrt(c) / radius)) * ammount));
                    // An actor killed here has already left active_items, so it is not counted.
                    if (Actor.item[t] != null) i++;
                }
            }
        }

        /// <summary>
        /// Tests the four corners of the collision box at (x, y) against blocking map cells.
        /// precise also walks each edge between the corners, so radius 4 checks 4 corners plus 7
        /// points on each of the 4 edges, and hit_actor adds a test for overlap with other
        /// colliding actors.
        /// </summary>
        protected bool CheckCollision ( int x, int y, bool precise, bool hit_actor = false ) {
            if (CollisionRadius <= 0) return Gfx.mapIsBlocking(x, y);
            if (Gfx.mapIsBlocking(x - CollisionRadius, y + CollisionRadius)) return true;
            if (Gfx.mapIsBlocking(x + CollisionRadius, y - CollisionRadius)) return true;
            if (Gfx.mapIsBlocking(x + CollisionRadius, y + CollisionRadius)) return true;
            if (Gfx.mapIsBlocking(x - CollisionRadius, y - CollisionRadius)) return true;
            if (precise) { // Higher precision at half the speed:
                for (int c = -(CollisionRadius - 1); c <= (CollisionRadius - 1); c++) {
                    if (Gfx.mapIsBlocking(x + c, y - CollisionRadius)) return true;
                    if (Gfx.mapIsBlocking(x + c, y + CollisionRadius)) return true;
                }
                for (int c = -(CollisionRadius - 1); c <= (CollisionRadius - 1); c++) {
                    if (Gfx.mapIsBlocking(x - CollisionRadius, y + c)) return true;
                    if (Gfx.mapIsBlocking(x + CollisionRadius, y + c)) return true;
                }
            }
            if (hit_actor) { // Maybe it's around like.. some freaking actor?!
                if (CollideActors(x, y, this)) return true;
            }
            return false;
        }

        /// <summary>
        /// Axis-aligned overlap between act's box placed at (x, y) and every other colliding
        /// actor's box, using act's radius rather than this actor's; act itself is skipped and not
        /// counted.
        /// </summary>
        protected bool CollideActors ( int x, int y, Actor act ) {
            for (int i = 0, t = 0; t < Actor.item_count && i != Actor.active_items; t++) {
                Actor ac = Actor.item[t];
                if (ac != null) {
                    if (ac.Collide == true && ac != act) {
                        if (ac.x - ac.CollisionRadius <= x + act.CollisionRadius && ac.x + ac.CollisionRadius >= x - act.CollisionRadius)
                            if (ac.y - ac.CollisionRadius <= y + act.CollisionRadius && ac.y + ac.CollisionRadius >= y - act.CollisionRadius)
                                return true;
                        i++;
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// Compares both actors' current boxes; touching edges count as overlap, and a null actor
        /// never overlaps.
        /// </summary>
        protected bool ActorsOverlap(Actor act) {
            if (act != null)
                if (x - CollisionRadius <= act.x + act.CollisionRadius && x + CollisionRadius >= act.x - act.CollisionRadius)
                    if (y - CollisionRadius <= act.y + act.CollisionRadius && y + CollisionRadius >= act.y - act.CollisionRadius)
                        return true;
            return false;
        }

        /// <summary>
        /// Non-positive amounts do nothing. Returns true only when this hit brings Health to zero
        /// or below, in which case Health is clamped to 0 and the actor's slot is freed.
        /// </summary>
        public virtual bool DealDamage ( int ammount ) {
            if (ammount > 0) {
                Health -= ammount;
                if (Health <= 0) {
                    Health = 0;
                    Destroy(this.id);
                    return true;
                }
                HealthBarTimeout = 2.0;
            }
            return false;
        }

        /// <summary>
        /// Caps Health at HealthLimit and returns the part that did not fit: Health 90, limit 100
        /// and amount 25 leave Health at 100 and return 15.
        /// </summary>
        public virtual int Heal ( int amount ) {
            int temp = Health + amount;
            if (temp > HealthLimit) {
                Health = HealthLimit;
                return (temp - HealthLimit);
            }
            else {
                Health = temp;
                return 0;
            }
        }

        /// <summary>
        /// Draws a healthbar over the actor's head.
        /// </summary>
        protected void DrawHealthBar () {
            // The outline sits above the actor's head in screen space, offset by the map origin.
            using (Pen border = new Pen(Color.Black)) Gfx.workfield.DrawRectangle(border,
                    new Rectangle(Gfx.mapLeft + x - 8, Gfx.mapTop + y - 12, 16, 2)
                    );
            int healthX = Gfx.mapLeft + x - 7;
            int healthY = Gfx.mapTop + y - 11;
            int healthRemaining = (Health > HealthLimit ? HealthLimit : Health);
            Color drawColor = Color.FromArgb(255, 0, 0);
            // Scales the capped health to the 14-pixel interior, so 50 of 100 gives a 7-pixel red
            // line.
            healthRemaining = (int)(((double)healthRemaining / HealthLimit) * 14.0);
            using (Pen bar = new Pen(drawColor)) Gfx.workfield.DrawLine(bar, healthX, healthY, healthX + healthRemaining, healthY);
        }

        /// <summary>
        /// This function will draw the Actor's HUD elements onscreen.
        /// </summary>
        public virtual void RenderOneHUD () {
        }

        /// <summary>
        /// This function will draw the Actor onscreen.
        /// </summary>
        public abstract void RenderOne ();
        /// <summary>
        /// This function handles the Actor's events and AI.
        /// </summary>
        public abstract void MoveOne ( double delta );
    }
}
