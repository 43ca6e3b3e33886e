using System;
using System.Drawing;

/// <summary>
/// A standing gun: it turns to its target and fires while it sees it, by the rule NPCWalker uses.
/// </summary>
public class npc_turret : NPCActor
{

    /// <summary>
    /// Seconds between two shots.
    /// </summary>
    public double FireDelay = 0.5;
    double fire_timeout = 0;

    BasicStructs.SndInfo snd_fire = new BasicStructs.SndInfo("npc_turret/fire.wav", 0.5f);

    public npc_turret(int x, int y) : base(x, y) 
    {
        MoveSpeed = 0;
        Layer = LAYER_TORSO;
    }

    public override void RenderOneHUD()
    {
        if (HealthBarTimeout > 0)
        {
            DrawHealthBar();
        }
    }

    public override void MoveOne(double delta)
    {
        if (HealthBarTimeout > 0)
        {
            HealthBarTimeout -= delta;
        }
        if (fire_timeout > 0)
        {
            fire_timeout -= delta;
        }

        Actor target = null;
        for (int i = 0; i < Actor.item_count && target == null; i++)
        {
            target = Actor.item[i];
        }
        see_player = false;
        if (target != null)
        {
            int xdif = target.x - this.x;
            int ydif = target.y - this.y;
            int dist = (int)Math.Sqrt(xdif * xdif + ydif * ydif);
            see_player = ((target.Visibility >= 20) || (dist <= FeelDistance)) && (dist <= SeeDistance)
                && !Gfx.SweepFastWall(x, y, target.x, target.y);
            if (see_player)
            {
                dir = Fn.VectorAngle(new Point(xdif, ydif));
                if (fire_timeout <= 0)
                {
                    Projectile.AddProjectile(x, y, dir, this, Projectile.MINIGUN);
                    MakeSound(snd_fire, false);
                    fire_timeout = FireDelay;
                }
            }
        }
    }

    public override void RenderOne()
    {
        Gfx.scrDrawLine(x, y, x + (int)(Math.Cos(dir) * 8), y + (int)(Math.Sin(dir) * 8), Color.Gray, 2);
        Gfx.workfield.DrawImage(Gfx.sprite_objects, new Rectangle(Gfx.mapLeft + x - (15 / 2), Gfx.mapTop + y - (15 / 2), 15, 15), 150, 0, 15, 15, GraphicsUnit.Pixel);
    }
}
