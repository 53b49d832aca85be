/*
 * Dims the whole 640 by 480 screen, draws a white box with the objectives text and a close hint,
 * and removes itself with Root.PopFromPhase on the next left or right click.
 */
using Auxiliary;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace ImprovedXnaGame
{
    /// <summary>
    /// Overlay with the level's objectives over the game; a click closes it.
    /// </summary>
    public class ObjectivesDisplayPhase : GamePhase
    {
        private string quests;

        public ObjectivesDisplayPhase(string quests)
        {
            // Only an exactly empty string gets the fallback text; a string of spaces is kept as
            // given.
            this.quests = quests == "" ? "This level has no objectives. Feel free to set your own." : quests;
        }

        public override void Draw(SpriteBatch sb, Game game, float elapsedSeconds)
        {
            Rectangle rect = new Rectangle(40, 60, 520, 360);
            // The alpha-100 black fill darkens what was drawn beneath before the box goes on top.
            Primitives.FillRectangle(new Rectangle(0, 0, 640, 480), Color.FromNonPremultiplied(0, 0, 0, 100));
            Primitives.DrawAndFillRectangle(rect, Color.White, Color.Blue, 2);
            Primitives.DrawMultiLineText("Objectives", new Rectangle(rect.X, rect.Y + 10, rect.Width, 40), Color.Black, Library.FontTahomaBig, Primitives.TextAlignment.Top);
            // The text area stops 30 px above the box's bottom edge, leaving room for the close
            // hint drawn there.
            Primitives.DrawMultiLineText(quests, new Rectangle(rect.X + 15, rect.Y + 60, rect.Width - 30, rect.Height - 90), Color.Black);
            Primitives.DrawMultiLineText("[Click anywhere to close.]", new Rectangle(rect.X, rect.Bottom - 30, rect.Width, 30), Color.Gray, Library.FontTahomaSmall, Primitives.TextAlignment.Top);
            base.Draw(sb, game, elapsedSeconds);
        }

        public override void Update(Game game, float elapsedSeconds)
        {
            if (Root.WasMouseLeftClick || Root.WasMouseRightClick)
                Root.PopFromPhase();
            base.Update(game, elapsedSeconds);
        }
    }
}
