// STAND-IN for the game maker's Auxiliary library (see Root.cs).
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace Auxiliary
{
    /// <summary>
    /// One screen on Root's phase stack. The base Update and Draw update and draw its UIElements.
    /// </summary>
    public class GamePhase
    {
        public List<Button> UIElements = new List<Button>();
        internal bool Destructed;

        public virtual void Initialize(Game game)
        {
        }

        public virtual void Update(Game game, float elapsedSeconds)
        {
            foreach (Button element in UIElements)
                element.Update();
        }

        public virtual void Draw(SpriteBatch sb, Game game, float elapsedSeconds)
        {
            foreach (Button element in UIElements)
                element.Draw();
        }

        /// <summary>
        /// Only marks the phase: Root removes it after the current update.
        /// </summary>
        public void Destruct(Game game)
        {
            Destructed = true;
        }
    }
}
