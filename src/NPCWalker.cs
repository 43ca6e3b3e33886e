/*
 * Base behaviour for walking enemies, run once per frame through MoveOne. Each frame it takes the
 * first non-null entry of Actor.item as the target and checks whether it can be seen. It then runs
 * a small state machine held in state: chase the visible target directly, follow a shortest-path
 * track to where the target was last seen, wander tile by tile choosing forward or side openings,
 * walk a path back to start_pos, or stand idle. Every moving state splits its frame movement into
 * sub-steps of at most one pixel, keeping the fractional position in dx/dy and the integer
 * position in x/y. DealDamage adds sounds and blood, and subclasses supply stats, sound sets and
 * sprites.
 */
using System;
using System.Drawing;

public abstract class NPCWalker : NPCActor
{
    /// <summary>
    /// Tile coordinates (pixels divided by 16) of the target when it was last seen. The path built
    /// after sight is lost leads to this tile, and last_player_x is reset to -1 once that path
    /// exists.
    /// </summary>
    protected int last_player_x = -1;
    protected int last_player_y = -1;

    /// <summary>
    /// track holds the nodes being walked and track_index the node currently aimed at. Seeing the
    /// target sets the index to -1, which also turns off the debug path drawing in subclasses.
    /// </summary>
    protected int track_index = -1;
    protected Point[] track = null;

    /// <summary>
    /// Seconds until the next hit may land. It is set to 0.3 after each hit and counted down in
    /// MoveOne, and subclasses also read it to pick an attack frame.
    /// </summary>
    protected double attack_delay = 0;

    /// <summary>
    /// Sprite-sheet source coordinates of the four attack frames, filled in the constructor, and of
    /// the idle frame. anim_frames is the walk-cycle length at which animPlayer wraps.
    /// </summary>
    protected Point[] anim_attack = new Point[4];
    protected Point anim_idle = new Point(45, 0);
    protected int anim_frames = 4;
    /// <summary>
    /// Cleared at the start of every MoveOne and set only while a visible target is within reach,
    /// even when attack_delay holds back the hit itself.
    /// </summary>
    protected bool atacking = false;
    protected int anim_attack_index = 0;

    /// <summary>
    /// Current behaviour, one of the STATE_ constants below; it changes only inside MoveOne.
    /// </summary>
    protected int state = 0;
    private const int STATE_IDLE = 0;
    private const int STATE_FOLLOW_TARGET = 1;
    private const int STATE_FOLLOW_TRACK = 2;
    private const int STATE_GO_HOME = 3;
    private const int STATE_GO_RANDOM = 4;

    protected IrrKlang.ISound sound = null;
    /// <summary>
    /// Sound sets played on regaining sight, on each landed hit, when hurt, and on a hit at least
    /// equal to Health. Subclasses fill them in their constructors.
    /// </summary>
    protected BasicStructs.SndInfo[] snd_sight = null;
    protected BasicStructs.SndInfo[] snd_attack = null;
    protected BasicStructs.SndInfo[] snd_hurt = null;
    protected BasicStructs.SndInfo[] snd_die = null;
    /// <summary>
    /// Seconds during which further hurt sounds are suppressed. MoveOne counts it down and clamps
    /// it at exactly 0, which is the value DealDamage tests for.
    /// </summary>
    private double hurtSoundTimeout = 0;

    /// <summary>
    /// Which footstep is due next: 0 for the one in the middle of the walk cycle, 1 for the one
    /// near its end.
    /// </summary>
    protected int snd_step_next = 0;

    /// <summary>
    /// When the hit is at least the remaining Health, plays the death sound and leaves larger
    /// blood. Otherwise it plays a hurt sound at most once per 0.5 s timeout and leaves smaller
    /// blood. The health change and the return value come from the base class, and subclasses draw
    /// their corpse when it returns true.
    /// </summary>
    public override bool DealDamage(int ammount)
    {
        if (Health <= ammount)
        {   // die
            MakeSound(snd_die, false);
            Gfx.DrawBloodOnFloor(x, y, 2);
        }
        else
        {   //hurt
            if (hurtSoundTimeout == 0)
            {
                hurtSoundTimeout = 0.5;
                MakeSound(snd_hurt, false);
            }
            Gfx.DrawBloodOnFloor(x, y, 1);
        }
        return base.DealDamage(ammount); 
    }

