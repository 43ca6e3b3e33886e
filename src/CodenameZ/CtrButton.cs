using System;
using System.Drawing;

namespace CodenameZ
{
    /// <summary>
    /// Arguments of a menu button's Click: Id is the id the button was made with.
    /// </summary>
    public class ControlEvent : EventArgs
    {
        public int Id;

        public ControlEvent(int id)
        {
            Id = id;
        }
    }

    /// <summary>
    /// A menu button drawn by Gfx.RenderMenu into the render buffer; it is highlighted while the
    /// cursor is over it.
    /// </summary>
    public class CtrButton
    {
        public Rectangle Rect;
        public string Text;
        public event EventHandler Click;

        private int id;
        private bool hover = false;

        public CtrButton(int id, Rectangle rect, string text)
        {
            this.id = id;
            Rect = rect;
            Text = text;
        }

        public void PerformClick()
        {
            if (Click != null) Click(this, new ControlEvent(id));
        }

        public void MoveOne()
        {
            hover = Rect.Contains(Input.Mouse.Pos);
        }

        public void RenderOne()
        {
            if (hover) Gfx.workfield.FillRectangle(new SolidBrush(Color.FromArgb(100, 220, 0, 0)), Rect);
            Gfx.DrawString(Rect.X + Rect.Width / 2, Rect.Y + 5, Text, Gfx.TextAlign.Center);
        }
    }
}
