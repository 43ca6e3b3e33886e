// Stand-in for the irrKlang sound engine (IrrKlang namespace): this machine has no sound device,
// so nothing is heard. Play2D/Play3D still open every file through the added file factories and
// read it, as the real engine does; a name that can't be opened gives null, and so does a sound
// that is neither looped nor started paused, which the caller can't track.
using System;
using System.Collections.Generic;
using System.IO;

namespace IrrKlang
{
    public struct Vector3D
    {
        public float X, Y, Z;

        public Vector3D(float x, float y, float z)
        {
            X = x;
            Y = y;
            Z = z;
        }
    }

    public interface IFileFactory
    {
        Stream openFile(string filename);
    }

    public class ISound
    {
        public float Volume = 1f;
        public bool Paused;
        public float PlaybackSpeed = 1f;
        public bool Looped;
        public Vector3D Position;

        public void Stop()
        {
            Paused = true;
        }

        public void Dispose()
        {
            Stop();
        }
    }

    public class ISoundEngine
    {
        private readonly List<IFileFactory> factories = new List<IFileFactory>();

        public float Default3DSoundMinDistance = 1f;

        public void AddFileFactory(IFileFactory fileFactory)
        {
            factories.Add(fileFactory);
        }

        // Nothing is heard, so distance and the listener change nothing.
        public void SetRolloffFactor(float rolloff) { }
        public void SetListenerPosition(Vector3D pos, Vector3D lookDir, Vector3D velPerSecond, Vector3D upVector) { }

        public ISound Play2D(string soundFileName, bool playLooped = false, bool startPaused = false)
        {
            return Play3D(soundFileName, 0, 0, 0, playLooped, startPaused);
        }

        public ISound Play3D(string soundFileName, float posX, float posY, float posZ, bool playLooped = false, bool startPaused = false)
        {
            if (!Load(soundFileName) || !(playLooped || startPaused)) return null;
            ISound sound = new ISound();
            sound.Looped = playLooped;
            sound.Paused = startPaused;
            sound.Position = new Vector3D(posX, posY, posZ);
            return sound;
        }

        /// <summary>
        /// Reads the whole file through the first factory that opens it.
        /// </summary>
        private bool Load(string soundFileName)
        {
            foreach (IFileFactory factory in factories)
            {
                try
                {
                    using (Stream stream = factory.openFile(soundFileName))
                    {
                        if (stream != null)
                        {
                            stream.CopyTo(Stream.Null);
                            return true;
                        }
                    }
                }
                catch (IOException) { }
            }
            return false;
        }
    }
}
