/*
 * Shows the main menu: each level as a box marked when locked, the chosen level's name and
 * briefing, and Start and Exit buttons. Initialize preselects the furthest unlocked level. Update
 * lets a left click on an unlocked box change the choice. Draw paints the map, the list and the
 * briefing, then leaves the buttons to the base class. Start pushes an IngamePhase for the chosen
 * level onto Root's phase stack, and Exit closes the game.
 */
using System;
using Auxiliary;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace ImprovedXnaGame
{
    /// <summary>
    /// Main menu: the level list with locks, the chosen level's briefing, Start and Exit. The game
    /// phases are pushed over it and return to it when they end.
    /// </summary>
    public class MenuPhase : GamePhase
    {
        private Level chosenLevel;
        private Button bStart;
        private Button bExit;

        public override void Initialize(Game game)
        {
            // Levels is indexed by position, capped at 7 (Free Mode), so Sandbox at index 8 is
            // never preselected; MaximumLevelReached 2 gives Levels[2] and 9 gives Levels[7].
            chosenLevel = Everwinter.Main.Levels[Math.Min(Everwinter.Main.MaximumLevelReached, (int)LevelID.FreeMode)];
            bStart = new Button("Start", new Rectangle(250, 396, 180, 30));
            bStart.Click += bStart_Click;
            bExit = new Button("Exit", new Rectangle(450, 396, 170, 30));
            bExit.Click += bExit_Click;
            UIElements.Add(bStart);
            UIElements.Add(bExit);
            base.Initialize(game);
        }

        /// <summary>
        /// Read each time, so a level won a moment ago is open at once. Sandbox opens with Free Mode.
        /// </summary>
        private bool IsUnlocked(Level level)
        {
            // For example, with MaximumLevelReached 3 indices 0 to 3 are open, and Sandbox, index
            // 8, is compared as 7.
            return Math.Min(level.NumericalID, (int)LevelID.FreeMode) <= Everwinter.Main.MaximumLevelReached;
        }

        private Rectangle LevelRectangle(int index)
        {
            // Boxes are 34 px tall on a 38 px pitch from y 130, so index 2 spans y 206 to 240.
            // Draw and Update both use these rectangles, so the drawn boxes and the click areas
            // stay the same.
            return new Rectangle(20, 130 + index * 38, 210, 34);
        }

        public override void Draw(SpriteBatch sb, Game game, float elapsedSeconds)
        {
            Primitives.DrawImage(Everwinter.EverwinterMap, new Rectangle(0, 0, 640, 480));
            Primitives.DrawImage(Everwinter.EverwinterLogo450x113, new Rectangle(95, 8, 450, 113));
            for (int i = 0; i < Everwinter.Main.Levels.Count; i++)
            {
                Level level = Everwinter.Main.Levels[i];
                Rectangle rect = LevelRectangle(i);
                bool unlocked = IsUnlocked(level);
                // The chosen level keeps its highlight while hovered, and locked boxes never take
                // the hover colour.
                Primitives.DrawAndFillRectangle(rect, level == chosenLevel ? Color.LightSkyBlue : unlocked && Root.IsMouseOver(rect) ? Color.AliceBlue : Color.LightGray, Color.Blue, 2);
                Primitives.DrawSingleLineText(level.Name + (unlocked ? "" : " (locked)"), new Vector2(rect.X + 8, rect.Y + 8), unlocked ? Color.Black : Color.Gray);
            }
            Rectangle rectBriefing = new Rectangle(250, 130, 370, 256);
            Primitives.DrawAndFillRectangle(rectBriefing, Color.FromNonPremultiplied(255, 255, 255, 220), Color.Blue, 2);
            Primitives.DrawSingleLineText(chosenLevel.Name, new Vector2(rectBriefing.X + 10, rectBriefing.Y + 6), Color.Black, Library.FontTahomaBig);
            Primitives.DrawMultiLineText(chosenLevel.Description, new Rectangle(rectBriefing.X + 10, rectBriefing.Y + 45, rectBriefing.Width - 20, rectBriefing.Height - 50), Color.Black, Library.FontTahomaSmall);
            base.Draw(sb, game, elapsedSeconds);
        }

        public override void Update(Game game, float elapsedSeconds)
        {
            for (int i = 0; i < Everwinter.Main.Levels.Count; i++)
            {
                // A click on a locked box leaves the choice as it was.
                if (Root.WasMouseLeftClick && Root.IsMouseOver(LevelRectangle(i)) && IsUnlocked(Everwinter.Main.Levels[i]))
                    chosenLevel = Everwinter.Main.Levels[i];
            }
            base.Update(game, elapsedSeconds);
        }

        void bStart_Click(Button obj)
        {
            Root.PushPhase(new IngamePhase(chosenLevel.NumericalID, chosenLevel));
        }

        void bExit_Click(Button obj)
        {
            Everwinter.Main.Exit();
        }
    }
}
