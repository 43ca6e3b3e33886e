/*
 * Renders a low-resolution top-down game into one fixed-size bitmap, workfield_bmp, and scales it
 * onto the window through a BufferedGraphics buffer. InitDisplay must run first: it needs
 * TargetForm, builds the square-root tables and loads fonts and sprites from textures.vpk.
 * CreateWorld must run before anything reads the map bitmaps, which are floor, wall, collision
 * mask and baked lightmap, each paired with a Graphics and a FastBitmap wrapper. Each frame,
 * RenderScene draws either the blurred menu or a game view (top-down with lights and effects, or a
 * column ray-cast view) plus the HUD, and RenderBufferToForm presents it. mapLeft and mapTop, set
 * in RenderGame, turn map pixel coordinates into screen coordinates, and the mask drives traces,
 * sweeps and blast damage.
 */
using System;
using System.IO;
using System.Windows.Forms;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Imaging;
using static Fn;
using SharpNeatLib.Maths;
using VPacKer;

public static class Gfx
{
  /// <summary>
  /// Comes from BufferedGraphicsManager.Current in InitDisplay. Scr.InitScreenBuffer allocates
  /// myBuffer from it.
  /// </summary>
  public static BufferedGraphicsContext currentContext;
  /// <summary>
  /// Off-screen buffer the size of Scr.Display. RenderBufferToForm draws the scaled frame into it
  /// and then renders it onto TargetGraphics. It is disposed and reallocated whenever the display
  /// rectangle changes.
  /// </summary>
  public static BufferedGraphics myBuffer;
  /// <summary>
  /// Graphics of the window itself. It is taken again in InitScreenBuffer so that it matches the
  /// current client size.
  /// </summary>
  private static Graphics TargetGraphics;

  /// <summary>
  /// Must be assigned before InitDisplay, because InitDisplay calls CreateGraphics on it directly.
  /// The buffer code skips drawing while it is null.
  /// </summary>
  public static Form TargetForm = null;

  /// <summary>
  /// Font sheets, title and cursor strip loaded by LoadTextures. They stay null if the archive
  /// fails to open.
  /// </summary>
  private static Bitmap bmp_main_title = null,
    font_main = null,
    font_digit = null,
    font_dos = null,
    cursor_bmp;

  public static bool cursor_visible = true;

  /// <summary>
  /// Sprite sheets and full-screen backgrounds loaded by LoadTextures. sprite_objects is also cut
  /// up by fixed source rectangles in RenderGame, DrawBloodOnFloor and the path helpers.
  /// </summary>
  public static Bitmap sprite_player,
    sprite_zombie,
    sprite_exp2,
    sprite_objects,
    bg_game_over,
    bg_game_end,
    bg_how_to_play,
    bg_how_to_play_xbox,
    bg_intro_vblogo;

  // Map

  private static Bitmap mapMask_bmp = null, mapWall_bmp = null;
  /// <summary>
  /// The screen-sized frame every render path draws into. It is created when the type is
  /// initialised with Scr.RenderW × Scr.RenderH, so later changes to those fields do not resize it.
  /// Premultiplied 32-bit ARGB matches the format RenderLightmap and Render3D lock it in, so each
  /// pixel is 4 bytes.
  /// </summary>
  public static Bitmap workfield_bmp = new Bitmap(Scr.RenderW, Scr.RenderH, PixelFormat.Format32bppPArgb);
  private static Bitmap mapBack_bmp = null;
  private static Bitmap mapLightMap_bmp = null;
  /// <summary>
  /// Per-frame light buffer. RenderGame copies the visible window of the baked lightmap into it,
  /// RenderLightmap adds dynamic lights on top and then multiplies workfield by it.
  /// RenderGameSonarLine reads brightness back from it.
  /// </summary>
  private static Bitmap wf_lightmap_bmp = new Bitmap(Scr.RenderW, Scr.RenderH, PixelFormat.Format24bppRgb);

  /// <summary>
  /// Graphics and FastBitmap fields below pair with the bitmaps above. Graphics is used for
  /// whole-image copies, and the FastBitmap wrappers for per-pixel reads and writes between
  /// LockImage and UnlockImage.
  /// </summary>
  private static Graphics mapMask = null, mapWall = null;
  public static Graphics workfield = Graphics.FromImage(workfield_bmp);
  public static Graphics mapBack = null;
  private static Graphics mapLightMap = null;
  private static Graphics wf_lightmap = Graphics.FromImage(wf_lightmap_bmp);

  /// <summary>
  /// mapMask_fast is the collision source for every trace and sweep in this class, and blasts edit
  /// it through DestroyWall.
  /// </summary>
  public static FastBitmap mapMask_fast = null;
  public static FastBitmapRGBA mapWall_fast = null;
  private static FastBitmapRGBA mapBack_fast = null;
  private static FastBitmap mapLightMap_fast = null;
  private static FastBitmapRGBA workfield_fast = new FastBitmapRGBA(workfield_bmp);
  public static FastBitmap wf_lightmap_fast = new FastBitmap(wf_lightmap_bmp);

  public static byte[] map_mask;

  /// <summary>
  /// Map size in pixels at 16 pixels per tile, set by CreateWorld and used as the bounds for every
  /// map-space pixel test.
  /// </summary>
  public static int mapBmpWidth = 0;
  public static int mapBmpHeight = 0;
  /// <summary>
  /// Offset from map to screen coordinates, set by RenderGame so the player sits at the screen
  /// centre. Example: player at (500, 300) on a 320×240 frame gives mapLeft = 160 − 500 = −340 and
  /// mapTop = 120 − 300 = −180, so map point (500, 300) lands on screen at (160, 120).
  /// </summary>
  public static int mapLeft = 0;
  public static int mapTop = 0;

  /// <summary>
  /// Selects the render path. 4 uses Render3D. 1 skips floor, walls and lighting. 0 and 2 apply the
  /// lightmap, and 2 also paints the light buffer over the frame. 3 draws the map without lighting.
  /// </summary>
  public static int devViewMode = 0;

  // Fps counter

  private static long fpsLastTick = 0;
  /// <summary>
  /// Frames counted in the current whole second. fpsLastCount holds the finished count of the
  /// previous second, which the HUD shows.
  /// </summary>
  private static int fpsCount = 0;
  private static int fpsLastCount = 0;

  // Flags

  public static bool showGame = true;
  /// <summary>
  /// 0 shows the game. 1 and 2 pick the main menu or the help screen in RenderMenu, and any other
  /// non-zero value shows only the blurred background and cursor.
  /// </summary>
  public static int showMenu = 0;
  public static bool showInventory = false;
  /// <summary>
  /// Chooses the debug page drawn by RenderGameHud (1 to 5). 0 shows the HUD message instead.
  /// </summary>
  public static int showDebug = 0;
  public static bool captureScreen = false;

  public static bool fxNightvision = false;
  public static bool fxSonar = false;

  private static ImprovedNoise perlin = new ImprovedNoise();

  public static Random rnd = new Random();
  public static FastRandom rndfst = new FastRandom();

  /// <summary>
  /// Lookup tables for every integer 0 to 255 × 255. sqrt_table holds the truncated root, and
  /// sqrt_table_x255 holds the truncated root × 255. RenderLightmap indexes them with radius² − y²
  /// and x² + y², so a light radius above 255 would index past the end.
  /// </summary>
  public static int[] sqrt_table = new int[255 * 255 + 1];
  public static int[] sqrt_table_x255 = new int[255 * 255 + 1];
  public static Color no_wall_color = Color.FromArgb(0, 0, 0, 0);

  private static BenchmarkStopwatch pathfind = new BenchmarkStopwatch();

  /// <summary>
  /// Tick count taken at the start of each RenderScene call. Dividing it by 10,000,000 gives whole
  /// seconds for the fps counter.
  /// </summary>
  private static long render_start = 0;
  private static int random_noise = 0;
  /// <summary>
  /// Current sonar sweep radius in pixels. RenderGameSonar grows it by 10 per frame up to 120, and
  /// RenderGame resets it to 0 whenever sonar is off, so switching sonar on restarts the sweep.
  /// </summary>
  private static int sonar_radius = 0;
  /// <summary>
  /// Projection distance for Render3D. A column's ray angle is asin(offset / √(offset² +
  /// viewDist²)), and the wall half-height is viewDist divided by the corrected distance, halved.
  /// </summary>
  public static int viewDist = 250;

  public static void InitDisplay()
  {
    // The buffer context must exist before Scr.InitScreenBuffer allocates from it just below.
    currentContext = BufferedGraphicsManager.Current;
    // The window graphics use nearest-neighbour, source-copy settings so that scaling the frame up
    // keeps hard pixel edges and does no blending.
    TargetGraphics = TargetForm.CreateGraphics();
    TargetGraphics.SmoothingMode = SmoothingMode.None;
    TargetGraphics.InterpolationMode = InterpolationMode.NearestNeighbor;
    TargetGraphics.CompositingMode = CompositingMode.SourceCopy;
    TargetGraphics.CompositingQuality = CompositingQuality.HighSpeed;
    // false, because no earlier buffer exists to dispose yet.
    Scr.InitScreenBuffer(false);

    workfield.SmoothingMode = SmoothingMode.None;
    workfield.InterpolationMode = InterpolationMode.NearestNeighbor;
    workfield.CompositingQuality = CompositingQuality.HighSpeed;

    // Fills both square-root tables once. Example: i = 50 gives sqrt_table 7 and sqrt_table_x255
    // (int)(7.071 × 255) = 1803.
    for (int i = 0; i < 255 * 255 + 1; i++)
    {
      sqrt_table[i] = (int)Math.Sqrt(i);
      sqrt_table_x255[i] = (int)(Math.Sqrt(i) * 255);
    }

    // Runs last. It can set Scene.KillApp, and callers are expected to check that flag.
    LoadTextures();
  }

