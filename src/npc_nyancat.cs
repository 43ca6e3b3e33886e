/*
 * An NPCWalker with its own stats, sound sets and corpse image, and a six-frame walk sprite whose
 * row is chosen by heading.
 */
using System.Drawing;

public class npc_nyancat : NPCWalker
{

    public npc_nyancat(int x, int y) : base(x, y) 
    {
        Layer = LAYER_TORSO;
        anim_frames = 6;
        CollisionRadius = 10;
        Health = 300;
        HealthLimit = 300;
        snd_attack = new BasicStructs.SndInfo[2];
        snd_attack[0] = new BasicStructs.SndInfo("npc_nyancat/catscream_1.wav",0.8f);
        snd_attack[1] = new BasicStructs.SndInfo("npc_nyancat/catscream_2.wav",0.8f);
        snd_sight = new BasicStructs.SndInfo[2];
        snd_sight[0] = new BasicStructs.SndInfo("npc_nyancat/cathiss_1.wav", 0.9f);
        snd_sight[1] = new BasicStructs.SndInfo("npc_nyancat/cathiss_1.wav", 0.9f);
        snd_hurt = new BasicStructs.SndInfo[3];
        snd_hurt[0] = new BasicStructs.SndInfo("npc_nyancat/amb_cat1.wav", 0.8f);
        snd_hurt[1] = new BasicStructs.SndInfo("npc_nyancat/amb_cat2.wav", 0.8f);
        snd_hurt[2] = new BasicStructs.SndInfo("npc_nyancat/amb_cat3.wav", 0.8f);
        snd_die = new BasicStructs.SndInfo[1];
        snd_die[0] = new BasicStructs.SndInfo("npc_nyancat/catticked_one.wav", 0.7f);
    }

    /// <summary>
    /// When the base returns true, any moving sound is stopped and cleared, and a 34×21 image is
    /// drawn onto Gfx.mapBack around the position.
    /// </summary>
    public override bool DealDamage(int ammount)
    {
        if (base.DealDamage(ammount))
        {
            if (MovingSound != null)
            {
                MovingSound.Stop();
                MovingSound = null;
            }
            Gfx.mapBack.DrawImage(Gfx.sprite_objects, new Rectangle(x - 17, y - 10, 34, 21), 204, 105, 34, 21, GraphicsUnit.Pixel);
            return true;
        }
        else
            return false;
    }

    private BasicStructs.SndInfo snd_loop;

    private bool MovingLast = false;
    private IrrKlang.ISound MovingSound;

    /// <summary>
    /// Runs the shared walker logic first, then stops and clears MovingSound on the frame Moving
    /// turns from true to false. MovingLast holds last frame's Moving for that test.
    /// </summary>
    public override void MoveOne(double delta)
    {
        base.MoveOne(delta);
        if (MovingLast || (!Moving))
        {
            if ((!Moving) && (MovingLast))
            {
                if (MovingSound != null)
                {
                    MovingSound.Stop();
                    MovingSound = null;
                }
            }
        }

        // A playing moving sound follows the fractional position.
        if (MovingSound!=null)
            MovingSound.Position = new IrrKlang.Vector3D((float)dx, (float)dy, 0);

        MovingLast = Moving;
    }

    public override void RenderOne()
    {
        // In debug mode the current track is drawn unless track_index is -1, as it is while a
        // visible target is being chased.
        if (Scene.devDebugMode)
            if (this.track_index != -1)
                Gfx.DrawPath(track);

        int rx, ry;


        rx = 0;
        ry = 0;

        // The second sprite row, 21 pixels down, is used for headings strictly between Fn.PIx50
        // and Fn.PIx150. The column is the whole walk frame times 34, so anim_frames 6 gives
        // columns 0 to 170.
        if ((Fn.PIx50 < dir) && (dir < Fn.PIx150))
            ry = 21;

        rx = ((int)animPlayer) * 34;

        ry += 105;


        Gfx.workfield.DrawImage(Gfx.sprite_objects, new Rectangle(Gfx.mapLeft + x - 17, Gfx.mapTop + y - 10, 34, 21), rx, ry, 34, 21, GraphicsUnit.Pixel);
    }
}
