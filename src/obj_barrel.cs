/*
 * A stationary barrel whose type decides how damage is handled. Type 0 loses health and explodes
 * 0.1 s after reaching 0, type 1 is removed without exploding by a single hit above 30, and other
 * types ignore damage.
 */
using System.Drawing;

public class obj_barrel : Actor
{

    public int BlastRadius = 26;

    double time_before_exp = 0;

    int type;

    public obj_barrel(int x, int y, int type) : base(x, y) 
    {
        this.type = type;
        MoveSpeed = 0;
        Health = 30;
        HealthLimit = 30;
        CollisionRadius = 4;
        Layer = LAYER_TORSO;
    }

    public override bool DealDamage(int ammount)
    {
         // Type 0 clamps Health to exactly 0 and returns true on that hit only; the equality test
         // in MoveOne depends on this clamp.
         switch (type)
        {
            case 0:
                if (Health > 0)
                {
                    Health -= ammount;
                    if (Health <= 0)
                    {
                        Health = 0;
                        return true;
                    }
                }
                break;
            case 1:
                if (ammount > 30)
                {
                    Actor.Destroy(this.id);
                }
                break;
        }
        return false;
    }

    private void Explode()
    {
        Sprite.AddSprite(this.x, this.y, Sprite.EXP2_32);
        // Actors are hurt within BlastRadius*15/10, which is 39 for the default 26.
        Actor.HurtCircle(x, y, BlastRadius * 15 / 10, 100, null);
        Gfx.BlastCircle(x, y, BlastRadius, 3);
        Actor.Destroy(this.id);
    }

    public override void MoveOne(double delta)
    {
        if (Health == 0)
        {
            time_before_exp += delta;
            if (time_before_exp >= 0.1)
            {
                Explode();
            }
        }
    }

    public override void RenderOne()
    {
        int rx, ry;

        rx = Gfx.mapLeft + x;
        ry = Gfx.mapTop + y;

        Gfx.workfield.DrawImage(Gfx.sprite_objects, new Rectangle(rx - (15 / 2), ry - (15 / 2), 15, 15), 45, 15, 15, 15, GraphicsUnit.Pixel);
        // The overlay row depends on type: (3+type)*15 gives 45 for type 0 and 60 for type 1.
        Gfx.workfield.DrawImage(Gfx.sprite_objects, new Rectangle(rx - (15 / 2), ry - (15 / 2), 15, 15), 90, (3 + type) * 15, 15, 15, GraphicsUnit.Pixel);
    }
}
