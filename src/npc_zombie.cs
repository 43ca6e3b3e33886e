/*
 * An NPCWalker with 80 health and speed 20 whose sprite sheet holds a three-frame walk for each of
 * eight headings. RenderOne draws a fixed underlay cell and then the frame picked from heading and
 * walk cycle. When the base DealDamage returns true, a corpse cell is drawn onto the map
 * background.
 */
using System.Drawing;

public class npc_zombie : NPCWalker
{

    public npc_zombie(int x, int y) : base(x, y) 
    {
        Health = 80;
        HealthLimit = 80;
        MoveSpeed = 20;
        Layer = LAYER_TORSO;
        snd_attack = new BasicStructs.SndInfo[3];
        snd_attack[0] = new BasicStructs.SndInfo("npc_zombie/devil_at1.wav", 0.9f);
        snd_attack[1] = new BasicStructs.SndInfo("npc_zombie/devil_at2.wav", 0.9f);
        snd_attack[2] = new BasicStructs.SndInfo("npc_zombie/devil_at3.wav", 0.9f);
        snd_sight = new BasicStructs.SndInfo[4];
        snd_sight[0] = new BasicStructs.SndInfo("npc_zombie/amp_halt1.wav", 1f);
        snd_sight[1] = new BasicStructs.SndInfo("npc_zombie/amp_halt2.wav", 1f);
        snd_sight[2] = new BasicStructs.SndInfo("npc_zombie/amp_halt3.wav", 1f);
        snd_sight[3] = new BasicStructs.SndInfo("npc_zombie/amp_halt4.wav", 1f);
        snd_hurt = new BasicStructs.SndInfo[3];
        snd_hurt[0] = new BasicStructs.SndInfo("npc_zombie/amp_hit1.wav", 0.8f);
        snd_hurt[1] = new BasicStructs.SndInfo("npc_zombie/amp_hit2.wav", 0.8f);
        snd_hurt[2] = new BasicStructs.SndInfo("npc_zombie/amp_hit3.wav", 0.8f);
        snd_die = new BasicStructs.SndInfo[4];
        snd_die[0] = new BasicStructs.SndInfo("npc_zombie/amp_death1.wav", 1f);
        snd_die[1] = new BasicStructs.SndInfo("npc_zombie/amp_death2.wav", 1f);
        snd_die[2] = new BasicStructs.SndInfo("npc_zombie/amp_death3.wav", 1f);
        snd_die[3] = new BasicStructs.SndInfo("npc_zombie/amp_death4.wav", 1f);
        
    }

    public override bool DealDamage(int ammount)
    {
        if (base.DealDamage(ammount))
        {          
            Gfx.mapBack.DrawImage(Gfx.sprite_zombie, new Rectangle(x - (11 / 2), y - (11 / 2), 11, 11), 0, 44, 11, 11, GraphicsUnit.Pixel);
            return true;
        }
        else
            return false;

    }

    public override void RenderOne()
    {
        // The debug path is drawn only while a track is in use, that is, while track_index is not
        // -1.
        if (Scene.devDebugMode)
            if (this.track_index != -1)
                Gfx.DrawPath(track);

        int rx, ry;

        rx = 0;
        ry = 0;

        int frame = 0;

        // While moving, the four walk-cycle positions map to frames 0, 1, 0 and 2, so frame 0
        // appears between the two step poses. Standing uses frame 0.
        if (Moving)
        {
            switch ((int)animPlayer)
            {
                case 0:
                    frame = 0;
                    break;
                case 1:
                    frame = 1;
                    break;
                case 2:
                    frame = 0;
                    break;
                case 3:
                    frame = 2;
                    break;
            }
        }

        // The eight headings map to a grid of blocks two columns wide and four rows high.
        switch (Fn.GetEightWayDirection(dir))
        {
            case 0:
                rx = 0; ry = 0;
                break;
            case 1:
                rx = 1; ry = 0;
                break;
            case 2:
                rx = 0; ry = 1;
                break;
            case 3:
                rx = 1; ry = 1;
                break;
            case 4:
                rx = 0; ry = 2;
                break;
            case 5:
                rx = 1; ry = 2;
                break;
            case 6:
                rx = 0; ry = 3;
                break;
            case 7:
                rx = 1; ry = 3;
                break;
        }

        // Each block is three 11-pixel frames wide. Example: heading 5 with frame 2 gives rx =
        // 1*33 + 22 = 55 and ry = 2*11 = 22.
        rx = rx * 3 * 11 + frame*11 ;
        ry *= 11;

        // The cell at (22,44) is drawn first, beneath the frame.
        Gfx.workfield.DrawImage(Gfx.sprite_zombie, new Rectangle(Gfx.mapLeft + x - (11 / 2), Gfx.mapTop + y - (11 / 2), 11, 11), 22, 44, 11, 11, GraphicsUnit.Pixel);        
        Gfx.workfield.DrawImage(Gfx.sprite_zombie, new Rectangle(Gfx.mapLeft + x - (11 / 2), Gfx.mapTop + y - (11 / 2), 11, 11), rx, ry, 11, 11, GraphicsUnit.Pixel);


    }
}
