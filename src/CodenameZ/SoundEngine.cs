using System.Windows.Forms;
using System.IO;
using IrrKlang;
using VPacKer;

namespace CodenameZ
{
    /// <summary>
    /// Opens the sound archive that MyIrrKlangFileFactory reads from. This must succeed before any
    /// sound is played.
    /// </summary>
    public static class SoundEngine
    {
        public static VpkReader vpk_sound;

        /// <summary>
        /// Key of the sound archive (placeholder, 32 bytes)
        /// </summary>
        private static readonly byte[] vpkKey = new byte[32];

        /// <summary>
        /// Loads the archived sound file
        /// </summary>
        public static void Init()
        {
            vpk_sound = new VpkReader();
            // If the archive cannot open, the game asks to exit. KillApp takes effect once the
            // main loop checks it.
            if (!vpk_sound.Open(Scene.AppPath + "sounds.vpk", vpkKey))
            {
                MessageBox.Show("'sounds.vpk' is missing! Please reinstall the game", "Critical error", MessageBoxButtons.OK, MessageBoxIcon.Error);
                Scene.KillApp = true;
                Application.Exit();
                return;
            }
        }
    }

    /// <summary>
    /// irrKlang calls openFile for every sound name, so paths like "sfx/cheat.wav" are entries
    /// inside sounds.vpk.
    /// </summary>
    public class MyIrrKlangFileFactory : IFileFactory
    {
        /// <summary>
        /// Opens a (compressed) sound file from library
        /// </summary>
        public Stream openFile(string filename)
        {
            return new VpkFileStream(SoundEngine.vpk_sound, filename);
        }
    }
}
