/*
 * A timed bomb actor that starts a ticking sound when created and slides along dir with a speed
 * that decays to zero. It explodes 5 s after creation or on the hit that takes its Health to 0.
 * Exploding stops the sound, adds a sprite, hurts actors around it, blasts the map and destroys
 * the actor.
 */
using System;
using System.Drawing;

public class exp_time_bomb : Actor
{

    /// <summary>
    /// Explode hurts actors within BlastRadius*15/10 in integer math, 33 for the default 22, and
    /// passes BlastRadius itself to Gfx.BlastCircle.
    /// </summary>
    public int BlastRadius = 22;
    double anim_state = 0;

    double bomb_timeout = 0;

    IrrKlang.ISound sound = null;

    public exp_time_bomb(int x, int y) : base(x,y) 
    {
        sound = MakeSound(new BasicStructs.SndInfo("weap_timebomb/bomb_timer.ogg", 0.8f));
        MoveSpeed = 40;
        Health = 10;
        CollisionRadius = 2;
        Collide = false;
        Layer = LAYER_FLOOR;
    }

    /// <summary>
    /// Damage counts only while Health is positive. True is returned only on the hit that reaches
    /// 0, which clamps Health and explodes at once.
    /// </summary>
    public override bool DealDamage(int ammount)
    {
        if (Health > 0)
        {
            Health -= ammount;
            if (Health <= 0)
            {
                Health = 0;
                Explode();
                return true;
            }
        }
        return false;
    }

    private void Explode()
    {
        sound.Stop();
        Sprite.AddSprite(this.x, this.y, Sprite.EXP2_32);
        Actor.HurtCircle(x, y, BlastRadius * 15 / 10, 100, null);
        Gfx.BlastCircle(x, y, BlastRadius, 3);
        Actor.Destroy(this.id);
    }

    public override void MoveOne(double delta)
    {

        bomb_timeout += delta;
        if (bomb_timeout >= 5)
        {
            Explode();
        }

        // anim_state cycles through [0,2) at 2 units a second, showing frame 0 and frame 1 for
        // half a second each.
        anim_state = (anim_state + delta * 2) % 2;

        double cyclemove = (MoveSpeed * delta);
        int stepcount = (int)Math.Ceiling(cyclemove);
        double ddx = Math.Cos(dir) * cyclemove / stepcount;
        double ddy = Math.Sin(dir) * cyclemove / stepcount;
        int newx = 0, newy = 0;

        for (int t = 0; t < stepcount; t++)
        {
            newx = (int)(dx + ddx);
            newy = (int)(dy + ddy);

            // A blocked move tries each axis alone; when both are blocked, the bomb stays put for
            // that sub-step.
            if (!CheckCollision(newx, newy,false,false))
            {
                dx += ddx;
                dy += ddy;
            }
            else
                if (!CheckCollision(newx, this.y,false,false))
                {
                    dx += ddx;
                    dy = this.y;
                }
                else
                    if (!CheckCollision(this.x, newy,false,false))
                    {
                        dx = this.x;
                        dy += ddy;
                    }


            this.x = (int)dx;
            this.y = (int)dy;
            sound.Position = new IrrKlang.Vector3D((float)dx, (float)dy, 0);
            
        }

        // Speed drops by 50 per second, so the starting 40 reaches 0 after 0.8 s, covering about
        // 16 pixels. From then on stepcount is 0 and the movement loop does not run.
        MoveSpeed -= 50 * delta;
        if (MoveSpeed < 0)
            MoveSpeed = 0;

    }

    public override void RenderOne()
    {
        int rx, ry;

        rx = Gfx.mapLeft + x;
        ry = Gfx.mapTop + y;

        Gfx.workfield.DrawImage(Gfx.sprite_objects, new Rectangle(rx - (15 / 2), ry - (15 / 2), 15, 15), ((int)anim_state) * 15, 30, 15, 15, GraphicsUnit.Pixel);
        // On frame 1 a single white lightmap pixel is set, but only when the centre lies inside
        // the render area.
        if (((int)anim_state == 1) && (0 <= rx) && (rx < Gfx.Scr.RenderW) && (0 <= ry) && (ry < Gfx.Scr.RenderH))
        {
            Gfx.wf_lightmap_fast.SetPixelRGB(rx, ry, 255, 255, 255);
        }

    }
}