  /// <summary>
  /// Reads every font, sprite and wall-tile texture from the textures.vpk archive. Fonts and
  /// sprites are left in their fields as plain bitmaps; the two wall tiles also get FastBitmap
  /// wrappers for Render3D.
  /// </summary>
  static void LoadTextures()
  {
    VpkReader res = new VpkReader();
    // If the archive cannot be opened, the app is flagged to quit and every texture field stays
    // null.
    if (!res.Open(Scene.AppPath + "textures.vpk", new byte[32]))
    {
      MessageBox.Show("'textures.vpk' is missing! Please reinstall the game", "Critical error", MessageBoxButtons.OK, MessageBoxIcon.Error);
      Scene.KillApp = true;
      return;
    }
    // Any read failure shows the exception text, asks the application to exit, flags KillApp and
    // closes the archive before returning. In that case the digit recolouring below is skipped.
    try
    {
      bmp_main_title = res.ReadBitmap("main_title.png");
      font_main = res.ReadBitmap("font_main.png");
      font_digit = res.ReadBitmap("font_digit3.png");
      font_dos = res.ReadBitmap("font_dos_ascii_white.png");
      cursor_bmp = res.ReadBitmap("cursor.png");
      sprite_zombie = res.ReadBitmap("sprite_zombie.png");
      sprite_player = res.ReadBitmap("sprite_player.png");
      sprite_exp2 = res.ReadBitmap("sprite_exp2_32_bright.png");
      sprite_objects = res.ReadBitmap("sprite_objects.png");
      bg_game_over = res.ReadBitmap("scared_320.png");
      bg_game_end = res.ReadBitmap("hail_to_the_king_baby.png");
      bg_how_to_play = res.ReadBitmap("how_to_play.png");
      bg_how_to_play_xbox = res.ReadBitmap("how_to_play_xbox.png");
      bg_intro_vblogo = res.ReadBitmap("vb_logo_320.png");
      mapWallTile1_bmp = res.ReadBitmap("wall16_01.png");
      mapWallTile1_fast = new FastBitmap(mapWallTile1_bmp);
      mapWallTile2_bmp = res.ReadBitmap("wall16_02.png");
      mapWallTile2_fast = new FastBitmap(mapWallTile2_bmp);
    }
    catch (SystemException e)
    {
      MessageBox.Show(e.ToString(), "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
      Application.Exit();
      Scene.KillApp = true;
      res.Close();
      return;
    }
    res.Close();

    // Turns the white digit glyphs red once at load time, so DrawDigit needs no tinting per frame.
    ReplaceColor(font_digit, Color.FromArgb(255, 255, 255, 255), Color.FromArgb(255, 220, 0, 0));
  }

  /// <summary>
  /// Allocates the four map-sized bitmaps for the current Map, wraps them, and fills them from the
  /// map's floor, wall, mask and lightmap PNG files. It must run after Map.Width, Map.Height and
  /// Map.FileName are set. loadTime is added to the loading-progress total when it finishes.
  /// </summary>
  public static void CreateWorld(int loadTime)
  {
    Map.LoadingStatus = "Initializing graphics";

        // 16 pixels per tile. Example: a 100 × 60 tile map gives a 1600 × 960 pixel bitmap set.
        mapBmpWidth = Map.Width * 16;
        mapBmpHeight = Map.Height * 16;

        string mapPrefix = Scene.AppPath + "maps/" + Map.FileName + "_";

        // Floor and walls carry alpha so walls can be drawn over the floor and blasted to
        // transparency. The mask and lightmap are plain 24-bit RGB.
        mapBack_bmp = new Bitmap(mapBmpWidth, mapBmpHeight, PixelFormat.Format32bppPArgb);
        mapWall_bmp = new Bitmap(mapBmpWidth, mapBmpHeight, PixelFormat.Format32bppPArgb);
        mapMask_bmp = new Bitmap(mapBmpWidth, mapBmpHeight, PixelFormat.Format24bppRgb);
        mapLightMap_bmp = new Bitmap(mapBmpWidth, mapBmpHeight, PixelFormat.Format24bppRgb);
        mapBack = Graphics.FromImage(mapBack_bmp);
        mapWall = Graphics.FromImage(mapWall_bmp);
        mapMask = Graphics.FromImage(mapMask_bmp);
        mapLightMap = Graphics.FromImage(mapLightMap_bmp);
        mapBack_fast = new FastBitmapRGBA(mapBack_bmp);
        mapWall_fast = new FastBitmapRGBA(mapWall_bmp);
        mapMask_fast = new FastBitmap(mapMask_bmp);
        mapLightMap_fast = new FastBitmap(mapLightMap_bmp);

        // Each file is drawn into an already created bitmap rather than used directly, so every
        // map layer keeps the pixel format chosen above.
        LoadBitmap(mapBack, mapPrefix + "floor.png");
        LoadBitmap(mapWall, mapPrefix + "wall.png");
        LoadBitmap(mapMask, mapPrefix + "mask.png");
        LoadBitmap(mapLightMap, mapPrefix + "lightmap.png");

        // Added only after all four layers load. An exception from a missing file escapes before
        // the progress is updated.
        Map.LoadingPercentSoFar += loadTime;
  }

  /// <summary>
  /// Copies the top-left map-sized area of an image file onto a target surface at the same
  /// position. A larger file is cropped; a smaller one leaves the rest of the target as it was.
  /// </summary>
  static void LoadBitmap(Graphics target, string path)
  {
    Bitmap temp = new Bitmap(path);
    Rectangle sce_rect = new Rectangle(0, 0, mapBmpWidth, mapBmpHeight);
    // The same rectangle serves as source and destination, so pixels copy 1:1 with no scaling.
    target.DrawImage(temp, sce_rect, sce_rect, GraphicsUnit.Pixel);
    temp.Dispose();
  }

  /// <summary>
  /// Swaps one exact colour for another across a whole bitmap using GetPixel and SetPixel. It is
  /// slow, so it suits one-time work at load.
  /// </summary>
  static void ReplaceColor(Bitmap bmp, Color cOld, Color cNew)
  {
    for (int x = 0; x < bmp.Width; x++)
    {
      for (int y = 0; y < bmp.Height; y++)
      {
        if (bmp.GetPixel(x, y) == cOld)
        {
          bmp.SetPixel(x, y, cNew);
        }
      }
    }
  }

  /* RENDERING */

  public static void RenderScene()
  {
    // Also serves as the clock for the fps counter below.
    render_start = DateTime.Now.Ticks;

    // The menu replaces the whole game frame, including the HUD.
    if (showMenu != 0)
    {
      RenderMenu();
    }
    else
    {
      // Laser sight and collision boxes are drawn after the world and before the HUD, so the HUD
      // covers them.
      if (devViewMode == 4) Render3D();
      else RenderGame();
      if (Scene.useJoystick)
      {
        RenderJoystickLaserSight();
      }
      if (Scene.devCollisionBox)
      {
        RenderActorCollisionBoxHUD();
      }
      RenderGameHud();
    }

    // calculate fps

    long curTick = render_start / 10000000;
    // When the whole-second value changes, the finished second's count is published and counting
    // restarts at 1 for this frame. Example: 58 frames in second 100 give fpsLastCount = 58 on the
    // first frame of second 101.
    if (curTick > fpsLastTick)
    {
      fpsLastTick = curTick;
      fpsLastCount = fpsCount;
      fpsCount = 1;
    }
    else fpsCount++;
  }

  /// <summary>
  /// Draws the aiming line for night-vision and sonar modes. RenderGame draws the plain red sight
  /// when neither is on, and the inventory hides both.
  /// </summary>
  private static void RenderJoystickLaserSight()
  {
    if (!showInventory)
    {
      int startX = 0, startY = 0;
      // Muzzle position: the gun offset is rotated by the player's direction, GunOffset.x along
      // Dir and GunOffset.y along Dir + PIx50, then added to the player's map position.
      if (fxNightvision || fxSonar)
      {
        startX = Scene.player.x + (int)(Math.Cos(Scene.player.Dir) * Scene.player.GunOffset.x + Math.Cos(Scene.player.Dir + PIx50) * Scene.player.GunOffset.y);
        startY = Scene.player.y + (int)(Math.Sin(Scene.player.Dir) * Scene.player.GunOffset.x + Math.Sin(Scene.player.Dir + PIx50) * Scene.player.GunOffset.y);
      }
      if (fxNightvision)
      {
        // Night vision gets a faint green line that runs to the first wall or map edge.
        Point endPoint = Trace(startX, startY, Scene.player.Dir);
        using (Pen sight = new Pen(Color.FromArgb(60, 85, 255, 85)))
          workfield.DrawLine(sight, mapLeft + startX, mapTop + startY, mapLeft + endPoint.X, mapTop + endPoint.Y);
      }
      else if (fxSonar)
      {
        // Sonar gets a fixed 100-pixel line drawn pixel by pixel. It fades with distance and stops
        // at walls.
        int endpoint_x = startX + (int)(Math.Cos(Scene.player.Dir) * 100);
        int endpoint_y = startY + (int)(Math.Sin(Scene.player.Dir) * 100);
        workfield_fast.LockImage();
        DrawFadingLineFast(startX, startY, endpoint_x, endpoint_y);
        workfield_fast.UnlockImage();
      }
    }
  }

  /// <summary>
  /// Draws a red line from a towards b on the locked workfield. Each pixel adds red in proportion
  /// to its closeness to the player, and the line ends early at the first wall, map edge or screen
  /// edge. The caller must lock workfield_fast first.
  /// </summary>
  private static void DrawFadingLineFast(int aX, int aY, int bX, int bY)
  {
    if (aX == bX && aY == bY)
    {
      return;
    }

    int maxLoop = 0;
    double scaleX = 0;
    double scaleY = 0;

    int tempX = 0;
    int tempY = 0;

    //コイツは描くか?
    bool isDraw = true;
    // Starts at 1, so the start pixel itself is never drawn.
    int index = 1;

    //増減値
    int w = bX - aX;
    if (w < 0) w = -w;
    int h = bY - aY;
    if (h < 0) h = -h;
    // The longer axis advances one pixel per step and the other advances by a fraction. Example:
    // (0,0) to (10,4) gives maxLoop 10 with steps of (1, 0.4), so step 5 lands on (5, 2).
    if (w > h)
    {
      maxLoop = w;
      scaleX = (bX - aX > 0 ? 1 : -1);
      scaleY = (double)(bY - aY) / maxLoop;
    }
    else
    {
      maxLoop = h;
      scaleX = (double)(bX - aX) / maxLoop;
      scaleY = (bY - aY > 0 ? 1 : -1);
    }

    // Setting index to maxLoop ends the loop after the following increment. Every stop condition
    // below uses this.
    while (isDraw)
    {
      tempX = (int)(aX + scaleX * index);
      tempY = (int)(aY + scaleY * index);
      if (0 <= tempX && tempX < mapBmpWidth && 0 <= tempY && tempY < mapBmpHeight)
      {
        // Open pixels are drawn. A mask wall ends the line, so the sight does not pass through
        // walls.
        if (!mapMask_fast.isMaskBlocking(tempX, tempY))
        {
          if (0 <= mapLeft + tempX && 0 <= mapTop + tempY && mapLeft + tempX < Scr.RenderW && mapTop + tempY < Scr.RenderH)
          {
            int dx = Scene.player.x - tempX;
            int dy = Scene.player.y - tempY;
            int dist = dx * dx + dy * dy;
            tempX = mapLeft + tempX;
            tempY = mapTop + tempY;
            // Only pixels within 100 px of the player add colour: red = 128 × (100 − d) / 100.
            // Example: d = 25 gives 75 and then 96. Pixels farther away are skipped but do not
            // stop the line.
            if (dist < 100 * 100)
            {
              dist = 100 - (int)Math.Sqrt(dist);
              int brg = 128 * dist / 100;
              workfield_fast.AddPixelRGB(tempX, tempY, brg, 0, 0);
            }
          }
          else
          {
            index = maxLoop;
          }
        }
        else
        {
          index = maxLoop;
        }
      }
      else
      {
        index = maxLoop;
      }
      index++;
      isDraw = index <= maxLoop;
    }
  }

  /// <summary>
  /// Builds the top-down frame. It copies the player-centred window of the floor, wall and lightmap
  /// layers, sets mapLeft and mapTop, draws the sight line, decorations, projectiles, actors and
  /// sprites, then applies lighting, the lightmap overlay and sonar according to devViewMode and
  /// the effect flags.
  /// </summary>
  public static void RenderGame()
  {
    workfield.Clear(Color.Black);

    // Source window of the map layers, centred on the player. Parts that fall outside the map
    // bitmaps are not drawn, which leaves the cleared black.
    Rectangle rectSource = new Rectangle(
      Scene.player.x - Scr.RenderW / 2,
      Scene.player.y - Scr.RenderH / 2,
      Scr.RenderW,
      Scr.RenderH);

    // The floor is drawn before the walls, so transparent wall pixels show the floor underneath.
    if (devViewMode != 1)
    {
      workfield.DrawImage(mapBack_bmp, Scr.Render, rectSource, GraphicsUnit.Pixel);
      workfield.DrawImage(mapWall_bmp, Scr.Render, rectSource, GraphicsUnit.Pixel);
    }
    // The light buffer is refreshed only in the modes that call RenderLightmap below.
    if (devViewMode == 0 || devViewMode == 2)
    {
      wf_lightmap.DrawImage(mapLightMap_bmp, Scr.Render, rectSource, GraphicsUnit.Pixel);
    }

    // The light buffer stays locked through the entity passes and is unlocked before
    // RenderLightmap, which takes its own LockBits on the same bitmap.
    wf_lightmap_fast.LockImage();
    // Set here, before any map-space drawing in this frame, because everything after it converts
    // map coordinates to the screen with these offsets.
    mapLeft = Scr.RenderW / 2 - Scene.player.x;
    mapTop = Scr.RenderH / 2 - Scene.player.y;

    /// JOYSTICK ///
    if (Scene.useJoystick && !fxNightvision && !fxSonar && !showInventory)
    {
      int startX = Scene.player.x + (int)(Math.Cos(Scene.player.Dir) * Scene.player.GunOffset.x + Math.Cos(Scene.player.Dir + PIx50) * Scene.player.GunOffset.y);
      int startY = Scene.player.y + (int)(Math.Sin(Scene.player.Dir) * Scene.player.GunOffset.x + Math.Sin(Scene.player.Dir + PIx50) * Scene.player.GunOffset.y);
      Point endPoint = Trace(startX, startY, Scene.player.Dir);
      using (Pen sight = new Pen(Color.FromArgb(100, 255, 0, 0)))
        workfield.DrawLine(sight, mapLeft + startX, mapTop + startY, mapLeft + endPoint.X, mapTop + endPoint.Y);
    }

    //oszlopok
    workfield.DrawImage(sprite_objects, new Rectangle(656 + mapLeft, 80 + mapTop, 60, 45), new Rectangle(105, 45, 60, 45), GraphicsUnit.Pixel);
    workfield.DrawImage(sprite_objects, new Rectangle(624 + mapLeft, 304 + mapTop, 15, 15), new Rectangle(75, 30, 15, 15), GraphicsUnit.Pixel);
    workfield.DrawImage(sprite_objects, new Rectangle(624 + mapLeft, 336 + mapTop, 15, 15), new Rectangle(75, 30, 15, 15), GraphicsUnit.Pixel);
    workfield.DrawImage(sprite_objects, new Rectangle(624 + mapLeft, 368 + mapTop, 15, 15), new Rectangle(75, 30, 15, 15), GraphicsUnit.Pixel);
    workfield.DrawImage(sprite_objects, new Rectangle(784 + mapLeft, 304 + mapTop, 15, 15), new Rectangle(45, 30, 15, 15), GraphicsUnit.Pixel);
    workfield.DrawImage(sprite_objects, new Rectangle(784 + mapLeft, 336 + mapTop, 15, 15), new Rectangle(45, 30, 15, 15), GraphicsUnit.Pixel);
    workfield.DrawImage(sprite_objects, new Rectangle(784 + mapLeft, 368 + mapTop, 15, 15), new Rectangle(45, 30, 15, 15), GraphicsUnit.Pixel);

    // Entities are drawn after the first map-fixed decorations and before the three below. Those
    // three decorations therefore sit on top of actors and sprites. Actor layers go floor, feet,
    // torso, ceiling, so higher layers cover lower ones.
    Projectile.Render();
    Actor.Render(Actor.LAYER_FLOOR);
    Actor.Render(Actor.LAYER_FEET);
    Actor.Render(Actor.LAYER_TORSO);
    Actor.Render(Actor.LAYER_CEILING);
    Sprite.Render();

    //fak
    workfield.DrawImage(sprite_objects, new Rectangle(96 + mapLeft, 130 + mapTop, 15, 45), new Rectangle(45, 45, 15, 45), GraphicsUnit.Pixel);
    workfield.DrawImage(sprite_objects, new Rectangle(0 + mapLeft, 64 + mapTop, 15, 45), new Rectangle(60, 45, 15, 45), GraphicsUnit.Pixel);
    workfield.DrawImage(sprite_objects, new Rectangle(192 + mapLeft, 64 + mapTop, 15, 45), new Rectangle(60, 45, 15, 45), GraphicsUnit.Pixel);

    // Must happen before RenderLightmap, which locks the same bitmap again.
    wf_lightmap_fast.UnlockImage();

    // Lighting multiplies the already drawn scene, so it has to come after all world drawing.
    if (devViewMode == 2 || devViewMode == 0)
    {
            RenderLightmap();
    }

    // Debug overlay: the light buffer drawn over the lit scene.
    if (devViewMode == 2)
    {
      workfield.DrawImage(wf_lightmap_bmp, Scr.Render, Scr.Render, GraphicsUnit.Pixel);
    }

    // Sonar is drawn on top of the lit frame. Turning it off resets the sweep so the next
    // activation starts from radius 0.
    if (fxSonar)
    {
      RenderGameSonar();
    }
    else
    {
      sonar_radius = 0;
    }
  }

  /// <summary>
  /// Debug view of active lights. It draws a red dot with a black ring at each light's screen
  /// position and a circle of its radius in the light's colour. Nothing calls it in the code shown
  /// here.
  /// </summary>
  private static void RenderLightDebugHUD()
  {
    Light l;
    int listed = 0;
    // Scans slots up to Light.Count but stops once it has visited CountActive enabled lights, so
    // trailing empty slots are not scanned.
    for (int i = 0, max = Light.Count, maxLoop = Light.CountActive; i < max && listed != maxLoop; i++)
    {
      l = Light.item[i];
      if (l.enabled)
      {
        int x = l.x + mapLeft;
        int y = l.y + mapTop;
        // The dot is drawn only one pixel inside the screen edge, so its eight neighbours stay in
        // bounds for SetPixel. The ellipse is drawn regardless and clipped by GDI+.
        if (0 < x && x < Scr.RenderW - 1 && 0 < y && y < Scr.RenderH - 1)
        {
          workfield_bmp.SetPixel(x, y, Color.Red);
          workfield_bmp.SetPixel(x + 1, y + 1, Color.Black);
          workfield_bmp.SetPixel(x + 1, y - 1, Color.Black);
          workfield_bmp.SetPixel(x - 1, y + 1, Color.Black);
          workfield_bmp.SetPixel(x - 1, y - 1, Color.Black);
          workfield_bmp.SetPixel(x + 1, y, Color.Black);
          workfield_bmp.SetPixel(x - 1, y, Color.Black);
          workfield_bmp.SetPixel(x, y + 1, Color.Black);
          workfield_bmp.SetPixel(x, y - 1, Color.Black);
        }
        using (Pen pen = new Pen(Color.FromArgb(l.r, l.g, l.b))) workfield.DrawEllipse(pen, new Rectangle(x - l.radius, y - l.radius, l.radius * 2, l.radius * 2));
        listed++;
      }
    }
  }

  /// <summary>
  /// Outlines each live actor's collision radius as a translucent magenta square around its map
  /// position. Iteration stops after CountActive non-null slots.
  /// </summary>
  private static void RenderActorCollisionBoxHUD()
  {
    Actor t;
    int listed = 0;
    // Same early-exit slot scan as the light list, counting non-null actors.
    for (int i = 0, max = Actor.Count, maxLoop = Actor.CountActive; i < max && listed != maxLoop; i++)
    {
      t = Actor.item[i];
      if (t != null)
      {
        int x = t.x + mapLeft;
        int y = t.y + mapTop;
        using (Pen pen = new Pen(Color.FromArgb(50, 255, 0, 255), 1)) workfield.DrawRectangle(pen, new Rectangle(x - t.CollisionRadius, y - t.CollisionRadius, t.CollisionRadius * 2, t.CollisionRadius * 2));
        listed++;
      }
    }
  }

  /// <summary>
  /// Applies lighting to workfield in three passes. Dynamic lights are added into the light buffer,
  /// unless Tab is held. Each scene pixel is then multiplied by its light value, with night-vision
  /// or grey-blend variants. Finally purple noise is sprinkled near one map point. Both bitmaps are
  /// locked directly here, so neither may be locked elsewhere when this is called.
  /// </summary>
  private static unsafe void RenderLightmap()
  {
    if (Scene.devBenchmark)
    {
      Scene.benchmarkRenderLight.Start();
    }

    int stride_lightmap = 0;
    BitmapData bmpData_lightmap = null;
    byte* ptr_lightmap = null;
    FastBitmapRGBA.PixelData* photo_lightmap = null;

    // Row stride in bytes for a 4-byte pixel, rounded up to a multiple of 4. At 320 wide that is
    // 1280.
    Rectangle rect = new Rectangle(Point.Empty, wf_lightmap_bmp.Size);
    stride_lightmap = rect.Width * sizeof(FastBitmapRGBA.PixelData);
    if ((stride_lightmap % 4) != 0)
    {
      stride_lightmap = 4 * (stride_lightmap / 4 + 1);
    }
    // The 24-bit light buffer is locked as 32-bit PArgb, so GDI+ converts it. Every pixel is then
    // 4 bytes, and the code's x × 4 offsets hold for both buffers.
    bmpData_lightmap = wf_lightmap_bmp.LockBits(rect, ImageLockMode.ReadWrite, PixelFormat.Format32bppPArgb);
    ptr_lightmap = (byte*)bmpData_lightmap.Scan0.ToPointer();

    int stride_render = 0;
    BitmapData bmpData_render = null;
    byte* ptr_render = null;
    FastBitmapRGBA.PixelData* photo_render = null;

    rect = new Rectangle(Point.Empty, workfield_bmp.Size);
    stride_render = rect.Width * sizeof(FastBitmapRGBA.PixelData);
    if ((stride_render % 4) != 0)
    {
      stride_render = 4 * (stride_render / 4 + 1);
    }
    bmpData_render = workfield_bmp.LockBits(rect, ImageLockMode.ReadWrite, PixelFormat.Format32bppPArgb);
    ptr_render = (byte*)bmpData_render.Scan0.ToPointer();

    // Holding Tab skips dynamic lights, leaving only the baked lightmap.
    if (!Input.Key.KeyState[(int)Microsoft.DirectX.DirectInput.Key.Tab])
    {
      Light light;
      int light_sx = 0,
        light_sy = 0;
      int light_r = 0, light_g = 0, light_b = 0, light_radius = 0;
      int lumen = 0;
      int listed = 0;
      // Scans slots up to Count and stops after CountActive counted lights. Only enabled lights
      // with a non-zero radius are counted.
      for (int i = 0, max = Light.Count, maxLoop = Light.CountActive; i < max && listed != maxLoop; i++)
      {
        light = Light.item[i];
        if (light.enabled && light.radius != 0)
        {
          light_sx = mapLeft + light.x;
          light_sy = mapTop + light.y;
          light_radius = light.radius;
          // Lights whose bounding square lies fully off screen are skipped, but they are still
          // counted.
          if (0 <= light_sx + light_radius &&
            light_sx - light_radius < Scr.RenderW &&
            0 <= light_sy + light_radius &&
            light_sy - light_radius < Scr.RenderH)
          {
            light_r = light.r;
            light_g = light.g;
            light_b = light.b;
            int radius2 = light_radius * light_radius;
            int start = -light_radius, end = light_radius, right = 0, ySquared = 0, falloff = 0;
            // Clips the row range to the screen. Example: light_sy = 5 and radius 20 start at row
            // offset −5 instead of −20.
            if (light_sy + start < 0) start = -light_sy;
            if (light_sy + end >= Scr.RenderH) end = Scr.RenderH - 1 - light_sy;
            for (int in_y = start; in_y <= end; in_y++)
            {
              ySquared = in_y * in_y;
              // Half-width of the disc at this row. Example: radius 10 and in_y = 6 give √64 = 8,
              // so columns −8..8.
              right = sqrt_table[radius2 - ySquared];
              start = -right;
              // The column range is clipped the same way per row. start is reused here as the left
              // edge of the row.
              if (light_sx + start < 0) start = -light_sx;
              if (light_sx + right >= Scr.RenderW) right = Scr.RenderW - 1 - light_sx;
              // Points at the row's first pixel in the light buffer. Each step of the inner loop
              // moves one pixel right.
              photo_lightmap = (FastBitmapRGBA.PixelData*)
                (ptr_lightmap + (light_sy + in_y) * stride_lightmap + (light_sx + start) * 4);
              for (int in_x = start; in_x <= right; in_x++)
              {
                // Falloff is 255 at the light centre and about 0 at the rim. sqrt_table_x255 holds
                // 255 × distance, so dividing by the radius gives 255 × distance / radius.
                // Example: radius 100 and distance 50 give 12750 / 100 = 127, so falloff = 128.
                falloff = 255 - sqrt_table_x255[in_x * in_x + ySquared] / light_radius;
                // Light is added, not blended, so overlapping lights sum. Each channel is scaled
                // by falloff/256 and clamped at 255 so the byte cannot wrap around.
                lumen = (*photo_lightmap).blue + (light_b * falloff >> 8);
                if (lumen > 255)
                {
                  (*photo_lightmap).blue = 255;
                }
                else
                {
                  (*photo_lightmap).blue = (byte)lumen;
                }
                lumen = (*photo_lightmap).green + (light_g * falloff >> 8);
                if (lumen > 255)
                {
                  (*photo_lightmap).green = 255;
                }
                else
                {
                  (*photo_lightmap).green = (byte)lumen;
                }
                lumen = (*photo_lightmap).red + (light_r * falloff >> 8);
                if (lumen > 255)
                {
                  (*photo_lightmap).red = 255;
                }
                else
                {
                  (*photo_lightmap).red = (byte)lumen;
                }
                photo_lightmap++;
              }
            }
          }
          listed++;
        }
      }
    }

    if (Scene.devBenchmark)
    {
      Scene.benchmarkRenderLight.End();
    }
    if (Scene.devBenchmark)
    {
      Scene.benchmarkApplyEffects.Start();
    }

    // Weight from the player's distance to the fixed map point (1360, 80): 1 on the point, falling
    // linearly to 0 at 16 px or more. Example: 8 px away gives 0.5, so greyWeight is 115,
    // colourWeight is 140 and 150 noise pixels are drawn.
    int max_radius = 16;
    int tdx = Scene.player.x - 1360, tdy = Scene.player.y - 80;
    double dist = Math.Sqrt(tdx * tdx + tdy * tdy);
    dist = dist < max_radius ? 1 - dist / max_radius : 0;

    // Both buffers are screen-sized with 4-byte pixels, so a single pixel count and parallel
    // pointer increments line them up.
    int totalPixels = Scr.RenderW * Scr.RenderH;
    photo_render = (FastBitmapRGBA.PixelData*)ptr_render;
    photo_lightmap = (FastBitmapRGBA.PixelData*)ptr_lightmap;

    // This is the grey-blend weight in the 0..230 range, and colourWeight is its complement. At full
    // strength 230 of 255 parts go to the grey average and 25 keep the lit colour.
    int greyWeight = (int)(dist * 230);
    int colourWeight = 255 - greyWeight;
    // Night vision ignores the light colour in favour of overall brightness and paints green with
    // red and blue at a quarter. Unlit black pixels get random noise between 54 and 74.
    if (fxNightvision)
    {
      int grey;
      int brightness = 0;
      for (int i = 0; i != totalPixels; i++)
      {
        grey = ((*photo_render).red + (*photo_render).green + (*photo_render).blue) / 3;
        if (grey == 0)
        {
          brightness = 54 + rndfst.Next(21);
          if (brightness > 255) brightness = 255;
        }
        else
        {
          // Brightness is (grey + 255) × (light sum + 128) / 512, minus 10, plus random 0..20,
          // clamped at 255. Example: grey 40 with an unlit pixel gives 295 × 128 / 512 = 73, so
          // 63..83. The smallest possible result is 54, so it cannot go negative.
          int lightSum = (*photo_lightmap).red + (*photo_lightmap).green + (*photo_lightmap).blue + 128;
          brightness = ((grey + 255) * lightSum / 512) - 10 + rndfst.Next(21);
          if (brightness > 255) brightness = 255;
        }
        (*photo_render).red = (byte)(brightness >> 2);
        (*photo_render).green = (byte)(brightness);
        (*photo_render).blue = (byte)(brightness >> 2);
        photo_render++;
        photo_lightmap++;
      }
    }
    else if (greyWeight == 0)
    {
      // Plain lighting: each channel is scaled by light / 256. Example: scene 200 with light 128
      // gives 100. A full 255 light keeps about 99.6 % of the colour.
      for (int i = 0; i != totalPixels; i++)
      {
        (*photo_render).red = (byte)(((*photo_render).red * (*photo_lightmap).red) >> 8);
        (*photo_render).green = (byte)(((*photo_render).green * (*photo_lightmap).green) >> 8);
        (*photo_render).blue = (byte)(((*photo_render).blue * (*photo_lightmap).blue) >> 8);
        photo_render++;
        photo_lightmap++;
      }
      random_noise++;
    }
    else
    {
      int tmp_r, tmp_g, tmp_b;
      int overflow;

      // Grey blend: the lit colour keeps colourWeight / 256 and adds the lit average × greyWeight
      // / 256. Both weights sum to 255, so the result stays within a byte.
      for (int i = 0; i != totalPixels; i++)
      {
        tmp_r = ((*photo_render).red * (*photo_lightmap).red) >> 8;
        tmp_g = ((*photo_render).green * (*photo_lightmap).green) >> 8;
        tmp_b = ((*photo_render).blue * (*photo_lightmap).blue) >> 8;

        // The sum divided by 768 is the average of the three channels divided by 256, times
        // greyWeight.
        overflow = ((tmp_r + tmp_g + tmp_b) * greyWeight) / 768;
        (*photo_render).red = (byte)((tmp_r * colourWeight) / 256 + overflow);

        (*photo_render).green = (byte)((tmp_g * colourWeight) / 256 + overflow);

        (*photo_render).blue = (byte)((tmp_b * colourWeight) / 256 + overflow);

        photo_render++;
        photo_lightmap++;
      }
    }

    // The noise count scales with the same distance weight, so it is zero away from the point.
    int noiseCount = (int)(dist * 300);
    int[] purple = new int[] { 120, 82, 178 };
    for (int n = 0; n < noiseCount; n++)
    {
      int noiseX = rndfst.Next(Scr.RenderW);
      int noiseY = rndfst.Next(0, Scr.RenderH);
      int channel = rndfst.Next(3);
      // ptr_lightmap is reused as a scratch pointer into the render buffer. The light stride
      // equals the render stride because both buffers share width and pixel size. One channel byte
      // gets the matching purple entry added, clamped at 255.
      ptr_lightmap = ptr_render + noiseY * stride_lightmap + noiseX * 4 + channel;
      int value = *ptr_lightmap + purple[channel];
      if (value > 255)
      {
        value = 255;
      }
      *ptr_lightmap = (byte)value;
    }

    // Both bitmaps are unlocked here, so later GDI+ drawing can use them again.
    wf_lightmap_bmp.UnlockBits(bmpData_lightmap);
    bmpData_lightmap = null;
    ptr_lightmap = null;

    workfield_bmp.UnlockBits(bmpData_render);
    bmpData_render = null;
    ptr_render = null;

    if (Scene.devBenchmark)
    {
      Scene.benchmarkApplyEffects.End();
    }
  }

  /// <summary>
  /// Draws the expanding sonar ring, then casts 320 rays of the current radius from the player.
  /// Wall hits are joined into an outline, and non-player actors within the radius in line of sight
  /// are marked in red. The workfield and light buffer are locked for the pixel work, because
  /// RenderGameSonarLine reads the light buffer.
  /// </summary>
  public static void RenderGameSonar()
  {
    // The ring grows 10 px per frame. Once past 120 it is clamped and the ring is no longer drawn,
    // but rays keep the 120 px reach.
    sonar_radius += 10;
    if (sonar_radius > 120)
    {
      sonar_radius = 120;
    }
    else
    {
      int radius = sonar_radius;
      // The ring fades as it grows. Example: radius 10 gives (255 − 21) / 3 = 78, and radius 120
      // gives 0.
      int alpha = (255 - (sonar_radius * 255) / 120) / 3;
      using (Pen pen = new Pen(Color.FromArgb(alpha, 255, 255, 255))) workfield.DrawEllipse(pen, new Rectangle((Gfx.Scr.RenderW / 2) - radius, (Gfx.Scr.RenderH / 2) - radius, radius * 2, radius * 2));
    }
    workfield_fast.LockImage();
    wf_lightmap_fast.LockImage();
    Point lastHit = new Point();
    Point firstHit = new Point();

    // Ray count. Angle i is i × Scene.PIx2 / 320.
    int quality = 320;
    double angle;
    int rayX = 0, rayY = 0;
    bool firstRun = true;
    for (int i = 0; i < quality; i++)
    {
      angle = i * Scene.PIx2 / quality;
      rayX = (int)(Scene.player.x + Math.Cos(angle) * sonar_radius);//target x (for processing)
      rayY = (int)(Scene.player.y + Math.Sin(angle) * sonar_radius);//target y (for processing)
      // Only rays that hit a wall or the map edge are used. rayX and rayY are replaced with the
      // hit pixel, then clamped into the map for the line drawer.
      if (SweepFastAnyWall(Scene.player.x, Scene.player.y, ref rayX, ref rayY))
      {
        if (rayX < 0) rayX = 0;
        if (rayY < 0) rayY = 0;
        if (rayX >= mapBmpWidth) rayX = mapBmpWidth - 1;
        if (rayY >= mapBmpHeight) rayY = mapBmpHeight - 1;
        // Each hit is joined to the previous hit. Rays that hit nothing are skipped, so the joined
        // points can be several rays apart.
        if (firstRun)
        {
          firstHit.X = rayX;
          firstHit.Y = rayY;
          firstRun = false;
        }
        else
        {
          RenderGameSonarLine(rayX, rayY, lastHit.X, lastHit.Y);
        }
        lastHit.X = rayX;
        lastHit.Y = rayY;
      }
    }
    // Closes the outline by joining the last hit back to the first.
    if (!firstRun)
    {
      RenderGameSonarLine(firstHit.X, firstHit.Y, lastHit.X, lastHit.Y);
    }
    // The scan stops once CountActive non-player actors have been counted.
    int listed = 0;
    for (int i = 0, max = Actor.Count, maxLoop = Actor.CountActive; i < max && listed != maxLoop; i++)
    {
      if (Actor.item[i] != null)
      {
        if (!(Actor.item[i] is Player))
        {
          int actorX = Actor.item[i].x;
          int actorY = Actor.item[i].y;
          if (0 < mapLeft + actorX && mapLeft + actorX < Scr.RenderW - 1 && 0 < mapTop + actorY && mapTop + actorY < Scr.RenderH - 1)
          {
            // An actor is marked only when the sweep from the player reaches it without meeting a
            // wall. With a clear path the sweep leaves actorX and actorY unchanged.
            if (!SweepFastAnyWall(Scene.player.x, Scene.player.y, ref actorX, ref actorY))
            {
              workfield_fast.SetPixelRGB(mapLeft + actorX, mapTop + actorY, 255, 0, 0);
              workfield_fast.SetPixelRGB(mapLeft + actorX + 1, mapTop + actorY + 1, 128, 0, 0);
              workfield_fast.SetPixelRGB(mapLeft + actorX + 1, mapTop + actorY - 1, 128, 0, 0);
              workfield_fast.SetPixelRGB(mapLeft + actorX - 1, mapTop + actorY + 1, 128, 0, 0);
              workfield_fast.SetPixelRGB(mapLeft + actorX - 1, mapTop + actorY - 1, 128, 0, 0);
              workfield_fast.SetPixelRGB(mapLeft + actorX + 1, mapTop + actorY, 128, 0, 0);
              workfield_fast.SetPixelRGB(mapLeft + actorX - 1, mapTop + actorY, 128, 0, 0);
              workfield_fast.SetPixelRGB(mapLeft + actorX, mapTop + actorY + 1, 128, 0, 0);
              workfield_fast.SetPixelRGB(mapLeft + actorX, mapTop + actorY - 1, 128, 0, 0);
            }
          }
          listed++;
        }
      }
    }
    wf_lightmap_fast.UnlockImage();
    // White centre pixel as a reference mark.
    workfield_fast.SetPixelRGB(Scr.RenderWp2, Scr.RenderHp2, 255, 255, 255);
    workfield_fast.UnlockImage();
  }

  /// <summary>
  /// Connects two sonar hit points, drawing only the wall pixels along the segment, shaded grey by
  /// distance and local light. A segment whose midpoint is open space is treated as spanning a gap,
  /// and only its end point b is drawn.
  /// </summary>
  private static void RenderGameSonarLine(int aX, int aY, int bX, int bY)
  {
    if (aX == bX && aY == bY)
    {
      return;
    }

    int maxLoop = 0;
    double scaleX = 0;
    double scaleY = 0;

    int tempX = 0;
    int tempY = 0;

    //コイツは描くか?
    bool isDraw = true;
    int index = 1;

    //増減値
    int w = bX - aX; if (w < 0) w = -w;
    int h = bY - aY; if (h < 0) h = -h;
    // Same step setup as DrawFadingLineFast: one pixel per step on the longer axis.
    if (w > h)
    {
      maxLoop = w;
      scaleX = (bX - aX > 0 ? 1 : -1);
      scaleY = (double)(bY - aY) / maxLoop;
    }
    else
    {
      maxLoop = h;
      scaleX = (double)(bX - aX) / maxLoop;
      scaleY = (bY - aY > 0 ? 1 : -1);
    }

    while (isDraw)
    {
      // Checked once, before the first step. If the midpoint is open, index jumps to maxLoop, so
      // the single pass left samples b.
      if (index == 1)
      {
        tempX = (aX + bX) / 2;
        tempY = (aY + bY) / 2;
        if (0 <= tempX && tempX < mapBmpWidth && 0 <= tempY && tempY < mapBmpHeight)
        {
          if (!mapMask_fast.isMaskBlocking(tempX, tempY))
          {
            index = maxLoop;
          }
        }
      }
      tempX = (int)(aX + scaleX * index);
      tempY = (int)(aY + scaleY * index);
      if (0 <= tempX && tempX < mapBmpWidth && 0 <= tempY && tempY < mapBmpHeight)
      {
        // Only mask pixels are drawn. Open pixels along the segment are skipped silently.
        if (mapMask_fast.isMaskBlocking(tempX, tempY))
        {
          if (0 <= mapLeft + tempX && 0 <= mapTop + tempY && mapLeft + tempX < Scr.RenderW && mapTop + tempY < Scr.RenderH)
          {
            int dx = Scene.player.x - tempX;
            int dy = Scene.player.y - tempY;
            int dist = dx * dx + dy * dy;
            tempX = mapLeft + tempX;
            tempY = mapTop + tempY;
            // Within 120 px the weight is 120 − d. Example: d = 60 gives 60, so half strength.
            if (dist < 120 * 120)
            {
              dist = 120 - (int)Math.Sqrt(dist);
              // Light brightness is floored at 128, so the added grey is at most 127 and smaller
              // on brightly lit walls. Example: brightness 50 is raised to 128, giving 127 × 60 /
              // 120 = 63 at d = 60.
              int gradient = wf_lightmap_fast.GetBright(tempX, tempY);
              if (gradient < 128)
              {
                gradient = 128;
              }
              gradient = (255 - gradient) * dist / 120;
              workfield_fast.AddPixelRGB(tempX, tempY, gradient, gradient, gradient);
            }
          }
        }
      }
      index++;
      isDraw = index <= maxLoop;
    }
  }

  /// <summary>
  /// Column ray caster over the mask bitmap. Each screen column casts one ray from the player's
  /// exact position (dx, dy) until it leaves the map or hits the mask. It then draws a textured,
  /// lit wall slice plus floor and ceiling rows, writing pixels straight into the locked workfield.
  /// The wall tiles, floor and lightmap wrappers stay locked for the whole pass.
  /// </summary>
  public static unsafe void Render3D()
  {
    // Called before any GetColorAt sampling below, since those samples include dynamic lights.
    Light.CreateFastLights();
    mapWallTile1_fast.LockImage();
    mapWallTile2_fast.LockImage();

    workfield.Clear(Color.Black);

    int stride_render = 0;
    BitmapData bmpData_render = null;
    byte* ptr_render = null;
    FastBitmapRGBA.PixelData* photo_render = null;

    Rectangle rect = new Rectangle(Point.Empty, workfield_bmp.Size);
    stride_render = rect.Width * sizeof(FastBitmapRGBA.PixelData);
    if ((stride_render % 4) != 0)
    {
      stride_render = 4 * (stride_render / 4 + 1);
    }
    bmpData_render = workfield_bmp.LockBits(rect, ImageLockMode.ReadWrite, PixelFormat.Format32bppPArgb);
    ptr_render = (byte*)bmpData_render.Scan0.ToPointer();

    // GetColorAt reads the baked lightmap through this wrapper, so it must be locked while columns
    // are drawn.
    mapLightMap_fast.LockImage();

    double cd = Scene.player.Dir;
    mapBack_fast.LockImage();
    // Columns are written mirrored at mr = RenderW − 1 − i.
    for (int i = 0; i < Gfx.Scr.RenderW; i++)
    {
      //コラムごとにループ
      double columnOffset = ((double)(-Gfx.Scr.RenderW / 2) + i);
      // Ray angle for this column off the view direction. Example: column 0 on a 320-wide frame
      // has offset −160, and √(160² + 250²) ≈ 296.8 gives asin(−0.539) ≈ −0.569, so the ray runs
      // at Dir + 0.569.
      double rayLength = Math.Sqrt(columnOffset * columnOffset + viewDist * viewDist);
      double raydir = Math.Asin(columnOffset / rayLength);
      raydir = cd - raydir;
      // Wraps the ray angle into 0..Scene.PIx2.
      raydir %= Scene.PIx2;
      if (raydir < 0) raydir += Scene.PIx2;
      double mat_sin = Math.Sin(raydir);
      double mat_cos = Math.Cos(raydir);
      double offx = 0;
      double offy = 0;
      // The ray advances 0.6 px per step, fine enough that it does not jump across thin mask
      // walls.
      offx = mat_cos * 0.6;
      offy = mat_sin * 0.6;
      double worldx = Scene.player.dx;
      double worldy = Scene.player.dy;
      int wx = (int)worldx;
      int wy = (int)worldy;
      bool isFind = true;
      int step = 1;
      // Stops at the first off-map or blocking pixel. That pixel becomes the hit point.
      do
      {
        wx = (int)(worldx + offx * step);
        wy = (int)(worldy + offy * step);
        if (wx < 0 || wy < 0 || wx >= mapBmpWidth || wy >= mapBmpHeight)
        {
          isFind = false;
        }
        else if (mapMask_fast.isMaskBlocking(wx, wy))
        {
          isFind = false;
        }
        step++;
      }
      while (isFind);
      // offMap marks rays that left the map instead of hitting a wall. Those use the second
      // wall tile.
      bool offMap = false;
      if (wx < 0)
      {
        wx = 0;
        offMap = true;
      }
      if (wy < 0)
      {
        wy = 0;
        offMap = true;
      }
      if (wx >= mapBmpWidth)
      {
        wx = mapBmpWidth - 1;
        offMap = true;
      }
      if (wy >= mapBmpHeight)
      {
        wy = mapBmpHeight - 1;
        offMap = true;
      }
      // Distance in tile units, 16 px each, measured to the hit pixel's centre.
      double distX = (Scene.player.dx - (wx + 0.5)) / (1 << 4);
      double distY = (Scene.player.dy - (wy + 0.5)) / (1 << 4);
      double dist = distX * distX + distY * distY;
      if (dist > 0)
      {
        dist = Math.Sqrt(dist);
        // Multiplying by the cosine of the angle off-centre removes fisheye distortion, so flat
        // walls stay flat across columns.
        dist *= Math.Cos(cd - raydir);
        // Example: a hit 80 px straight ahead is 5 tiles, giving round(250 / 5) = 50 and a
        // half-height of 25 px.
        double halfHeight = Math.Round(viewDist / dist);
        int r = 0, g = 0, b = 0;
        int rmd = 0, gmd = 0, bmd = 0;
        int mr = 0;
        halfHeight /= 2;
        // Screen column this ray's pixels go to.
        mr = Gfx.Scr.RenderW - 1 - i;
        // Kept before clamping, so texture rows are spread over the full wall height even when the
        // wall overflows the screen.
        int uncappedHalf = (int)halfHeight;
        if (halfHeight > Gfx.Scr.RenderHp2) halfHeight = Gfx.Scr.RenderHp2;
        if (halfHeight < Gfx.Scr.RenderHp2)
        {
          // Floor rows start just below the wall. Example: a half-height of 25 on a 240-high frame
          // starts at row 146.
          int floorTop = (int)(Gfx.Scr.RenderHp2 + halfHeight) + 1;
          if (floorTop < Gfx.Scr.RenderH)
          {
            double wallX = (wx + 0.5), wallY = (wy + 0.5);
            double mdx = Scene.player.dx, mdy = Scene.player.dy;
            for (int j = floorTop; j < Gfx.Scr.RenderH; j++)
            {
              // lds is how far along the line from the player to the hit point this row's floor
              // point lies. Example: j = 200, H = 240 and dist 5 give 240 / 160 / 5 = 0.3, so 30 %
              // of the way from the player to the wall.
              double lds = (double)Gfx.Scr.RenderH / (2 * j - Gfx.Scr.RenderH) / dist, mds = 1 - lds;
              int floorX = (int)(lds * wallX + mds * mdx);
              int floorY = (int)(lds * wallY + mds * mdy);
              // Floor colour from the floor bitmap, and light from the baked plus dynamic light at
              // the same map pixel.
              mapBack_fast.GetPixelRGB(floorX, floorY, ref r, ref g, ref b);
              GetColorAt(floorX, floorY, ref rmd, ref gmd, ref bmd);
              // Night vision replaces the light with green-tinted brightness, using the same
              // formula as the top-down pass.
              if (fxNightvision)
              {
                int grey = (r + g + b) / 3;
                int lightSum = rmd + gmd + bmd + 128;
                int brightness = ((grey + 255) * lightSum / 512) - 10 + rndfst.Next(21);
                if (brightness > 255) brightness = 255;
                rmd = brightness >> 2;
                gmd = brightness;
                bmd = brightness >> 2;
              }
              // The floor pixel is the texel scaled by light / 256.
              photo_render = (FastBitmapRGBA.PixelData*)(ptr_render + j * stride_render + mr * 4);
              (*photo_render).red = (byte)(r * rmd >> 8);
              (*photo_render).green = (byte)(g * gmd >> 8);
              (*photo_render).blue = (byte)(b * bmd >> 8);
              // The mirrored row above the horizon gets a ceiling of light only, at a quarter
              // strength.
              photo_render = (FastBitmapRGBA.PixelData*)(ptr_render + (Gfx.Scr.RenderH - j) * stride_render + mr * 4);
              (*photo_render).red = (byte)(rmd >> 2);
              (*photo_render).green = (byte)(gmd >> 2);
              (*photo_render).blue = (byte)(bmd >> 2);
            }
          }
        }
        // The wall's light is sampled once at the hit pixel and used for the whole slice.
        double gx = wx + 0.5;
        double gy = wy + 0.5;
        GetColorAt((int)gx, (int)gy, ref rmd, ref gmd, ref bmd);
        if (fxNightvision)
        {
          int grey = (rmd + gmd + bmd) / 3;
          grey += 128;
          if (grey > 255) grey = 255;
          rmd = grey >> 2;
          gmd = grey;
          bmd = grey >> 2;
        }
        int half = (int)halfHeight;
        // texX picks the texture column from the hit position, wrapping every 16 px.
        int top = -half,
          bottom = half,
          texX = (wx + wy) % 16,
          r2 = 0, g2 = 0, b2 = 0;
        // The slice is clipped to the screen's vertical range, and rows are offset by RenderHp2
        // when written.
        if (top < -Gfx.Scr.RenderHp2) top = -Gfx.Scr.RenderHp2;
        if (bottom >= Gfx.Scr.RenderHp2) bottom = Gfx.Scr.RenderHp2 - 1;
        for (int j = top; j <= bottom; j++)
        {
          int renderScaleR;
          // Rays that left the map use the second tile: 16 rows stretched over the full height.
          // Example: uncappedHalf 40 maps j = −40 to row 0, j = 0 to row 8, and j = 39 to row 15.
          if (offMap)
          {
            renderScaleR = (j + uncappedHalf) * 8 / uncappedHalf;
            if (renderScaleR > 15) renderScaleR = 15;
            mapWallTile2_fast.GetPixelRGB(texX, renderScaleR, ref r2, ref g2, ref b2);
          }
          else
          {
            // Row position in hundredths, up to 15.00. The final texel blends rows renderScaleR /
            // 100 and the next one by the remainder t. Example: 750 gives rows 7 and 8 at 50 %
            // each.
            renderScaleR = (j + uncappedHalf) * 800 / uncappedHalf;
            if (renderScaleR > 1500) renderScaleR = 1500;
            int t = renderScaleR % 100;
            mapWallTile1_fast.GetPixelRGB(texX, Math.Min(renderScaleR / 100 + 1, 15), ref r, ref g, ref b);
            r2 = r * t / 100;
            g2 = g * t / 100;
            b2 = b * t / 100;
            mapWallTile1_fast.GetPixelRGB(texX, renderScaleR / 100, ref r, ref g, ref b);
            r2 += r * (100 - t) / 100;
            g2 += g * (100 - t) / 100;
            b2 += b * (100 - t) / 100;
          }
          photo_render = (FastBitmapRGBA.PixelData*)(ptr_render + (j + Gfx.Scr.RenderHp2) * stride_render + mr * 4);
          (*photo_render).red = (byte)(r2 * rmd >> 8);
          (*photo_render).green = (byte)(g2 * gmd >> 8);
          (*photo_render).blue = (byte)(b2 * bmd >> 8);
        }
      }
    }
    // White pixel at the screen centre as a crosshair.
    photo_render = (FastBitmapRGBA.PixelData*)(ptr_render + Gfx.Scr.RenderHp2 * stride_render + Gfx.Scr.RenderWp2 * 4);
    (*photo_render).red = 255;
    (*photo_render).green = 255;
    (*photo_render).blue = 255;
    mapBack_fast.UnlockImage();
    mapLightMap_fast.UnlockImage();
    mapWallTile1_fast.UnlockImage();
    mapWallTile2_fast.UnlockImage();

    workfield_bmp.UnlockBits(bmpData_render);
    bmpData_render = null;
    ptr_render = null;
  }

  /// <summary>
  /// Box blur of workfield into bmp_menuback. Each output pixel is the average of the (2r + 1)²
  /// neighbourhood, clipped at the screen edges, scaled by bright / 255. Example: radius 2 with
  /// bright 180 averages 25 pixels in the interior and keeps about 71 % of the brightness. Cost
  /// grows with the pixel count times the neighbourhood size.
  /// </summary>
  public static void Blur(int blurRadius, int bright)
  {
    workfield_fast.LockImage();
    bmp_menuback_fast.LockImage();
    int r = 0, g = 0, b = 0;
    int mr, mg, mb;
    for (int x = 0; x < Gfx.Scr.RenderW; x++)
    {
      for (int y = 0; y < Gfx.Scr.RenderH; y++)
      {
        mr = 0;
        mg = 0;
        mb = 0;
        float times = 0;
        int left = x - blurRadius;
        int right = x + blurRadius;
        int up = y - blurRadius;
        int down = y + blurRadius;
        // Edge pixels average fewer samples rather than reading outside the frame.
        if (left < 0) left = 0;
        if (up < 0) up = 0;
        if (right >= Gfx.Scr.RenderW) right = Gfx.Scr.RenderW - 1;
        if (down >= Gfx.Scr.RenderH) down = Gfx.Scr.RenderH - 1;
        for (int x2 = left; x2 <= right; x2++)
        {
          for (int y2 = up; y2 <= down; y2++)
          {
            workfield_fast.GetPixelRGB(x2, y2, ref r, ref g, ref b);
            mr += r;
            mg += g;
            mb += b;
            times++;
          }
        }
        // Folds the / 255 of the brightness factor into the divisor: channel = sum × bright /
        // (count × 255).
        times *= 255;
        mr = mr * bright / (int)times;
        mg = mg * bright / (int)times;
        mb = mb * bright / (int)times;
        bmp_menuback_fast.SetPixelRGB(x, y, (byte)mr, (byte)mg, (byte)mb);
      }
    }
    workfield_fast.UnlockImage();
    bmp_menuback_fast.UnlockImage();
  }

  // utils

  public static Bitmap bmp_menuback = new Bitmap(Scr.RenderW, Scr.RenderH, PixelFormat.Format32bppPArgb);
  /// <summary>
  /// Static initializers run in text order, so bmp_menuback above is created before this wrapper
  /// that needs it.
  /// </summary>
  private static FastBitmap bmp_menuback_fast = new FastBitmap(bmp_menuback);
  public static int gmInventoryIndex = 0;
  /// <summary>
  /// Caches the blurred background. RenderMenu builds it once, and RenderGameHud clears the flag,
  /// so the next time a menu opens the current game frame is blurred again.
  /// </summary>
  private static bool menuback_blur = false;

  /// <summary>
  /// Draws the menu over a blurred snapshot of the game. It picks the page from showMenu and
  /// finishes with cursor frame 0.
  /// </summary>
  public static void RenderMenu()
  {
    // The snapshot needs a full RenderGame pass followed by a blur, so it is done only on the
    // first menu frame.
    if (!menuback_blur)
    {
      RenderGame();
      Blur(2, 180);
      menuback_blur = true;
    }

    // Every menu frame starts from the cached background, because the buttons and text draw over
    // it.
    workfield.DrawImage(bmp_menuback, Gfx.Scr.Render, Gfx.Scr.Render, GraphicsUnit.Pixel);

    switch (showMenu)
    {
      case 1:
        // Main menu
        workfield.DrawImage(bmp_main_title, Gfx.Scr.Render, Gfx.Scr.Render, GraphicsUnit.Pixel);
        // Each button renders itself onto the frame.
        for (int i = 0; i < Scene.btn.Length; i++)
        {
          Scene.btn[i].RenderOne();
        }
        DrawString(1, Scr.RenderH - 8, "A. Developer, www.developer.example");
        DrawString(Scr.RenderW - 2, Scr.RenderH - 8, "v" + System.Reflection.Assembly.GetExecutingAssembly().GetName().Version.ToString(), TextAlign.Right);
        break;
      case 2:
        // How to play
        workfield.DrawImage(Scene.useJoystick ? bg_how_to_play_xbox : bg_how_to_play, Gfx.Scr.Render, Gfx.Scr.Render, GraphicsUnit.Pixel);
        DrawString(2, Scr.RenderH - 8, Scene.useJoystick ? "Press [B] to go back to the main menu" : "Press [ESC] to go back to the main menu", TextAlign.Left);
        break;
    }
    // Frame 0 of the cursor strip is used in menus; the game HUD uses frame 1.
    DrawCursor(Input.Mouse.Pos, 0);
  }

  /// <summary>
  /// Alpha of the slow-frame warning dot. It moves 32 per frame towards 255 or 0, so a full fade
  /// takes 8 frames.
  /// </summary>
  private static int laggAlpha = 0;

  /// <summary>
  /// Draws either the weapon wheel or the normal HUD (health, ammo, fps, slow-frame dot and debug
  /// pages or the HUD message), then the cursor in frame 1.
  /// </summary>
  public static void RenderGameHud()
  {
    // Reaching the HUD means the game is being shown, so the menu background must be rebuilt next
    // time.
    menuback_blur = false;

    // Weapon wheel: dims the frame, draws eight slots on a 38 px circle, and highlights the slot
    // chosen by the aim direction.
    if (showInventory)
    {
      // PlayerInventoryDraw
      using (SolidBrush shade = new SolidBrush(Color.FromArgb(128, 0, 0, 0))) workfield.FillRectangle(
        shade,
        Gfx.Scr.Render
        );
      int inv_rad = 38;
      using (Pen pen = new Pen(Color.FromArgb(40, 255, 255, 255), 1f)) workfield.DrawEllipse(pen, new Rectangle(Gfx.Scr.RenderWp2 - inv_rad, Gfx.Scr.RenderHp2 - inv_rad, inv_rad * 2, inv_rad * 2));
      // Scales Dir + PIx12 by 8 / PIx2 into a sector number, adds 2 and wraps it to 0..7. That
      // index is both the highlighted slot and gmInventoryIndex, which other code reads.
      gmInventoryIndex = (((int)((Scene.player.Dir + PIx12) / PIx2 * 8)) + 2) % 8;
      // Pointer from 10 px to 28 px out, towards the selected slot's angle, which is index × PIx25
      // − PIx50.
      double temp_cos = Math.Cos(gmInventoryIndex * PIx25 - PIx50);
      double temp_sin = Math.Sin(gmInventoryIndex * PIx25 - PIx50);
      using (Pen pen = new Pen(Color.FromArgb(128, 255, 255, 255), 1f)) workfield.DrawLine(pen,
        Gfx.Scr.RenderWp2 + (int)(temp_cos * 10),
        Gfx.Scr.RenderHp2 + (int)(temp_sin * 10),
        Gfx.Scr.RenderWp2 + (int)(temp_cos * (inv_rad - 10)),
        Gfx.Scr.RenderHp2 + (int)(temp_sin * (inv_rad - 10)));
      int x, y, align;
      for (int i = 0; i < 8; i++)
      {
        // Slot i sits on the circle at the same angle formula as the pointer.
        x = Gfx.Scr.RenderWp2 + (int)(Math.Cos(i * PIx25 - PIx50) * inv_rad);
        y = Gfx.Scr.RenderHp2 + (int)(Math.Sin(i * PIx25 - PIx50) * inv_rad);
        align = TextAlign.Left;
        if (gmInventoryIndex == i)
        {
          using (SolidBrush brush = new SolidBrush(Color.FromArgb(255, 128, 128, 128))) workfield.FillEllipse(brush, new Rectangle(x - 5, y - 5, 10, 10));
          using (SolidBrush brush = new SolidBrush(Color.FromArgb(255, 180, 0, 0))) workfield.FillEllipse(brush, new Rectangle(x - 4, y - 4, 8, 8));
        }
        else
        {
          using (SolidBrush brush = new SolidBrush(Color.FromArgb(255, 128, 128, 128))) workfield.FillEllipse(brush, new Rectangle(x - 4, y - 4, 8, 8));
        }
        // The label offsets keep text clear of the dot. Top and bottom slots are centred,
        // the right side is left-aligned, and the left side is right-aligned.
        switch (i)
        {
          case 0:
            y -= 10;
            align = TextAlign.Center;
            break;
          case 4:
            y += 12;
            align = TextAlign.Center;
            break;
          case 1:
            x += 9;
            y -= 3;
            break;
          case 2:
            x += 9;
            y -= 3;
            break;
          case 3:
            x += 9;
            y -= 3;
            break;
          case 5:
            x -= 9;
            y -= 3;
            align = TextAlign.Right;
            break;
          case 6:
            x -= 9;
            y -= 3;
            align = TextAlign.Right;
            break;
          case 7:
            x -= 9;
            y -= 3;
            align = TextAlign.Right;
            break;
        }
        // Only owned weapons get labels. Slot 0 shows its name without an ammo count.
        if (Weapon.item[i].owned)
        {
          DrawString(x, y - 4, Weapon.item[i].disp_name, align);
          if (i != 0)
          {
            DrawString(x, y + 4, Weapon.item[i].ammo.ToString() + "/" + Weapon.item[i].ammo_capacity.ToString(), align);
          }
        }
      }
    }
    else
    {
      Actor.RenderHUD();

      // Health is padded to three characters, and DrawDigit draws spaces as glyph cell 0.
      DrawDigits(2, Gfx.Scr.RenderH - 15, Scene.player.Health.ToString().PadLeft(3, ' '));
      DrawString(27, Gfx.Scr.RenderH - 9, "HEALTH");
      if (Weapon.item[Weapon.Selected].owned)
      {
        DrawDigits(Gfx.Scr.RenderW - 2, Gfx.Scr.RenderH - 15, Weapon.item[Weapon.Selected].ammo.ToString().PadLeft(3, ' '), TextAlign.Right);
        DrawString(Gfx.Scr.RenderW - 28, Gfx.Scr.RenderH - 9, Weapon.item[Weapon.Selected].disp_name + ", AMMO", TextAlign.Right);
      }

      if (Scene.devFramePerSec)
      {
        DrawString(318, 1, fpsLastCount.ToString() + " fps", TextAlign.Right);
      }

      // Fades the red dot in while Scene.gmRenderLagg is set and out after it clears.
      if (Scene.gmRenderLagg)
      {
        laggAlpha += 32;
        if (laggAlpha > 255) laggAlpha = 255;
      }
      else
      {
        laggAlpha -= 32;
        if (laggAlpha < 0) laggAlpha = 0;
      }
      if (laggAlpha != 0)
      {
        using (SolidBrush brush = new SolidBrush(Color.FromArgb(laggAlpha, 255, 0, 0))) workfield.FillEllipse(brush, new Rectangle(Gfx.Scr.RenderW - 25, 15, 20, 20));
      }

      // Debug pages fill debugText for the shared line printer at the end. Page 1 draws its own
      // widgets instead, and page 4 draws stick diagrams and starts its text lower.
      if (showDebug != 0)
      {
        string[] debugText = new string[0];
        int yOffset = 1;
        switch (showDebug)
        {
          case 1:
            using (SolidBrush brush = new SolidBrush(Color.FromArgb(80, 220, 0, 0))) workfield.FillRectangle(brush, new Rectangle(0, 0, Scr.RenderW, 47));
            using (SolidBrush brush = new SolidBrush(Color.FromArgb(40, 220, 0, 0))) workfield.FillRectangle(brush, new Rectangle(2, 37, Scr.RenderW - 4, 9));

            Gfx.DevDrawCheckbox(3, 3, Scene.devDebugMode);
            Gfx.DevDrawRadioButton(3, 11, devViewMode == 2);
            Gfx.DevDrawRadioButton(3, 19, devViewMode == 3);
            Gfx.DevDrawRadioButton(3, 27, devViewMode == 4);

            DrawString(16, 3, "1: Debug mode");
            DrawString(16, 11, "2: Show lightmap");
            DrawString(16, 19, "3: Disable lights");
            DrawString(16, 27, "4: 3D mode");

            // Typed console input, with an underscore that blinks on even seconds.
            string s = Scene.devUserInput;
            if ((DateTime.Now.Ticks / 10000000) % 2 == 0)
            {
              s += "_";
            }
            DrawString(3, 38, s);
            break;
          case 2:
            // Engine, screen, player and pool statistics, one string per line.
            debugText = new string[12];
            debugText[0] = "Engine version: v" + System.Reflection.Assembly.GetExecutingAssembly().GetName().Version.ToString();
            debugText[1] = "Render size: " + Scr.Render.Width + "x" + Scr.Render.Height;
            debugText[2] = "Screen pos:  (" + Scr.Display.X + ";" + Scr.Display.Y + "), " +
                          "size: " + Scr.Display.Width + "x" + Scr.Display.Height;
            debugText[3] = "Position:    " + Scene.player.x + "; " + Scene.player.y;
            debugText[4] = "Tile pos:    " + Scene.player.x / 16 + "; " + Scene.player.y / 16;
            debugText[5] = "Rotation:    " + Math.Round(Scene.player.Dir / Math.PI * 180);
            debugText[6] = "Projectiles: " + Projectile.CountActive + " / " + Projectile.Count;
            debugText[7] = "Sprites:     " + Sprite.CountActive + " / " + Sprite.Count;
            debugText[8] = "Actors:      " + Actor.CountActive + " / " + Actor.Count;
            debugText[9] = "Lights:      " + Light.CountActive + " / " + Light.Count;
            debugText[10] = "Created vpk streams: " + VpkFileStream.FileOpenCount;
            debugText[11] = "vpk stream reads:    " + VpkFileStream.FileReadCount;
            break;
          case 3:
            debugText = new string[7];
            debugText[0] = "Avg process time:  " + Scene.benchmarkProcess.AvgMilisecStr.PadLeft(8, ' ') + " ms";
            debugText[1] = "Avg render time:   " + Scene.benchmarkRender.AvgMilisecStr.PadLeft(8, ' ') + " ms";
            debugText[2] = "Avg dynamic light: " + Scene.benchmarkRenderLight.AvgMilisecStr.PadLeft(8, ' ') + " ms";
            debugText[3] = "Avg apply effects: " + Scene.benchmarkApplyEffects.AvgMilisecStr.PadLeft(8, ' ') + " ms";
            debugText[4] = "Avg draw time:     " + Scene.benchmarkDraw.AvgMilisecStr.PadLeft(8, ' ') + " ms";
            debugText[5] = "Avg pathfinding:   " + pathfind.AvgMilisecStr.PadLeft(8, ' ') + " ms";
            debugText[6] = "Stopwatch freq.:   " + Fn.BenchmarkStopwatch.Frequency + " Hz";
            break;
          case 5:
            debugText = new string[2];
            // With no map loaded the second line stays null and the printer below skips it.
            if (Map.Loaded)
            {
              debugText[0] = "Map loaded: " + Map.FileName;
            }
            else
            {
              debugText[0] = "No map loaded";
            }
            if (Map.Loaded)
            {
              debugText[1] = "Map size:   " + Map.Width + "x" + Map.Height;
            }
            break;
          case 4:
            // Each stick is drawn as a circle and a line scaled by its speed × 20 px. The 3 px
            // black pass goes under the 1 px white pass to give an outline.
            Pen penWhite = new Pen(Color.White, 1f);
            Pen penBlack = new Pen(Color.Black, 3f);
            DrawString(1, 1, Input.Joystick.device_name);
            int joyX = (int)Math.Round(Math.Cos(Input.Joystick.LeftDir) * Input.Joystick.LeftSpeed * 20) + 23;
            int joyY = (int)Math.Round(Math.Sin(Input.Joystick.LeftDir) * Input.Joystick.LeftSpeed * 20) + 33;
            workfield.DrawEllipse(penBlack, new Rectangle(2, 12, 41, 41));
            workfield.DrawLine(penBlack, 23, 33, joyX, joyY);
            workfield.DrawEllipse(penWhite, new Rectangle(2, 12, 41, 41));
            workfield.DrawLine(penWhite, 23, 33, joyX, joyY);
            workfield_bmp.SetPixel(joyX, joyY, Color.White);
            joyX = (int)Math.Round(Math.Cos(Input.Joystick.RightDir) * Input.Joystick.RightSpeed * 20) + 73;
            joyY = (int)Math.Round(Math.Sin(Input.Joystick.RightDir) * Input.Joystick.RightSpeed * 20) + 33;
            workfield.DrawEllipse(penBlack, new Rectangle(52, 12, 41, 41));
            workfield.DrawLine(penBlack, 73, 33, joyX, joyY);
            workfield.DrawEllipse(penWhite, new Rectangle(52, 12, 41, 41));
            workfield.DrawLine(penWhite, 73, 33, joyX, joyY);
            workfield_bmp.SetPixel(joyX, joyY, Color.White);
            penWhite.Dispose();
            penBlack.Dispose();
            // Text lines come from the joystick itself and are printed below the diagrams.
            debugText = Input.Joystick.DebugStatusReport();
            // Diagram area: 2 + 7 + 48 px down from the top.
            yOffset = 2 + 7 + 48;
            break;
        }
        // Lines are 8 px apart and null entries are skipped, so gaps in an array leave blank
        // lines.
        if (debugText != null)
        {
          for (int i = 0; i < debugText.Length; i++)
          {
            if (debugText[i] != null)
            {
              DrawString(1, yOffset + i * 8, debugText[i]);
            }
          }
        }
      }
      else
      {
        // Shown only while no debug page is open.
        DrawString(1, 1, Scene.hudMessage);
      }
    }
    // Frame 1 of the cursor strip is the in-game cursor.
    DrawCursor(Input.Mouse.Pos, 1);
  }

  /// <summary>
  /// Grey 8 px disc with a 6 px inner disc, red when active and dark grey otherwise. The one-pixel
  /// upward shift lines it up with text at the same y.
  /// </summary>
  private static void DevDrawRadioButton(int x, int y, bool active)
  {
    using (SolidBrush brush = new SolidBrush(Color.FromArgb(150, 150, 150))) workfield.FillEllipse(brush, new Rectangle(x, y - 1, 8, 8));
    using (SolidBrush sb = active ? new SolidBrush(Color.FromArgb(220, 0, 0)) : new SolidBrush(Color.FromArgb(100, 100, 100)))
      workfield.FillEllipse(sb, new Rectangle(x + 1, y, 6, 6));
  }

  /// <summary>
  /// Same as the radio button but square.
  /// </summary>
  private static void DevDrawCheckbox(int x, int y, bool active)
  {
    using (SolidBrush brush = new SolidBrush(Color.FromArgb(150, 150, 150))) workfield.FillRectangle(brush, new Rectangle(x, y - 1, 8, 8));
    using (SolidBrush sb = active ? new SolidBrush(Color.FromArgb(220, 0, 0)) : new SolidBrush(Color.FromArgb(100, 100, 100)))
      workfield.FillRectangle(sb, new Rectangle(x + 1, y, 6, 6));
  }

  /// <summary>
  /// Saves a PNG of the frame when requested, then scales the frame into the display rectangle of
  /// the back buffer and presents it on the window. Nothing is presented until both TargetForm and
  /// myBuffer exist.
  /// </summary>
  public static void RenderBufferToForm()
  {
    // take screenshot
    if (captureScreen)
    {
            // Screenshots go to a folder under the app path, created on first use.
            string sShotPath = Scene.AppPath + "screenshot";
            DateTime now = DateTime.Now;
            if (!Directory.Exists(sShotPath))
            {
                Directory.CreateDirectory(sShotPath);
            }
            // File name built from the local time down to milliseconds, with zero-padded fields,
            // so repeated captures do not overwrite each other.
            sShotPath += $"/screenshot-{now.Year}-{now.Month.ToString().PadLeft(2, '0')}-{now.Day.ToString().PadLeft(2, '0')}-{now.Hour.ToString().PadLeft(2, '0')}h{now.Minute.ToString().PadLeft(2, '0')}m{now.Second.ToString().PadLeft(2, '0')}s{now.Millisecond}.png";

            workfield_bmp.Save(sShotPath, ImageFormat.Png);
      captureScreen = false;
    }

    // send buffer to form

    if (TargetForm != null)
    {
      if (myBuffer != null)
      {
        // Scaling happens here, from the render size to Display, using the buffer's
        // nearest-neighbour settings.
        myBuffer.Graphics.DrawImage(Gfx.workfield_bmp, Gfx.Scr.Display);
        myBuffer.Render(TargetGraphics);
      }
    }
  }

  /// <summary>
  /// Adds blood to the floor bitmap permanently: size 0 is one pixel, size 1 a cluster, and size 2
  /// a stamped sprite. Coordinates are map pixels.
  /// </summary>
  public static void DrawBloodOnFloor(int x, int y, int size)
  {
    double rnd_dir,
      rnd_dist;
    switch (size)
    {
      // One pixel blended into the floor at a random point up to 3 px from (x, y).
      case 0: //SMALL BLOOD (1 PIXEL)
        rnd_dir = rnd.NextDouble() * Math.PI * 2;
        rnd_dist = rnd.NextDouble() * 3;
        DrawTransparentPixel(x + (int)(Math.Cos(rnd_dir) * rnd_dist), y + (int)(Math.Sin(rnd_dir) * rnd_dist), 220.0, 220, 0, 0);
        break;
      // Fifteen pixels 1..4 px out at random angles, plus one at the centre.
      case 1: //BIG BLOOD (16 PIXELS)
        for (int i = 0; i < 15; i++)
        {
          rnd_dir = rnd.NextDouble() * Math.PI * 2;
          rnd_dist = rnd.NextDouble() * 3 + 1;
          DrawTransparentPixel(x + (int)(Math.Cos(rnd_dir) * rnd_dist), y + (int)(Math.Sin(rnd_dir) * rnd_dist), rnd.Next(140, 220), rnd.Next(200, 250), 0, 0);
        }
        DrawTransparentPixel(x, y, 220, rnd.Next(200, 250), 0, 0);
        break;
      // Stamps one of two 15 × 15 cells from row 15 of sprite_objects, centred on (x, y).
      case 2: //INSIDE OF THE WALL
        mapBack.DrawImage(sprite_objects, new Rectangle(x - 7, y - 7, 15, 15), rnd.Next(0, 2) * 15, 15, 15, 15, GraphicsUnit.Pixel);
        break;
    }
  }

  /// <summary>
  /// Joins consecutive tile coordinates with thin blue lines through tile centres (tile × 16 + 8),
  /// offset to the screen.
  /// </summary>
  public static void DrawPath(Point[] path)
  {

    // Segment i joins points i and i + 1, so n points give n − 1 lines and a path of fewer than
    // two points draws nothing.
    for (int i = 0; i < path.Length - 1; i++)
    {
      using (Pen pen = new Pen(Color.FromArgb(0, 30, 128))) workfield.DrawLine(pen, mapLeft + path[i].X * 16 + 8, mapTop + path[i].Y * 16 + 8, mapLeft + path[i + 1].X * 16 + 8, mapTop + path[i + 1].Y * 16 + 8);
    }
  }

  /// <summary>
  /// Decorative path: a white dot at each tile centre, then a wide translucent white line with a
  /// narrower blue line on top.
  /// </summary>
  public static void DrawPathNice(Point[] path)
  {
    for (int i = 0; i < path.Length; i++)
    {
      using (Pen pen = new Pen(Color.FromArgb(200, 255, 255, 255), 5)) workfield.DrawEllipse(pen, new Rectangle(mapLeft + path[i].X * 16 + 8 - 1, mapTop + path[i].Y * 16 + 8 - 1, 2, 2));
    }
    // White goes first so that the blue line stays visible in the middle of each segment.
    for (int i = 0; i < path.Length - 1; i++)
    {
      using (Pen pen = new Pen(Color.FromArgb(100, 255, 255, 255), 5)) workfield.DrawLine(pen, mapLeft + path[i].X * 16 + 8, mapTop + path[i].Y * 16 + 8, mapLeft + path[i + 1].X * 16 + 8, mapTop + path[i + 1].Y * 16 + 8);
      using (Pen pen = new Pen(Color.FromArgb(100, 0, 30, 128), 3)) workfield.DrawLine(pen, mapLeft + path[i].X * 16 + 8, mapTop + path[i].Y * 16 + 8, mapLeft + path[i + 1].X * 16 + 8, mapTop + path[i + 1].Y * 16 + 8);
    }
  }

  /// <summary>
  /// Brightness at a map pixel: the luma of the baked lightmap (0.3 R + 0.59 G + 0.11 B) plus the
  /// dynamic light value. The sum can exceed 255. GetPixel is used, so the lightmap bitmap must not
  /// be locked.
  /// </summary>
  public static int GetBrightnessAt(int x, int y)
  {
    Color temp = mapLightMap_bmp.GetPixel(x, y);
    return (int)(temp.R * 0.3 + temp.G * 0.59 + temp.B * 0.11) + Light.GetBrightnessAt(x, y);
  }

  /// <summary>
  /// Colour light at a map pixel. The baked RGB is read first, then Light.GetColorAt receives the
  /// same ref values. Render3D locks mapLightMap_fast around its calls.
  /// </summary>
  public static void GetColorAt(int x, int y, ref int r, ref int g, ref int b)
  {
    mapLightMap_fast.GetPixelRGB(x, y, ref r, ref g, ref b);
    Light.GetColorAt(x, y, ref r, ref g, ref b);
  }

  /// <summary>
  /// Line in map coordinates, converted with mapLeft and mapTop.
  /// </summary>
  public static void scrDrawLine(int x1, int y1, int x2, int y2, Color color, int width = 1)
  {
    using (Pen pen = new Pen(color, width)) workfield.DrawLine(pen, mapLeft + x1, mapTop + y1, mapLeft + x2, mapTop + y2);
  }

  /// <summary>
  /// Single pixel in screen coordinates. Off-screen points are ignored.
  /// </summary>
  public static void DrawPixel(int x, int y, Color color)
  {
    if ((x >= 0) && (y >= 0) && (x < Scr.RenderW) && (y < Scr.RenderH))
    {
      workfield_bmp.SetPixel(x, y, color);
    }
  }

  /// <summary>
  /// Single pixel in map coordinates, shifted to the screen and then clipped the same way.
  /// </summary>
  public static void mapDrawPixel(int x, int y, Color color)
  {
    x = mapLeft + x;
    y = mapTop + y;
    if ((x >= 0) && (y >= 0) && (x < Scr.RenderW) && (y < Scr.RenderH))
    {
      workfield_bmp.SetPixel(x, y, color);
    }
  }

  /// <summary>
  /// Anything outside the map counts as blocking, so callers can probe neighbours without bounds
  /// checks.
  /// </summary>
  public static bool mapIsBlocking(int x, int y)
  {
    if (x < 0 || y < 0 || x >= mapBmpWidth || y >= mapBmpHeight)
    {
      return true;
    }
    if (mapMask_fast.isMaskBlocking(x, y))
    {
      return true;
    }
    return false;
  }

  /// <summary>
  /// Walks from a start point in a direction until the first off-map or mask pixel and returns that
  /// pixel. The result is the blocking pixel itself, not the last free one. There is no step limit;
  /// the walk ends because it always advances one pixel on one axis.
  /// </summary>
  public static Point Trace(int startX, int startY, double dir)
  {
    double scaleX = 0;
    double scaleY = 0;
    // The range dir falls in, with bounds PIx25, PIx75, PIx125 and PIx175, picks the axis that
    // moves exactly ±1 per step. The other axis moves by the cotangent or tangent. Example: cos
    // 0.8 and sin 0.6 in the last branch give steps of (1, 0.75).
    if (PIx25 <= dir && dir < PIx75)
    {
      scaleX = (Math.Cos(dir) / Math.Sin(dir));
      scaleY = 1;
    }
    else if (PIx125 <= dir && dir < PIx175)
    {
      scaleX = -(Math.Cos(dir) / Math.Sin(dir));
      scaleY = -1;
    }
    else if (PIx75 <= dir && dir < PIx125)
    {
      scaleX = -1;
      scaleY = -(Math.Sin(dir) / Math.Cos(dir));
    }
    else
    {
      scaleX = 1;
      scaleY = (Math.Sin(dir) / Math.Cos(dir));
    }

    int tempX = 0;
    int tempY = 0;

    //コイツは描くか?
    bool isDraw = true;
    // Index 0 tests the start pixel itself, so a start inside a wall returns immediately.
    int index = 0;

    // Offsets are rounded here; TraceFast truncates.
    do
    {
      tempX = startX + (int)Math.Round(scaleX * index);
      tempY = startY + (int)Math.Round(scaleY * index);
      if (tempX < 0 || tempY < 0 || tempX >= mapBmpWidth || tempY >= mapBmpHeight)
      {
        isDraw = false;
      }
      else if (mapMask_fast.isMaskBlocking(tempX, tempY))
      {
        isDraw = false;
      }
      index++;
    }
    while (isDraw);
    return new Point(tempX, tempY);
  }

  /// <summary>
  /// Like Trace, but it truncates offsets and stops after a distance cap. If no wall is met within
  /// the cap, it returns the last pixel tested, which may be open.
  /// </summary>
  public static Point TraceFast(int startX, int startY, double dir, int dist = 0)
  {
    double scaleX = 0;
    double scaleY = 0;
    if (PIx25 <= dir && dir < PIx75)
    {
      scaleX = (Math.Cos(dir) / Math.Sin(dir));
      scaleY = 1;
    }
    else if (PIx125 <= dir && dir < PIx175)
    {
      scaleX = -(Math.Cos(dir) / Math.Sin(dir));
      scaleY = -1;
    }
    else if (PIx75 <= dir && dir < PIx125)
    {
      scaleX = -1;
      scaleY = -(Math.Sin(dir) / Math.Cos(dir));
    }
    else
    {
      scaleX = 1;
      scaleY = (Math.Sin(dir) / Math.Cos(dir));
    }

    int tempX = 0;
    int tempY = 0;

    //コイツは描くか?
    bool isDraw = true;
    int index = 0;

    // Steps needed to cover dist along the ray. Example: dist 100 with steps of (1, 0.75), length
    // 1.25, gives 80 steps. dist 0 means a cap of 10,000 steps.
    int maxLoop = dist == 0 ? 10000 : (int)(dist / Math.Sqrt(scaleX * scaleX + scaleY * scaleY));

    do
    {
      tempX = startX + (int)(scaleX * index);
      tempY = startY + (int)(scaleY * index);
      if (tempX < 0 || tempY < 0 || tempX >= mapBmpWidth || tempY >= mapBmpHeight)
      {
        isDraw = false;
      }
      else if (mapMask_fast.isMaskBlocking(tempX, tempY))
      {
        isDraw = false;
      }
      index++;
    }
    while (isDraw && index < maxLoop);
    return new Point(tempX, tempY);
  }

  /// <summary>
  /// Tile-grid variant. It walks the ray in pixel steps but tests Map.isBlocking on the tile under
  /// each point, and returns tile coordinates of the last free tile before a block. If nothing
  /// blocks within the cap, it returns the tile under the final step.
  /// </summary>
  public static Point TraceByMap(int startX, int startY, double dir, int dist = 0)
  {
    double scaleX = 0;
    double scaleY = 0;
    if (PIx25 <= dir && dir < PIx75)
    {
      scaleX = (Math.Cos(dir) / Math.Sin(dir));
      scaleY = 1;
    }
    else if (PIx125 <= dir && dir < PIx175)
    {
      scaleX = -(Math.Cos(dir) / Math.Sin(dir));
      scaleY = -1;
    }
    else if (PIx75 <= dir && dir < PIx125)
    {
      scaleX = -1;
      scaleY = -(Math.Sin(dir) / Math.Cos(dir));
    }
    else
    {
      scaleX = 1;
      scaleY = (Math.Sin(dir) / Math.Cos(dir));
    }

    int tempX = 0;
    int tempY = 0;
    int index = 0;

    int maxLoop = dist == 0 ? 10000 : (int)(dist / Math.Sqrt(scaleX * scaleX + scaleY * scaleY));

    do
    {
      // Pixel positions are divided by 16 to get the tile under each step.
      tempX = (startX + (int)(scaleX * index)) / 16;
      tempY = (startY + (int)(scaleY * index)) / 16;
      if (Map.isBlocking(tempX, tempY))
      {
        // On a hit it backs up one step to report the free tile before the wall. A hit at the very
        // first step falls back to the start tile.
        index--;
        if (index < 0)
        {
          tempX = startX / 16;
          tempY = startY / 16;
        }
        else
        {
          tempX = (startX + (int)(scaleX * index)) / 16;
          tempY = (startY + (int)(scaleY * index)) / 16;
        }
        // Forces the loop to end after the increment below.
        index = maxLoop;
      }
      index++;
    }
    while (index < maxLoop);
    return new Point(tempX, tempY);
  }

  /// <summary>
  /// Tests the straight pixel line from a to b against the map edge, the mask and actors other than
  /// except. On the first hit it writes that pixel into bx and by and returns true. It returns
  /// false with b unchanged when the whole line is clear.
  /// </summary>
  public static bool SweepFastWithActor(int ax, int ay, ref int bx, ref int by, Actor except = null)
  {
    // A zero-length sweep only tests the point for map edge and mask. Actors are not checked in
    // this case.
    if (ax == bx && ay == by)
    {
      if (bx < 0 || by < 0 || bx >= mapBmpWidth || by >= mapBmpHeight)
      {
        return true;
      }
      if (mapMask_fast.isMaskBlocking(bx, by))
      {
        return true;
      }
    }
    else
    {
      int maxLoop = 0;
      double scaleX = 0;
      double scaleY = 0;

      int tempX = 0;
      int tempY = 0;

      //コイツは描くか?
      bool isDraw = true;
      // Starting at 0 and running to maxLoop inclusive tests both end points. Example: (0,0) to
      // (3,1) tests (0,0), (1,0), (2,0) and (3,1).
      int index = 0;

      //増減値
      int w = bx - ax; if (w < 0) w = -w;
      int h = by - ay; if (h < 0) h = -h;
      if (w > h)
      {
        maxLoop = w;
        scaleX = (bx - ax > 0 ? 1 : -1);
        scaleY = (by - ay) / (double)maxLoop;
      }
      else
      {
        maxLoop = h;
        scaleX = (bx - ax) / (double)maxLoop;
        scaleY = (by - ay > 0 ? 1 : -1);
      }

      while (isDraw)
      {
        tempX = (int)(ax + scaleX * index);
        tempY = (int)(ay + scaleY * index);
        if (tempX < 0 || tempY < 0 || tempX >= mapBmpWidth || tempY >= mapBmpHeight)
        {
          bx = tempX;
          by = tempY;
          return true;
        }
        if (mapMask_fast.isMaskBlocking(tempX, tempY))
        {
          bx = tempX;
          by = tempY;
          return true;
        }
        // Any actor at the pixel other than except stops the sweep, so a shooter can exclude
        // itself.
        if (Actor.ActorAt(tempX, tempY, false, except) != null)
        {
          bx = tempX;
          by = tempY;
          return true;
        }
        index++;
        isDraw = index <= maxLoop;
      }
    }
    // Reached only when no test hit, so b keeps the caller's target.
    return false;
  }

  /// <summary>
  /// Yes/no line-of-sight test from a to b against the map edge and mask. It walks the same pixels
  /// as the sweeps above but reports no hit point.
  /// </summary>
  public static bool SweepFast(int ax, int ay, int bx, int by)
  {
    if (ax == bx && ay == by)
    {
      if (bx < 0 || by < 0 || bx >= mapBmpWidth || by >= mapBmpHeight)
      {
        return true;
      }
      if (mapMask_fast.isMaskBlocking(bx, by))
      {
        return true;
      }
    }
    else
    {
      int maxLoop = 0;
      double scaleX = 0;
      double scaleY = 0;

      int tempX = 0;
      int tempY = 0;

      //コイツは描くか?
      bool isDraw = true;
      int index = 0;

      //増減値
      int w = bx - ax; if (w < 0) w = -w;
      int h = by - ay; if (h < 0) h = -h;
      if (w > h)
      {
        maxLoop = w;
        scaleX = (bx - ax > 0 ? 1 : -1);
        scaleY = (by - ay) / (double)maxLoop;
      }
      else
      {
        maxLoop = h;
        scaleX = (bx - ax) / (double)maxLoop;
        scaleY = (by - ay > 0 ? 1 : -1);
      }

      while (isDraw)
      {
        tempX = (int)(ax + scaleX * index);
        tempY = (int)(ay + scaleY * index);
        if (tempX < 0 || tempY < 0 || tempX >= mapBmpWidth || tempY >= mapBmpHeight)
        {
          return true;
        }
        if (mapMask_fast.isMaskBlocking(tempX, tempY))
        {
          return true;
        }
        index++;
        isDraw = index <= maxLoop;
      }
    }
    return false;
  }

  /// <summary>
  /// Same walk as SweepFast, but on a hit it writes the blocking pixel into bx and by. The sonar
  /// uses it both to shorten rays and to test actor visibility.
  /// </summary>
  public static bool SweepFastAnyWall(int ax, int ay, ref int bx, ref int by)
  {
    if (ax == bx && ay == by)
    {
      if (bx < 0 || by < 0 || bx >= mapBmpWidth || by >= mapBmpHeight)
      {
        return true;
      }
      if (mapMask_fast.isMaskBlocking(bx, by))
      {
        return true;
      }
    }
    else
    {
      int maxLoop = 0;
      double scaleX = 0;
      double scaleY = 0;
      int tempX = 0;
      int tempY = 0;
      bool isDraw = true;
      int index = 0;
      int w = bx - ax;
      if (w < 0) w = -w;
      int h = by - ay;
      if (h < 0) h = -h;
      if (w > h)
      {
        maxLoop = w;
        scaleX = (bx - ax > 0 ? 1 : -1);
        scaleY = (by - ay) / (double)maxLoop;
      }
      else
      {
        maxLoop = h;
        scaleX = (bx - ax) / (double)maxLoop;
        scaleY = (by - ay > 0 ? 1 : -1);
      }
      // The hit coordinates can lie just outside the map when the edge stops the walk, so callers
      // that index with them clamp them first.
      while (isDraw)
      {
        tempX = (int)(ax + scaleX * index);
        tempY = (int)(ay + scaleY * index);
        if (tempX < 0 || tempY < 0 || tempX >= mapBmpWidth || tempY >= mapBmpHeight)
        {
          bx = tempX;
          by = tempY;
          return true;
        }
        if (mapMask_fast.isMaskBlocking(tempX, tempY))
        {
          bx = tempX;
          by = tempY;
          return true;
        }
        index++;
        isDraw = index <= maxLoop;
      }
    }
    return false;
  }

  /// <summary>
  /// Line test identical to SweepFast: true if the map edge or any mask pixel lies on the line from
  /// a to b, end points included.
  /// </summary>
  public static bool SweepFastWall(int ax, int ay, int bx, int by)
  {
    if (ax == bx && ay == by)
    {
      if (bx < 0 || by < 0 || bx >= mapBmpWidth || by >= mapBmpHeight)
      {
        return true;
      }
      if (mapMask_fast.isMaskBlocking(bx, by))
      {
        return true;
      }
    }
    else
    {
      int maxLoop = 0;
      double scaleX = 0;
      double scaleY = 0;

      int tempX = 0;
      int tempY = 0;

      //コイツは描くか?
      bool isDraw = true;
      int index = 0;

      //増減値
      int w = bx - ax; if (w < 0) w = -w;
      int h = by - ay; if (h < 0) h = -h;
      if (w > h)
      {
        maxLoop = w;
        scaleX = (bx - ax > 0 ? 1 : -1);
        scaleY = (by - ay) / (double)maxLoop;
      }
      else
      {
        maxLoop = h;
        scaleX = (bx - ax) / (double)maxLoop;
        scaleY = (by - ay > 0 ? 1 : -1);
      }

      while (isDraw)
      {
        tempX = (int)(ax + scaleX * index);
        tempY = (int)(ay + scaleY * index);
        if (tempX < 0 || tempY < 0 || tempX >= mapBmpWidth || tempY >= mapBmpHeight)
        {
          return true;
        }
        if (mapMask_fast.isMaskBlocking(tempX, tempY))
        {
          return true;
        }
        index++;
        isDraw = index <= maxLoop;
      }
    }
    return false;
  }

  /// <summary>
  /// Draws a 15 × 15 cursor frame centred on pos. index picks the frame from a horizontal strip.
  /// Positions outside the render area draw nothing.
  /// </summary>
  public static void DrawCursor(Point pos, int index)
  {
    if (cursor_visible && pos.X >= 0 && pos.X < Gfx.Scr.RenderW && pos.Y >= 0 && pos.Y < Gfx.Scr.RenderH)
    {
      // Source x is index × 15, so frames sit side by side in cursor_bmp.
      workfield.DrawImage(cursor_bmp, new Rectangle(pos.X - 7, pos.Y - 7, 15, 15), index * 15, 0, 15, 15, GraphicsUnit.Pixel);
    }
  }

  /// <summary>
  /// Draws text with the 7 × 9 main font at a 6 px advance, so glyphs overlap by one column. Glyphs
  /// are raised 2 px from y. Alignment positions the string so it starts at x, ends at x, or is
  /// centred on x.
  /// </summary>
  public static void DrawString(int x, int y, string text, int align = TextAlign.Left)
  {
    char[] text_array = text.ToCharArray();
    switch (align)
    {
      case TextAlign.Left: // Left
        for (int i = 0; i < text.Length; i++)
        {
          // Left: character i starts at x + 6i.
          DrawChar(x + i * 6, y - 2, text_array[i]);
        }
        break;
      // Right: the string is shifted left by its full width, so the last glyph ends at x.
      case TextAlign.Right: // Right
        for (int i = 0; i < text.Length; i++)
        {
          DrawChar(x - (text.Length * 6) + (i * 6), y - 2, text_array[i]);
        }
        break;
      // Center: shifted by half the width, rounded down.
      case TextAlign.Center: // Center
        for (int i = 0; i < text.Length; i++)
        {
          DrawChar(x - ((text.Length * 6) / 2) + (i * 6), y - 2, text_array[i]);
        }
        break;
    }
  }

  /// <summary>
  /// Maps a character to its cell in font_main and draws it. Printable ASCII uses its own code. The
  /// listed accented letters, either case, share cells 128..137. Control codes and any other
  /// character fall back to '?'.
  /// </summary>
  private static void DrawChar(int x, int y, char chr)
  {
    // Only characters outside 32..127 need remapping.
    if (chr < 32 || chr >= 128)
    {
      switch (chr)
      {
        case 'Á':
        case 'á':
          chr = (char)128;
          break;
        case 'É':
        case 'é':
          chr = (char)129;
          break;
        case 'Í':
        case 'í':
          chr = (char)130;
          break;
        case 'Ó':
        case 'ó':
          chr = (char)131;
          break;
        case 'Ö':
        case 'ö':
          chr = (char)132;
          break;
        case 'Ő':
        case 'ő':
          chr = (char)133;
          break;
        case 'Ú':
        case 'ú':
          chr = (char)134;
          break;
        case 'Ü':
        case 'ü':
          chr = (char)135;
          break;
        case 'Ű':
        case 'ű':
          chr = (char)136;
          break;
        case 'ß':
          chr = (char)137;
          break;
        default:
          chr = '?';
          break;
      }
    }
    // The sheet is 16 cells wide, each 7 × 9. Example: 'A' (65) sits in column 1, row 4, at source
    // (7, 36).
    int tx = (chr % 16) * 7;
    int ty = (chr / 16) * 9;
    workfield.DrawImage(font_main, new Rectangle(x, y, 7, 9), tx, ty, 7, 9, GraphicsUnit.Pixel);
  }

  /// <summary>
  /// Draws a string with the 8 × 13 digit font. Only Left and Right alignment are handled.
  /// </summary>
  private static void DrawDigits(int x, int y, string text, int align = TextAlign.Left)
  {
    char[] text_array = text.ToCharArray();
    switch (align)
    {
      case TextAlign.Left: // Left
        for (int i = 0; i < text.Length; i++)
        {
          DrawDigit(x + i * 8, y, text_array[i]);
        }
        break;
      case TextAlign.Right: // Right
        for (int i = 0; i < text.Length; i++)
        {
          DrawDigit(x - (text.Length * 8) + (i * 8), y, text_array[i]);
        }
        break;
      // Center and any other value draw nothing.
      default:
        return;
    }
  }

  /// <summary>
  /// Picks a digit-font cell from a character code. '0'..'9' use cells 1..10 and '-' uses cell 11.
  /// Anything else, including spaces from padding, uses cell 0.
  /// </summary>
  private static void DrawDigit(int x, int y, int chr)
  {
    int tx = 0;
    // Example: '7' (55) gives cell 8, source x 64.
    if (48 <= chr && chr <= 57)
    {
      tx = chr - 47;
    }
    if (chr == 45)
    {
      tx = 11;
    }
    workfield.DrawImage(font_digit, new Rectangle(x, y, 8, 13), tx * 8, 0, 8, 13, GraphicsUnit.Pixel);
  }

  /// <summary>
  /// Draws text with the 9 × 16 font_dos sheet at a 9 px advance, with no remapping.
  /// </summary>
  public static void DrawDOSString(int x, int y, string text)
  {
    char[] text_array = text.ToCharArray();
    for (int i = 0; i < text.Length; i++)
    {
      DrawDOSChar(x + i * 9, y, text_array[i]);
    }
  }

  /// <summary>
  /// The sheet is 32 cells per row. Example: 'A' (65) sits in column 1, row 2, at source (9, 32).
  /// </summary>
  private static void DrawDOSChar(int x, int y, char chr)
  {
    // Codes 255 and above are skipped, though the caller still advances past them.
    if ('\0' <= chr && chr < (char)255)
    {
      workfield.DrawImage(font_dos, new Rectangle(x, y, 9, 16), (chr % 32) * 9, (chr / 32) * 16, 9, 16, GraphicsUnit.Pixel);
    }
  }

  /// <summary>
  /// Blends a colour into the floor bitmap at a map pixel, 75 % old and 25 % new. The alpha
  /// argument does not affect the result. Uses GetPixel and SetPixel, so mapBack_bmp must not be
  /// locked.
  /// </summary>
  public static void DrawTransparentPixel(int x, int y, double alpha, int r, int g, int b)
  {
    // Bounds come from the mask bitmap, which CreateWorld sizes the same as the floor.
    if (0 <= x && x < mapMask_bmp.Width && 0 <= y && y < mapMask_bmp.Height)
    {
      Color temp = mapBack_bmp.GetPixel(x, y);
      mapBack_bmp.SetPixel(x, y, Color.FromArgb(
        (int)(temp.R * 0.75 + r * 0.25),
        (int)(temp.G * 0.75 + g * 0.25),
        (int)(temp.B * 0.75 + b * 0.25)
        ));
    }
  }

  /// <summary>
  /// Applies a blast to a filled circle of map pixels, one vertical run per column. Walls matching
  /// the force are removed, and the floor darkens more towards the centre.
  /// </summary>
  public static void BlastCircle(int x, int y, int radius, int force)
  {
    int up,
      down,
      half,
      radius2 = radius * radius;
    // The centre column spans the full diameter, and the loop adds the mirrored columns on both
    // sides.
    BlastLines(x, y - radius, y + radius, x, y, radius, force);
    for (int i = 1; i <= radius; i++)
    {
      // Half-height of the column i pixels from the centre. Example: radius 5 and i = 3 give √16 =
      // 4, so rows y − 4..y + 4.
      half = (int)Math.Sqrt(radius2 - i * i);
      up = y - half;
      down = y + half;
      BlastLines(x + i, up, down, x, y, radius, force);
      BlastLines(x - i, up, down, x, y, radius, force);
    }
  }

  /// <summary>
  /// Processes one vertical run of a blast. Each in-map pixel may lose its wall and then has its
  /// floor colour scaled by distance from the centre.
  /// </summary>
  private static void BlastLines(int x, int y1, int y2, int center_x, int center_y, int radius, int force)
  {
    for (int i = y1; i <= y2; i++)
    {
      if (0 <= x && x < mapWall_bmp.Width &&
        0 <= i && i < mapWall_bmp.Height)
      {
        // Force 1 tests isBlockSoft, 2 isBlockMedium and 3 isBlockHard. A matching pixel is
        // cleared to transparent in the wall layer and removed from the mask, so traces pass
        // through it afterwards.
        switch (force)
        {
          case 1:
            if (mapMask_fast.isBlockSoft(x, i))
            {
              mapWall_fast.SetPixelRGBA(x, i, 0, 0, 0, 0);
              mapMask_fast.DestroyWall(x, i);
            }
            break;
          case 2:
            if (mapMask_fast.isBlockMedium(x, i))
            {
              mapWall_fast.SetPixelRGBA(x, i, 0, 0, 0, 0);
              mapMask_fast.DestroyWall(x, i);
            }
            break;
          case 3:
            if (mapMask_fast.isBlockHard(x, i))
            {
              mapWall_fast.SetPixelRGBA(x, i, 0, 0, 0, 0);
              mapMask_fast.DestroyWall(x, i);
            }
            break;
        }
        int xdif = center_x - x,
          ydif = center_y - i;
        // Darkening factor runs from 0.5 at the centre to 1.0 at the rim. Example: halfway out
        // gives 0.75.
        double rad_dif = Math.Sqrt(xdif * xdif + ydif * ydif) / radius / 2 + 0.5;
        Color temp = mapBack_bmp.GetPixel(x, i);
        mapBack_bmp.SetPixel(x, i, Color.FromArgb((int)(temp.R * rad_dif), (int)(temp.G * rad_dif), (int)(temp.B * rad_dif)));
      }
    }
  }

  /// <summary>
  /// Single-pixel blast with the same force rules as BlastLines. Optionally it darkens the four
  /// neighbours in the wall layer by 64 per channel.
  /// </summary>
  public static void BlastDot(int x, int y, int force, bool smut = false)
  {
    if (0 <= x && x < mapMask_bmp.Width && 0 <= y && y < mapMask_bmp.Height)
    {
      switch (force)
      {
        case 1:
          if (mapMask_fast.isBlockSoft(x, y))
          {
            mapWall_fast.SetPixelRGBA(x, y, 0, 0, 0, 0);
            mapMask_fast.DestroyWall(x, y);
          }
          break;
        case 2:
          if (mapMask_fast.isBlockMedium(x, y))
          {
            mapWall_fast.SetPixelRGBA(x, y, 0, 0, 0, 0);
            mapMask_fast.DestroyWall(x, y);
          }
          break;
        case 3:
          if (mapMask_fast.isBlockHard(x, y))
          {
            mapWall_fast.SetPixelRGBA(x, y, 0, 0, 0, 0);
            mapMask_fast.DestroyWall(x, y);
          }
          break;
      }
      // Each neighbour is guarded against the map edge on its own, so blasts on a border pixel
      // still smudge the inside neighbours.
      if (smut)
      {
        if (0 < x) mapWall_fast.SubPixelRGB(x - 1, y, 64, 64, 64);
        if (x < mapBmpWidth - 1) mapWall_fast.SubPixelRGB(x + 1, y, 64, 64, 64);
        if (0 < y) mapWall_fast.SubPixelRGB(x, y - 1, 64, 64, 64);
        if (y < mapBmpHeight - 1) mapWall_fast.SubPixelRGB(x, y + 1, 64, 64, 64);
      }
    }
  }

  /// <summary>
  /// 16 × 16 wall textures from LoadTextures. Render3D samples their columns and rows 0..15, using
  /// the second tile for rays that left the map.
  /// </summary>
  private static Bitmap mapWallTile1_bmp = null;
  private static FastBitmap mapWallTile1_fast = null;
  private static Bitmap mapWallTile2_bmp = null;
  private static FastBitmap mapWallTile2_fast = null;
  public static Color mat_transp = Color.FromArgb(0xFF, 0xFF, 0xFF);
  public static Color mat_light = Color.FromArgb(0x00, 0xFF, 0x00);
  public static Color mat_medium = Color.FromArgb(0x00, 0x00, 0xFF);
  public static Color mat_hard = Color.FromArgb(0xFF, 0x00, 0x00);
  public static Color mat_solid = Color.FromArgb(0x00, 0x00, 0x00);

  /// <summary>
  /// Holds the fixed render resolution and the rectangle the frame is scaled into on the window,
  /// and switches between windowed and fullscreen layouts.
  /// </summary>
  public static class Scr
  {
    private static bool bFullscreen = false;

    /// <summary>
    /// Internal frame size that every render path and workfield_bmp use.
    /// </summary>
    public static Rectangle Render = new Rectangle(0, 0, 320, 240);
    /// <summary>
    /// Target area on the window. Windowed it is twice the render size; fullscreen it is the
    /// largest centred area with the same aspect.
    /// </summary>
    public static Rectangle Display = new Rectangle(0, 0, 640, 480);

    public static int RenderW = 320;
    public static int RenderH = 240;
    /// <summary>
    /// Half sizes, used as the screen centre in many places. Fullscreen recomputes them from
    /// RenderW and RenderH.
    /// </summary>
    public static int RenderWp2 = RenderW / 2;
    public static int RenderHp2 = RenderH / 2;
    public static int DisplayX = 0;
    public static int DisplayY = 0;
    public static int DisplayW = 640;
    public static int DisplayH = 480;

    /// <summary>
    /// Flips between the two modes using the stored flag.
    /// </summary>
    public static void ToggleFullscreen()
    {
      if (bFullscreen)
      {
        Gfx.Scr.Fullscreen(false);
      }
      else
      {
        Gfx.Scr.Fullscreen(true);
      }
    }

    /// <summary>
    /// Resizes the window and display rectangle for the requested mode, rebuilds the back buffer
    /// and stores the choice in the engine config. Asking for the mode already active changes
    /// nothing but the trailing recompute.
    /// </summary>
    public static void Fullscreen(bool SwitchOn)
    {
      if (SwitchOn)
      {
        if (!bFullscreen)
        {
          int iWidth = Screen.PrimaryScreen.Bounds.Width;
          int iHeight = Screen.PrimaryScreen.Bounds.Height;
          // Fullscreen is refused if the primary screen is smaller than the render size or no form
          // is attached.
          if (iWidth >= Gfx.Scr.RenderW && iHeight >= Gfx.Scr.RenderH && Gfx.TargetForm != null)
          {
            // A screen exactly the render size is used 1:1.
            if (iWidth == Gfx.Scr.RenderW && iHeight == Gfx.Scr.RenderH)
            {
              Gfx.Scr.DisplayW = iWidth;
              Gfx.Scr.DisplayH = iHeight;
              Gfx.Scr.DisplayX = 0;
              Gfx.Scr.DisplayY = 0;
            }
            else if (((double)Gfx.Scr.RenderW / Gfx.Scr.RenderH) * iHeight <= iWidth)
            {
              // Screen wider than the render aspect: full height with side bars. Example: 1920 ×
              // 1080 gives 1440 × 1080 at x = 240.
              Gfx.Scr.DisplayW = (int)(((double)Gfx.Scr.RenderW / Gfx.Scr.RenderH) * iHeight);
              Gfx.Scr.DisplayH = iHeight;
              Gfx.Scr.DisplayX = (int)Math.Round((iWidth - Gfx.Scr.DisplayW) / 2d);
              Gfx.Scr.DisplayY = 0;
            }
            else
            {
              // Screen taller than the aspect: full width with top and bottom bars. Example: 1280
              // × 1024 gives 1280 × 960 at y = 32.
              Gfx.Scr.DisplayW = iWidth;
              Gfx.Scr.DisplayH = (int)(((double)Gfx.Scr.RenderH / Gfx.Scr.RenderW) * iWidth);
              Gfx.Scr.DisplayX = 0;
              Gfx.Scr.DisplayY = (int)Math.Round((iHeight - Gfx.Scr.DisplayH) / 2d);
            }
            // The borderless window covers the whole screen, and the frame is drawn inside the
            // Display rectangle.
            Gfx.TargetForm.FormBorderStyle = System.Windows.Forms.FormBorderStyle.None;
            Gfx.TargetForm.Left = 0;
            Gfx.TargetForm.Top = 0;
            Gfx.TargetForm.ClientSize = new System.Drawing.Size(iWidth, iHeight);
            Gfx.Scr.Display.X = Gfx.Scr.DisplayX;
            Gfx.Scr.Display.Y = Gfx.Scr.DisplayY;
            Gfx.Scr.Display.Width = Gfx.Scr.DisplayW;
            Gfx.Scr.Display.Height = Gfx.Scr.DisplayH;
            // The old buffer was sized to the previous Display rectangle, so it is replaced.
            InitScreenBuffer(true);
            bFullscreen = true;
            Scene.cfgEngine.WriteBool("Screen", "FullScreen", true);
          }
          else
          {
            System.Windows.Forms.MessageBox.Show("Failed to switch to fullscreen mode");
          }
        }
      }
      else
      {
        // Returns to a bordered window at twice the render size, centred on the primary screen.
        if (bFullscreen && Gfx.TargetForm != null)
        {
          Gfx.Scr.DisplayW = Gfx.Scr.RenderW * 2;
          Gfx.Scr.DisplayH = Gfx.Scr.RenderH * 2;
          Gfx.Scr.DisplayX = 0;
          Gfx.Scr.DisplayY = 0;
          Gfx.TargetForm.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedSingle;
          Gfx.TargetForm.ClientSize = new System.Drawing.Size(Gfx.Scr.DisplayW, Gfx.Scr.DisplayH);
          Gfx.TargetForm.Left = System.Windows.Forms.Screen.PrimaryScreen.Bounds.Width / 2 - Gfx.TargetForm.Width / 2;
          Gfx.TargetForm.Top = System.Windows.Forms.Screen.PrimaryScreen.Bounds.Height / 2 - Gfx.TargetForm.Height / 2;
          Gfx.Scr.Display.X = Gfx.Scr.DisplayX;
          Gfx.Scr.Display.Y = Gfx.Scr.DisplayY;
          Gfx.Scr.Display.Width = Gfx.Scr.DisplayW;
          Gfx.Scr.Display.Height = Gfx.Scr.DisplayH;
          InitScreenBuffer(true);
          bFullscreen = false;
          // Save config
          Scene.cfgEngine.WriteBool("Screen", "FullScreen", false);
        }
      }
      // Runs after either branch, keeping the half sizes and the Render rectangle consistent with
      // RenderW and RenderH.
      RenderWp2 = RenderW / 2;
      RenderHp2 = RenderH / 2;
      Render.Width = RenderW;
      Render.Height = RenderH;
    }

    /// <summary>
    /// Allocates the back buffer for the window, sized to the Display rectangle. With bDispose set,
    /// it first disposes any existing buffer. It needs currentContext, which InitDisplay sets
    /// before its first call.
    /// </summary>
    public static void InitScreenBuffer(bool bDispose)
    {
      if (bDispose)
      {
        if (myBuffer != null)
        {
          myBuffer.Dispose();
        }
      }
      if (TargetForm != null)
      {
        // The form's graphics are taken anew for the current window size.
        TargetGraphics = TargetForm.CreateGraphics();
        // Only the Display rectangle is buffered, so window areas outside it are not repainted by
        // RenderBufferToForm.
        myBuffer = currentContext.Allocate(TargetGraphics, Gfx.Scr.Display);
        myBuffer.Graphics.SmoothingMode = SmoothingMode.None;
        myBuffer.Graphics.InterpolationMode = InterpolationMode.NearestNeighbor;
        // Source copy with nearest-neighbour interpolation makes the scaled frame overwrite the
        // buffer with hard-edged pixels and no blending.
        myBuffer.Graphics.CompositingMode = CompositingMode.SourceCopy;
        myBuffer.Graphics.CompositingQuality = CompositingQuality.Invalid;
      }
    }
  }

  /// <summary>
  /// Integer alignment codes for DrawString and DrawDigits. DrawDigits draws nothing for Center.
  /// </summary>
  public static class TextAlign
  {
    public const int Left = 0;
    public const int Center = 1;
    public const int Right = 2;
  }
}
