/*
 * An NPCWalker that keeps the base speed and health and plays its own sound sets. It draws a
 * corpse onto the map background when the base DealDamage returns true, and renders either an
 * attack frame or a single idle frame.
 */
using System.Drawing;

public class npc_troll : NPCWalker
{

    public npc_troll(int x, int y) : base(x, y) 
    {
        Layer = LAYER_TORSO;
        snd_attack = new BasicStructs.SndInfo[1];
        snd_attack[0] = new BasicStructs.SndInfo("npc_troll/crocodile.wav", 0.8f);
        snd_sight = new BasicStructs.SndInfo[5];
        snd_sight[0] = new BasicStructs.SndInfo("npc_troll/growl1.ogg", 1f);
        snd_sight[1] = new BasicStructs.SndInfo("npc_troll/growl2.ogg", 1f);
        snd_sight[2] = new BasicStructs.SndInfo("npc_troll/growl3.ogg", 1f);
        snd_sight[3] = new BasicStructs.SndInfo("npc_troll/growl4.ogg", 1f);
        snd_sight[4] = new BasicStructs.SndInfo("npc_troll/growl5.ogg", 1f);
        snd_hurt = new BasicStructs.SndInfo[6];
        snd_hurt[0] = new BasicStructs.SndInfo("npc_troll/pain1.ogg", 1f);
        snd_hurt[1] = new BasicStructs.SndInfo("npc_troll/pain2.ogg", 1f);
        snd_hurt[2] = new BasicStructs.SndInfo("npc_troll/pain3.ogg", 1f);
        snd_hurt[3] = new BasicStructs.SndInfo("npc_troll/pain4.ogg", 1f);
        snd_hurt[4] = new BasicStructs.SndInfo("npc_troll/pain5.ogg", 1f);
        snd_hurt[5] = new BasicStructs.SndInfo("npc_troll/pain6.ogg", 1f);
        snd_die = new BasicStructs.SndInfo[2];
        snd_die[0] = new BasicStructs.SndInfo("npc_troll/npc_ogre_death_01.wav", 1f);
        snd_die[1] = new BasicStructs.SndInfo("npc_troll/npc_ogre_death_02.wav", 1f);
    }

    public override bool DealDamage(int ammount)
    {
        if (base.DealDamage(ammount))
        {
            // The corpse is a 15×15 cell drawn onto Gfx.mapBack around the position; 15/2 is 7 in
            // integer division.
            Gfx.mapBack.DrawImage(Gfx.sprite_objects, new Rectangle(x - (15 / 2), y - (15 / 2), 15, 15), new Rectangle(75, 0, 15, 15), GraphicsUnit.Pixel);
            return true;
        }
        else
            return false;
    }

    public override void RenderOne()
    {
        if (Scene.devDebugMode)
            if (this.track_index != -1)
                Gfx.DrawPath(track);


        if (atacking)
        {
            // The attack frame follows the 0.3 s attack_delay. A delay of 0.3 gives index 0, 0.15
            // gives (1-0.5)*3 = 1.5, truncated to 1, and 0 gives 3, so the four anim_attack frames
            // play across one hit cycle.
            anim_attack_index = (int)((1.0 - attack_delay / 0.3) * 3);
            Gfx.workfield.DrawImage(Gfx.sprite_objects, new Rectangle(Gfx.mapLeft + x - (15 / 2), Gfx.mapTop + y - (15 / 2), 15, 15), anim_attack[anim_attack_index].X, anim_attack[anim_attack_index].Y, 15, 15, GraphicsUnit.Pixel);
        }
        else
        {
            // Outside attacks the index is reset and the fixed idle frame is drawn; this walker
            // has no walk animation.
            anim_attack_index = 0;
            Gfx.workfield.DrawImage(Gfx.sprite_objects, new Rectangle(Gfx.mapLeft + x - (15 / 2), Gfx.mapTop + y - (15 / 2), 15, 15), anim_idle.X, anim_idle.Y, 15, 15, GraphicsUnit.Pixel);
        }


    }
}
