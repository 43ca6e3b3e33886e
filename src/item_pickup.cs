using System.Drawing;

/// <summary>
/// Ammo or a health pack lying on the floor, taken when the player walks over it.
/// </summary>
public class item_pickup : Actor
{

    int weapon;
    int amount;
    bool isHealth;

    public item_pickup(int x, int y, int weapon, int amount, bool isHealth) : base(x, y) 
    {
        this.weapon = weapon;
        this.amount = amount;
        this.isHealth = isHealth;
        Collide = false;
        Layer = LAYER_FLOOR;
    }

    public override void MoveOne(double delta)
    {
        if (ActorsOverlap(Scene.player))
        {
            if (!isHealth)
            {
                Weapon.PickUpWeapon(weapon, amount);
                Destroy();
            }
            else if (Scene.player.Health < Scene.player.HealthLimit)
            {
                // A health pack keeps what did not fit.
                amount = Scene.player.Heal(amount);
                if (amount == 0)
                    Destroy();
            }
        }
    }

    public override void RenderOne()
    {
        // One sprite cell a kind: pistol, assault rifle, time bomb, health pack.
        int rx = 135;
        if (!isHealth)
        {
            switch (weapon)
            {
                case Weapon.WEAP_PISTOL:
                    rx = 90;
                    break;
                case Weapon.WEAP_MACHINEGUN:
                    rx = 105;
                    break;
                default:
                    rx = 120;
                    break;
            }
        }
        Gfx.workfield.DrawImage(Gfx.sprite_objects, new Rectangle(Gfx.mapLeft + x - (15 / 2), Gfx.mapTop + y - (15 / 2), 15, 15), rx, 0, 15, 15, GraphicsUnit.Pixel);
    }
}
