/*
 * Shared integer codes for actor draw layers, from floor up to ceiling, which Render matches
 * against each actor's Layer.
 */
using System.Windows.Forms;

using IrrKlang;

namespace CodenameZ
{
    public abstract partial class Actor
    {
        // Layers:
        public const int LAYER_FLOOR = 0;
        public const int LAYER_FEET = 1;
        public const int LAYER_TORSO = 2;
        public const int LAYER_CEILING = 3;

        // Actor types:
        public const int ACT_PLAYER = 0;
        public const int ACT_NPC = 1;
    }
}
