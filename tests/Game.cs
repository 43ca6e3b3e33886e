using System;
using System.Drawing;
using System.IO;
using System.Windows.Forms;
using CodenameZ;
using Xunit;

// The game keeps its state in static classes, so the tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace CodenameZ.Tests
{
    /// <summary>
    /// Sets up the display and loads the shipped map once, the way Scene.Init and BackWork_DoWork
    /// do, on keyboard and mouse.
    /// </summary>
    static class Game
    {
        static bool loaded;

        public static Player Load()
        {
            if (!loaded)
            {
                Scene.AppPath = AppDomain.CurrentDomain.BaseDirectory.TrimEnd(System.IO.Path.DirectorySeparatorChar) + System.IO.Path.DirectorySeparatorChar;
                Scene.useJoystick = false;
                Input.TargetForm = Gfx.TargetForm = new Form { ClientSize = new Size(640, 480) };
                Weapon.InitClasses();
                Gfx.InitDisplay();
                Map.Load("map_001");
                loaded = true;
            }
            Scene.gmCurrentScreen = Scene.SCREEN_GAME;
            Scene.gmPaused = false;
            Gfx.showMenu = 0;
            return Scene.player;
        }

        /// <summary>
        /// Runs a step with Scene.AppPath in a new temporary folder, removed afterwards.
        /// </summary>
        public static void InTempAppPath(Action step)
        {
            string appPath = Scene.AppPath;
            Scene.AppPath = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString()) + Path.DirectorySeparatorChar;
            Directory.CreateDirectory(Scene.AppPath);
            try { step(); }
            finally
            {
                Directory.Delete(Scene.AppPath, true);
                Scene.AppPath = appPath;
            }
        }

        /// <summary>
        /// Runs a step of the main loop's logic with the map bitmaps locked, as RenderScreen does.
        /// </summary>
        public static void Locked(Action step)
        {
            Gfx.mapMask_fast.LockImage();
            Gfx.mapWall_fast.LockImage();
            try { step(); }
            finally
            {
                Gfx.mapWall_fast.UnlockImage();
                Gfx.mapMask_fast.UnlockImage();
            }
        }
    }
}
