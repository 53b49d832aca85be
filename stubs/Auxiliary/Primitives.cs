// STAND-IN for the game maker's Auxiliary library (see Root.cs).
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace Auxiliary
{
    /// <summary>
    /// Drawing helpers over Root's sprite batch, which the game has begun before it draws the
    /// phases. A null font means FontTahomaNormal.
    /// </summary>
    public static class Primitives
    {
        public enum TextAlignment { TopLeft, Top, Center, Centered = Center }

        public static void FillRectangle(Rectangle rectangle, Color color)
        {
            Root.SpriteBatch.Draw(Root.Pixel, rectangle, color);
        }

        public static void DrawRectangle(Rectangle rectangle, Color color, int thickness)
        {
            FillRectangle(new Rectangle(rectangle.X, rectangle.Y, rectangle.Width, thickness), color);
            FillRectangle(new Rectangle(rectangle.X, rectangle.Bottom - thickness, rectangle.Width, thickness), color);
            FillRectangle(new Rectangle(rectangle.X, rectangle.Y, thickness, rectangle.Height), color);
            FillRectangle(new Rectangle(rectangle.Right - thickness, rectangle.Y, thickness, rectangle.Height), color);
        }

        public static void DrawAndFillRectangle(Rectangle rectangle, Color inner, Color outer, int thickness)
        {
            FillRectangle(rectangle, inner);
            DrawRectangle(rectangle, outer, thickness);
        }

        /// <summary>
        /// Stretches the texture over the rectangle. Every caller passes keepAspectRatio false and
        /// scaleUp true, which is all the stand-in does.
        /// </summary>
        public static void DrawImage(Texture2D texture, Rectangle rectangle, Color? color = null, bool keepAspectRatio = false, bool scaleUp = true)
        {
            Root.SpriteBatch.Draw(texture, rectangle, color ?? Color.White);
        }

        public static void DrawSingleLineText(string text, Vector2 position, Color color, SpriteFont font = null)
        {
            Root.SpriteBatch.DrawString(font ?? Library.FontTahomaNormal, text, position, color);
        }

        /// <summary>
        /// Word-wraps the text to the rectangle's width, keeping its line breaks. Top centres each
        /// line; Center also centres the block vertically.
        /// </summary>
        public static void DrawMultiLineText(string text, Rectangle rectangle, Color color, SpriteFont font = null, TextAlignment alignment = TextAlignment.TopLeft)
        {
            font = font ?? Library.FontTahomaNormal;
            List<string> lines = WrapLines(text, rectangle.Width, font);
            float y = rectangle.Y;
            if (alignment == TextAlignment.Center)
                y += (rectangle.Height - lines.Count * font.LineSpacing) / 2f;
            foreach (string line in lines)
            {
                float x = rectangle.X;
                if (alignment != TextAlignment.TopLeft)
                    x += (rectangle.Width - font.MeasureString(line).X) / 2f;
                Root.SpriteBatch.DrawString(font, line, new Vector2((int)x, (int)y), color);
                y += font.LineSpacing;
            }
        }

        public static Rectangle GetMultiLineTextBounds(string text, Rectangle rectangle, SpriteFont font)
        {
            List<string> lines = WrapLines(text, rectangle.Width, font);
            float width = 0;
            foreach (string line in lines)
                width = Math.Max(width, font.MeasureString(line).X);
            return new Rectangle(rectangle.X, rectangle.Y, (int)Math.Ceiling(width), lines.Count * font.LineSpacing);
        }

        private static List<string> WrapLines(string text, int width, SpriteFont font)
        {
            List<string> lines = new List<string>();
            foreach (string paragraph in text.Replace("\r", "").Split('\n'))
            {
                string line = "";
                foreach (string word in paragraph.Split(' '))
                {
                    string longer = line.Length == 0 ? word : line + " " + word;
                    if (line.Length > 0 && font.MeasureString(longer).X > width)
                    {
                        lines.Add(line);
                        line = word;
                    }
                    else
                        line = longer;
                }
                lines.Add(line);
            }
            return lines;
        }
    }
}
