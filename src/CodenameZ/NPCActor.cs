/*
 * Abstract Actor subclass that records its starting position and carries a player-seen flag plus
 * sight and feel distances.
 */
using System.Windows.Forms;

using System.Drawing;
using IrrKlang;

namespace CodenameZ
{
    public abstract class NPCActor : Actor
    {
        protected bool see_player = false;
        protected Point start_pos = new Point();
        public int SeeDistance = 200;
        public int FeelDistance = 24;

        public NPCActor ( int x, int y ) : base(x,y) {
            start_pos = new Point(x, y);
        }
    }
}