    /// <summary>
    /// StepSpeed is the length of one movement sub-step in pixels. target_x and target_y take the
    /// target's fractional position whenever it is seen.
    /// </summary>
    protected double StepSpeed = 0;
    protected double target_x = 0;
    protected double target_y = 0;

    /// <summary>
    /// path_node_dist is the distance to the current node when it was chosen, and path_walked is
    /// the distance covered since; the next node is chosen once path_walked exceeds path_node_dist.
    /// path_random_walked grows while wandering, and once it is past 20 the walker heads home.
    /// </summary>
    protected double path_node_dist = 0;
    protected double path_walked = 0;
    protected double path_random_walked = 0;

    /// <summary>
    /// Openings seen at the previous wander decision. A side that is free now but was not free then
    /// counts as a newly appeared branch.
    /// </summary>
    protected bool lastWayForward = true;
    protected bool lastWayBackward = true;
    protected bool lastWayLeft = true;
    protected bool lastWayRight = true;

    public NPCWalker(int x, int y) : base(x,y) 
    {
        // Speed in pixels per second. Subclass constructors run after this one and may change it.
        MoveSpeed = 60;
        anim_attack[0] = new Point(60, 0);
        anim_attack[1] = new Point(45, 0);
        anim_attack[2] = new Point(30, 0);
        anim_attack[3] = new Point(45, 0);
    }

    public override void RenderOneHUD()
    {
        // The bar is drawn only while HealthBarTimeout, counted down in MoveOne, is positive.
        if (HealthBarTimeout > 0)
        {
            DrawHealthBar();
        }
    }

    /// <summary>
    /// Position in the walk cycle, in frames. It advances only while Moving and is reset to 0 once
    /// it reaches anim_frames.
    /// </summary>
    protected double animPlayer = 0;

