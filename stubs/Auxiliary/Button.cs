// STAND-IN for the game maker's Auxiliary library (see Root.cs).
using System;
using Microsoft.Xna.Framework;

namespace Auxiliary
{
    public class Button
    {
        public Rectangle Rectangle;
        public bool Visible = true;
        public event Action<Button> Click;
        private string caption;

        public Button(string caption, Rectangle rectangle)
        {
            this.caption = caption;
            Rectangle = rectangle;
        }

        public void Draw()
        {
            if (!Visible)
                return;
            Primitives.DrawAndFillRectangle(Rectangle, Root.IsMouseOver(Rectangle) ? Color.LightSkyBlue : Color.LightGray, Color.Blue, 2);
            Primitives.DrawMultiLineText(caption, Rectangle, Color.Black, null, Primitives.TextAlignment.Center);
        }

        /// <summary>
        /// Raises Click on a left click over the visible button.
        /// </summary>
        public void Update()
        {
            if (Visible && Root.WasMouseLeftClick && Root.IsMouseOver(Rectangle) && Click != null)
                Click(this);
        }
    }
}
