namespace BasicStructs
{
    /// <summary>
    /// A struct storing the information of a sound.
    /// </summary>
    public struct SndInfo
    {
        /// <summary>
        /// The file.
        /// </summary>
        public string File;

        /// <summary>
        /// The volume.
        /// </summary>
        public float Volume;

        /// <summary>
        /// Sound struct constructor.
        /// </summary>
        /// <param name="File"></param>
        /// <param name="Volume"></param>
        public SndInfo(string File, float Volume)
        {
            // The parameters shadow the fields, so this. is required to assign the fields rather
            // than the arguments.
            this.File = File;
            this.Volume = Volume;
        }
    }
}