    public override void MoveOne(double delta)
    {
        if (HealthBarTimeout > 0)
        {
            HealthBarTimeout -= delta;
        }

        bool seen = false;
        Actor target = null;
        int i;
        atacking = false;

        // The target is the first non-null entry of Actor.item. With none, the sight checks are
        // skipped and the walker counts as not seeing anything.
        for (i = 0; i < Actor.item_count; i++)
        {
            if (Actor.item[i] != null)
            {
                target = Actor.item[i];
                break;
            }
        }
        // vidim hrace?
        if (target != null)
        {
            int xdif = target.x - this.x;
            int ydif = target.y - this.y;
            // The distance is truncated to an integer before the range checks.
            int dist = (int)Math.Sqrt(xdif * xdif + ydif * ydif);

            // The target counts only if its Visibility is at least 20 or it is within
            // FeelDistance. It must then also be within SeeDistance, and Gfx.SweepFastWall must
            // report false between the two positions.
            if ((target.Visibility >= 20) || (dist <= FeelDistance))
            {
                if (dist <= SeeDistance)
                {
                    if (!Gfx.SweepFastWall(x, y, target.x, target.y))
                    {
                        // see_player still holds last frame's result here, so the sight sound
                        // plays only on the frame sight is regained.
                        if (!see_player)
                        {
                            MakeSound(snd_sight, false);
                        }

                        // Turns the facing straight at the target; the chase movement below walks
                        // along this heading.
                        dir = Fn.VectorAngle(new Point(xdif, ydif));

                        // attack
                        if (dist <= CollisionRadius + 8)
                        {
                            // Within CollisionRadius + 8 pixels the walker attacks. One hit of 5
                            // damage lands whenever attack_delay has run out, followed by a 0.3 s
                            // wait.
                            atacking = true;
                            if (attack_delay <= 0)
                            {
                                MakeSound(snd_attack, false);
                                target.DealDamage(5);
                                Gfx.DrawBloodOnFloor(target.x, target.y, 1);
                                attack_delay = 0.3;
                            }
                        }

                        seen = true;
                        see_player = true;
                        // Seeing the target marks the track unused and records the target's tile,
                        // so that losing sight later leads a path to the last seen spot.
                        track_index = -1;
                        last_player_x = target.x / 16;
                        last_player_y = target.y / 16;
                        target_x = target.dx;
                        target_y = target.dy;
                        state = STATE_FOLLOW_TARGET;
                    }
                }
				
            }
            
        }
        // ne (u proamtrovaheho nepritele)
        if (!seen)
        {

            see_player = false;
        }

        // Sight was lost after a chase, so a path to the last seen tile is built and followed.
        // Setting path_walked to 100 with path_node_dist 0 makes the first sub-step choose a node
        // at once. Because that choice increments track_index, node 1 is the first node aimed at.
        if ((state == STATE_FOLLOW_TARGET) && (!see_player))
        {   // prave jsem videl nepritele, ted ho ale ztracim
            track = Map.ShortestPath(x / 16, y / 16, last_player_x, last_player_y, 30);
            track_index = 0;
            path_node_dist = 0;
            path_walked = 100;
            last_player_x = -1;
            state = STATE_FOLLOW_TRACK;
        }


        // Recomputed every frame and true only in states that walk. It drives the walk animation
        // below and subclass rendering.
        Moving = false;
        switch (state)
        {
            case STATE_FOLLOW_TARGET: // 1
                {
                    Moving = true;

                    // The frame's movement is split into ceil(MoveSpeed*delta) sub-steps, so each
                    // collision test is at most one pixel from the last. Example: MoveSpeed 60 and
                    // delta 0.05 give 3 pixels in 3 steps of 1.0, while delta 0.016 gives 0.96
                    // pixels in one step.
                    double cyclemove = MoveSpeed * delta;
                    int stepcount = (int)Math.Ceiling(cyclemove);
                    StepSpeed = cyclemove / stepcount;

                    double ddx = Math.Cos(dir) * StepSpeed;
                    double ddy = Math.Sin(dir) * StepSpeed;
                    int newx = 0, newy = 0;

                    for (int t = 0; t < stepcount; t++)
                    {
                        newx = (int)(dx + ddx);
                        newy = (int)(dy + ddy);

                        // Fallbacks in order: the full move, then x only with dy snapped back to
                        // the integer y, then y only with dx snapped to x.
                        if (!CheckCollision(newx, newy, true))
                        {
                            dx += ddx;
                            dy += ddy;
                        }
                        else
                            if (!CheckCollision(newx, this.y, true))
                            {
                                dx += ddx;
                                dy = this.y;
                            }
                            else
                                if (!CheckCollision(this.x, newy, true))
                                {
                                    dx = this.x;
                                    dy += ddy;
                                }
                                else
                                {

                                    // With both axes blocked, nudges one StepSpeed along x for
                                    // headings between Fn.PIx25 and Fn.PIx75 or between Fn.PIx125
                                    // and Fn.PIx175, otherwise along y, trying the negative side
                                    // first.
                                    if ((((Fn.PIx25 <= dir) && (dir < Fn.PIx75)) || ((Fn.PIx125 <= dir) && (dir < Fn.PIx175))))
                                    {
                                        if (!CheckCollision(this.x - 1, this.y, true))
                                        {
                                            dx -= StepSpeed;
                                        }
                                        else
                                            if (!CheckCollision(this.x + 1, this.y, true))
                                            {
                                                dx += StepSpeed;
                                            }
                                    }
                                    else
                                    {
                                        if (!CheckCollision(this.x, this.y - 1, true))
                                        {
                                            dy -= StepSpeed;
                                        }
                                        else
                                            if (!CheckCollision(this.x, this.y + 1, true))
                                            {
                                                dy += StepSpeed;
                                            }
                                    }


                                }
                        // x and y follow the truncated dx and dy after each sub-step, so the next
                        // CheckCollision starts from the updated integer position.
                        this.x = (int)dx;
                        this.y = (int)dy;


                    }

                    break;
                }
            // The three path states share one loop. The step vector starts from the current dir
            // and is rebuilt whenever a new node is chosen.
            case STATE_FOLLOW_TRACK: // 2
            case STATE_GO_HOME: // 3
            case STATE_GO_RANDOM: //4
                {
                    Moving = true;

                    double cyclemove = MoveSpeed * delta;
                    int stepcount = (int)Math.Ceiling(cyclemove);
                    double ddx = Math.Cos(dir) * cyclemove / stepcount;
                    double ddy = Math.Sin(dir) * cyclemove / stepcount;


                    for (int t = 0; t < stepcount; t++)
                    {
                        // The current node has been reached or passed, so the next one is chosen.
                        if (path_walked > path_node_dist)
                        {

                            // path_random_walked grows only while wandering, and this check runs
                            // only at node boundaries, so the switch home happens at the first
                            // node reached after the total passes 20. The home path leads to
                            // start_pos's tile, and the code below immediately takes its node 1,
                            // as with the chase path.
                            if (path_random_walked > 20)
                            {
                                track = Map.ShortestPath(x / 16, y / 16, start_pos.X / 16, start_pos.Y / 16, 0);
                                track_index = 0;
                                path_node_dist = 0;
                                path_walked = 100;
                                path_random_walked = 0;
                                state = STATE_GO_HOME;
                            }


                            if ((state == STATE_FOLLOW_TRACK) || (state == STATE_GO_HOME))
                            {
                                // These locals shadow the position fields and hold the offset from
                                // this.dx/this.dy to the next node's centre. A tile's centre is
                                // tile*16+8, so tile (3,5) is aimed at pixel (56,88).
                                double dx=0, dy=0;

                                track_index++;

                                if (track_index < track.Length)
                                {
                                    dx = track[track_index].X * 16 + 8 - this.dx;
                                    dy = track[track_index].Y * 16 + 8 - this.dy;
                                }
                                else
                                {
                                    // A finished chase path turns into wandering. All previous
                                    // openings are reset to true so that no side counts as newly
                                    // opened, and the tile that Gfx.TraceByMap finds along the
                                    // snapped heading becomes the first wander target.
                                    if (state == STATE_FOLLOW_TRACK)
                                    {
                                        state = STATE_GO_RANDOM;
                                        lastWayForward = true;
                                        lastWayBackward = true;
                                        lastWayLeft = true;
                                        lastWayRight = true;

                                        path_random_walked = 0;

                                        // Snaps dir to the nearest eighth of Fn.PIx2. Example: dir
                                        // equal to 0.3 of Fn.PIx2 gives 2.4, rounded to 2, so dir
                                        // becomes 2/8 of Fn.PIx2.
                                        dir = ((int)Math.Round(dir / Fn.PIx2 * 8)) / 8.0 * Fn.PIx2;



                                        Point p = Gfx.TraceByMap(x, y, dir, 0);
                                        p.X = p.X * 16 + 8;
                                        p.Y = p.Y * 16 + 8;

                                        // The new track holds pixel points, the current position
                                        // and the traced tile's centre, unlike the tile nodes of a
                                        // shortest path.
                                        track = new Point[2];
                                        track[0] = new Point(x, y);
                                        track[1] = new Point(p.X, p.Y);
                                        dx = p.X - this.dx;
                                        dy = p.Y - this.dy;
                                    }
                                    else
                                    {
                                        // A finished home path ends in IDLE, and setting t to
                                        // stepcount ends the sub-step loop for this frame.
                                        state = STATE_IDLE;
                                        t = stepcount;
                                    }


                                }

                                // Aims at the new node. Its distance becomes the length to walk
                                // before the next choice, and the step vector is rebuilt for the
                                // new heading.
                                if (state != STATE_IDLE)
                                {
                                    path_node_dist = Math.Sqrt(dx * dx + dy * dy);
                                    path_walked = 0;
                                    dir = Fn.VectorAngle(dx, dy);
                                    StepSpeed = cyclemove / stepcount;
                                    ddx = Math.Cos(dir) * StepSpeed;
                                    ddy = Math.Sin(dir) * StepSpeed;
                                }

                            }
                            else if (state == STATE_GO_RANDOM)
                            {

                                // The heading as an octant, 0 to 7. Even values are axis
                                // directions; odd values are diagonals, which need all three
                                // neighbouring tiles to be free.
                                int octant = (int)Math.Round(dir / Fn.PIx2 * 8) % 8;

                                // The current tile; one neighbouring tile is chosen as the next
                                // target. Rounding can give 8 for headings just below a full turn,
                                // and % 8 maps that to 0.
                                int tx = x / 16;
                                int ty = y / 16;

                                bool wayForward = false;
                                bool wayBackward = false;
                                bool wayLeft = false;
                                bool wayRight = false;

                                // Forward is the neighbour in the heading's direction. For a
                                // diagonal, all three tiles around the corner must be free.
                                switch (octant)
                                {
                                    case 0:
                                        wayForward = !Map.isBlocking(tx + 1, ty);
                                        break;
                                    case 2:
                                        wayForward = !Map.isBlocking(tx, ty + 1);
                                        break;
                                    case 4:
                                        wayForward = !Map.isBlocking(tx - 1, ty);
                                        break;
                                    case 6:
                                        wayForward = !Map.isBlocking(tx, ty - 1);
                                        break;

                                    case 1:
                                        wayForward = ((!Map.isBlocking(tx + 1, ty)) && (!Map.isBlocking(tx + 1, ty + 1)) && (!Map.isBlocking(tx, ty + 1)));
                                        break;
                                    case 3:
                                        wayForward = ((!Map.isBlocking(tx, ty + 1)) && (!Map.isBlocking(tx - 1, ty + 1)) && (!Map.isBlocking(tx - 1, ty)));
                                        break;
                                    case 5:
                                        wayForward = ((!Map.isBlocking(tx - 1, ty)) && (!Map.isBlocking(tx - 1, ty - 1)) && (!Map.isBlocking(tx, ty - 1)));
                                        break;
                                    case 7:
                                        wayForward = ((!Map.isBlocking(tx, ty - 1)) && (!Map.isBlocking(tx + 1, ty - 1)) && (!Map.isBlocking(tx + 1, ty)));
                                        break;
                                }

                                // Left and right are checked only for axis headings. They stay
                                // false for diagonals, so a blocked diagonal makes the walker
                                // idle.
                                switch (octant)
                                {
                                    case 0:
                                        wayLeft = !Map.isBlocking(tx, ty - 1);
                                        wayRight = !Map.isBlocking(tx, ty + 1);
                                        break;
                                    case 2:
                                        wayLeft = !Map.isBlocking(tx + 1, ty);
                                        wayRight = !Map.isBlocking(tx - 1, ty);
                                        break;
                                    case 4:
                                        wayLeft = !Map.isBlocking(tx, ty + 1);
                                        wayRight = !Map.isBlocking(tx, ty - 1);
                                        break;
                                    case 6:
                                        wayLeft = !Map.isBlocking(tx - 1, ty);
                                        wayRight = !Map.isBlocking(tx + 1, ty);
                                        break;
                                    default:
                                        if (!wayForward) state = STATE_IDLE;
                                        break;
                                }



                                // If forward is open now and was open at the previous decision,
                                // and a side has just opened, there is a one-in-three chance to
                                // take that branch (Gfx.rnd.Next(0, 3) returns 0, 1 or 2). Only
                                // newly opened sides stay eligible, and forward is dropped.
                                if ((wayForward) && (lastWayForward) && ((wayLeft && !lastWayLeft) || (wayRight && !lastWayRight)))
                                {
                                    if (Gfx.rnd.Next(0, 3) == 0)
                                    {
                                        wayLeft = wayLeft && !lastWayLeft;
                                        wayRight = wayRight && !lastWayRight;
                                        wayForward = false;
                                    }
                                }
                                // Going forward moves the target one tile along the octant;
                                // diagonals change both coordinates.
                                if (wayForward)
                                {
                                    switch (octant)
                                    {
                                        case 0:
                                            tx++;
                                            break;
                                        case 2:
                                            ty++;
                                            break;
                                        case 4:
                                            tx--;
                                            break;
                                        case 6:
                                            ty--;
                                            break;
                                        case 1:
                                            tx++;
                                            ty++;
                                            break;
                                        case 3:
                                            tx--;
                                            ty++;
                                            break;
                                        case 5:
                                            tx--;
                                            ty--;
                                            break;
                                        case 7:
                                            tx++;
                                            ty--;
                                            break;
                                    }

                                }
                                else
                                {

                                    // When both sides are open, a coin flip keeps one of them;
                                    // when neither is open, the walker stops in IDLE.
                                    if ((wayLeft) && (wayRight))
                                    {
                                        if (Gfx.rnd.Next(0, 2) == 0)
                                        {
                                            wayRight = false;
                                        }
                                        else
                                        {
                                            wayLeft = false;
                                        }
                                    }

                                    if ((wayLeft) && (!wayRight))
                                    {
                                        switch (octant)
                                        {
                                            case 0:
                                                ty--;
                                                break;
                                            case 2:
                                                tx++;
                                                break;
                                            case 4:
                                                ty++;
                                                break;
                                            case 6:
                                                tx--;
                                                break;
                                        }
                                    }
                                    else
                                    {
                                        if ((!wayLeft) && (wayRight))
                                        {
                                            switch (octant)
                                            {
                                                case 0:
                                                    ty++;
                                                    break;
                                                case 2:
                                                    tx--;
                                                    break;
                                                case 4:
                                                    ty--;
                                                    break;
                                                case 6:
                                                    tx++;
                                                    break;
                                            }

                                        }
                                        else
                                        {
                                            state = STATE_IDLE;
                                        }

                                    }

                                }

                                // Aims at the centre of the chosen tile, in the same way as for
                                // track nodes.
                                if (state != STATE_IDLE)
                                {
                                    double dx = tx * 16 + 8 - this.dx;
                                    double dy = ty * 16 + 8 - this.dy;
                                    path_node_dist = Math.Sqrt(dx * dx + dy * dy);
                                    path_walked = 0;
                                    dir = Fn.VectorAngle(dx, dy);
                                    StepSpeed = cyclemove / stepcount;
                                    ddx = Math.Cos(dir) * StepSpeed;
                                    ddy = Math.Sin(dir) * StepSpeed;
                                }

                                // Stores this decision's openings, after the branch choice may
                                // have cleared some, so the next node can tell which side openings
                                // are new.
                                lastWayForward = wayForward;
                                lastWayBackward = wayBackward;
                                lastWayLeft = wayLeft;
                                lastWayRight = wayRight;
                            }

                        }

                        // In IDLE no sub-step is taken, and the loop only rewrites x and y from
                        // the unchanged dx and dy.
                        if (state != STATE_IDLE)
                        {
                            int newx = (int)(dx + ddx);
                            int newy = (int)(dy + ddy);

                            // A free sub-step counts toward path_walked. While wandering,
                            // path_random_walked grows by delta per sub-step, so a frame of 3
                            // sub-steps adds 3×delta.
                            if (!CheckCollision(newx, newy, true))
                            {
                                dx += ddx;
                                dy += ddy;
                                path_walked += cyclemove / stepcount;

                                if (state == STATE_GO_RANDOM)
                                {
                                    path_random_walked += delta;
                                }

                            }
                            else
                            {   // Skousli jsme screen
                                // Vezmem pismenko, kolmo na nej to zkusime
                                bool ableToSidestep = false;
                                // Blocked: nudges one StepSpeed along x for headings between
                                // Fn.PIx25 and Fn.PIx75 or between Fn.PIx125 and Fn.PIx175,
                                // otherwise along y, negative side first. Unlike the chase, there
                                // is no single-axis slide, and path_walked does not advance.
                                if ((((Fn.PIx25 <= dir) && (dir < Fn.PIx75)) || ((Fn.PIx125 <= dir) && (dir < Fn.PIx175))))
                                {
                                    if (!CheckCollision(this.x - 1, this.y, true))
                                    {
                                        dx -= StepSpeed;
                                        ableToSidestep = true;
                                    }
                                    else
                                        if (!CheckCollision(this.x + 1, this.y, true))
                                        {
                                            dx += StepSpeed;
                                            ableToSidestep = true;
                                        }
                                }
                                else
                                {
                                    if (!CheckCollision(this.x, this.y - 1, true))
                                    {
                                        dy -= StepSpeed;
                                        ableToSidestep = true;
                                    }
                                    else
                                        if (!CheckCollision(this.x, this.y + 1, true))
                                        {
                                            dy += StepSpeed;
                                            ableToSidestep = true;
                                        }
                                }
                                if (!ableToSidestep)
                                {   // novy track dava do hajzlu, zkus stary
                                    // setrveni na datem miste je zkoro stejny jako kousknutim pres prdel:D
                                    if (track_index == 1)
                                    {
                                        // When stuck while aiming at node 1, track_index drops to
                                        // -1. path_walked 10 over path_node_dist 0 forces a new
                                        // choice on the next sub-step, and its increment sets the
                                        // index to 0, so the walker heads back to the track's
                                        // first node.
                                        track_index -= 2;
                                        path_walked = 10;
                                        path_node_dist = 0;
                                    }
                                }
                            }
                        }
                        this.x = (int)dx;
                        this.y = (int)dy;
                    }
                    break;
                }
        }

        if (Moving)
        {
            // The walk cycle advances at MoveSpeed*0.12 frames per second, for example 7.2 at
            // speed 60. It restarts at 0 once it reaches anim_frames, dropping any fraction.
            animPlayer += MoveSpeed * 0.12 * delta;
            if (animPlayer >= anim_frames)
                animPlayer = 0;
        }

        // zvuk kroku
        if ((snd_step_next == 0) && (animPlayer >= 1) && (animPlayer < 3))
        {
            // Two footsteps play per cycle: one when animPlayer is in [1,3) and one once it
            // reaches 3. snd_step_next alternates, so each plays once per cycle even while the
            // walker stands still mid-cycle; Gfx.rnd.Next(1, 4) picks variant 1, 2 or 3.
            MakeSound(new BasicStructs.SndInfo("player/gen_StepMetal" + Gfx.rnd.Next(1, 4) + ".ogg", 0.6f), false);
            snd_step_next = 1;
        }
        else if ((snd_step_next == 1) && (animPlayer >= 3))
        {
            MakeSound(new BasicStructs.SndInfo("player/gen_StepMetal" + Gfx.rnd.Next(1, 4) + ".ogg", 0.6f), false);
            snd_step_next = 0;
        }

        // The countdown stops once attack_delay is at or below 0, so it can end slightly negative;
        // the hit test above uses <= 0.
        if (attack_delay > 0)
            attack_delay -= delta;

        // Clamped to exactly 0 because DealDamage plays a hurt sound only when the timeout equals
        // 0; a negative leftover would keep hurt sounds off.
        if (hurtSoundTimeout > 0)
        {
            hurtSoundTimeout -= delta;
            if (hurtSoundTimeout < 0)
                hurtSoundTimeout = 0;
        }

    }
    
}
