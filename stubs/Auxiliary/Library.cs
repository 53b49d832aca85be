// STAND-IN for the game maker's Auxiliary library (see Root.cs). The fonts are DejaVu Sans.
using Microsoft.Xna.Framework.Graphics;

namespace Auxiliary
{
    public static class Library
    {
        public static SpriteFont FontTahomaSmall;
        public static SpriteFont FontTahomaNormal;
        public static SpriteFont FontTahomaNormalBold;
        public static SpriteFont FontTahomaBig;
    }
}
