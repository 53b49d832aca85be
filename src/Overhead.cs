using Microsoft.Xna.Framework;

namespace ImprovedXnaGame
{
    /// <summary>
    /// Text floating above a tile; DeltaY shifts it vertically in pixels (negative is up).
    /// </summary>
    public class Overhead
    {
        public string Text;
        public Color Color;
        public Tile Where;
        public float DisappearAfterSeconds;
        public float DeltaY;

        public Overhead(string text, Color color, Tile where, float disappearAfterSeconds, float deltaY)
        {
            Text = text;
            Color = color;
            Where = where;
            DisappearAfterSeconds = disappearAfterSeconds;
            DeltaY = deltaY;
        }
    }
}
