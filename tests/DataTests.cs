/*
 * Checks the shipped game data against fixed expectations: the map and its actors, textures and
 * sounds read from the archive, the Engine.ini reader and writer, and path finding and blocking on
 * the map. Every map test calls Game.Load. It loads the display and map once per run and resets
 * the screen, pause and menu state on each call, so the tests can run in any order but never in
 * parallel. Queries in pixel space run inside Game.Locked, which holds the fast map bitmaps locked
 * the way the main loop does.
 */
using System;
using System.Drawing;
using System.IO;
using System.Linq;
using CodenameZ;
using IrrKlang;
using VPacKer;
using Xunit;

namespace CodenameZ.Tests
{
    /// <summary>
    /// The shipped map, textures, sounds and Engine.ini.
    /// </summary>
    public class DataTests
    {
        [Fact]
        public void MapLoadsWithItsActorsFromTheShippedFiles()
        {
            // Load returns the player at the map's spawn point, which the next lines pin to (24,
            // 120).
            var player = Game.Load();
            Assert.True(Map.Loaded);
            Assert.Equal(80, Map.Width);
            Assert.Equal(new Point(24, 120), new Point(player.x, player.y));
            Assert.Equal(4, Actor.item.Count(a => a is npc_turret));
            // Pickups are checked against a lower bound only, while every other actor kind must
            // match exactly.
            Assert.True(Actor.item.Count(a => a is item_pickup) >= 43);
            Assert.Equal(41, Actor.item.Count(a => a is NPCWalker));
            Assert.Equal(52, Actor.item.Count(a => a is obj_barrel));
            Assert.Contains(Light.item, l => l.active && l.type == Light.TYPE_STATIC);
        }

        [Fact]
        public void TexturesLoadFromTheArchive()
        {
            Game.Load();
            Assert.False(Scene.KillApp);
            Assert.Equal(new Size(240, 150), Gfx.sprite_objects.Size);
            Assert.Equal(new Size(320, 240), Gfx.bg_intro_vblogo.Size);
        }

        [Fact]
        public void SoundPlaysThroughTheFileFactoryFromTheArchive()
        {
            Game.Load();
            SoundEngine.Init();
            var engine = new ISoundEngine();
            engine.AddFileFactory(new MyIrrKlangFileFactory());
            int opened = VpkFileStream.FileOpenCount;
            // Play2D is asked not to loop and to start paused. A non-null sound means the file
            // factory found the file in the archive, and it must have opened exactly one stream
            // for it.
            Assert.NotNull(engine.Play2D("sfx/cheat.wav", false, true));
            Assert.Equal(opened + 1, VpkFileStream.FileOpenCount);
            // A name the archive lacks makes Play3D return null rather than throw.
            Assert.Null(engine.Play3D("sfx/no_such_sound.wav", 0, 0, 0));
        }

        [Fact]
        public void ArchiveOpenFailsWhenMissing()
        {
            Assert.False(new VpkReader().Open(Path.Combine(Path.GetTempPath(), "missing.vpk"), new byte[32]));
        }

        [Fact]
        public void EngineIniRoundTrips()
        {
            string path = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".ini");
            var ini = new Ini.IniFile(path);
            Assert.False(ini.Exists);
            // The first write relies on the current section and the second names its section
            // directly; both must reach the file that the second instance reads.
            ini.CurrentSection = "Screen";
            ini.WriteBool("FullScreen", true);
            ini.WriteBool("Dev", "FramePerSec", false);

            var again = new Ini.IniFile(path);
            Assert.True(again.Exists);
            Assert.True(again.ReadBool("Screen", "FullScreen"));
            Assert.False(again.ReadBool("Dev", "FramePerSec"));
            // A key that was never written reads back as false.
            Assert.False(again.ReadBool("Dev", "CollisionBoxes"));
            File.Delete(path);
        }

        [Fact]
        public void ShortestPathWalksRoundWallsOnTheShippedMap()
        {
            Game.Load();
            // From west of the wall at column 33 to east of it: the way leads through its door.
            Point[] path = Map.ShortestPath(30, 5, 36, 5, 0, true);
            Assert.Equal(new Point(30, 5), path[0]);
            Assert.Equal(new Point(36, 5), path[path.Length - 1]);
            for (int i = 1; i < path.Length; i++)
            {
                Point a = path[i - 1], b = path[i];
                Assert.False(Map.isBlocking(b.X, b.Y));
                Assert.True(Math.Abs(a.X - b.X) <= 1 && Math.Abs(a.Y - b.Y) <= 1);
                // No corner is cut on a diagonal step.
                Assert.False(Map.isBlocking(a.X, b.Y) || Map.isBlocking(b.X, a.Y));
            }
            // The door in column 33 lies between rows 20 and 22, so a path starting on row 5 must
            // detour south through it and come back.
            Assert.Contains(path, p => p.X == 33 && p.Y >= 20 && p.Y <= 22);

            // A compact path keeps the turns only; a wall or an out-of-map end gives the start.
            Assert.True(Map.ShortestPath(30, 5, 36, 5).Length < path.Length);
            // Column 33 on row 5 is wall, and x 80 is one past the last column of an 80-wide map,
            // so both calls return only the start.
            Assert.Equal(new[] { new Point(30, 5) }, Map.ShortestPath(30, 5, 33, 5));
            Assert.Equal(new[] { new Point(30, 5) }, Map.ShortestPath(30, 5, 80, 5));
            // A step limit shorter than the way finds nothing.
            Assert.Single(Map.ShortestPath(30, 5, 36, 5, 10));
        }

        [Fact]
        public void MapBlocksAtItsEdges()
        {
            Game.Load();
            Assert.True(Map.isBlocking(-1, 5));
            Assert.True(Map.isBlocking(5, -1));
            Assert.True(Map.isBlocking(80, 5));
            Assert.True(Map.isBlocking(5, 80));
            // Column 0 is the edge wall inside the map, and column 1 is the first open cell.
            Assert.True(Map.isBlocking(0, 5));
            Assert.False(Map.isBlocking(1, 5));
            Game.Locked(() =>
            {
                Assert.True(Gfx.mapIsBlocking(-1, 100));
                Assert.True(Gfx.mapIsBlocking(1280, 100));
                Assert.True(Gfx.mapIsBlocking(5, 100));
                Assert.False(Gfx.mapIsBlocking(24, 100));
                // A trace with a distance stops after that many pixels on open floor.
                Assert.Equal(new Point(123, 120), Gfx.TraceFast(24, 120, 0, 100));
                Assert.Equal(new Point(7, 7), Gfx.TraceByMap(24, 120, 0, 100));
            });
        }
    }
}
