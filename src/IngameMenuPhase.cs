/*
 * Shows an in-game menu: Draw dims the 640x480 screen and draws a bordered box, and Initialize
 * places two buttons inside it that either pop back to the previous phase or destruct this phase
 * and the one beneath it.
 */
using Auxiliary;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace ImprovedXnaGame
{
    public class IngameMenuPhase : GamePhase
    {
        private readonly Rectangle rectMenu = new Rectangle(10, 200, 580, 200);
        public Button bReturnToMenu;
        public Button bReturnToGame;
        public override void Update(Game game, float elapsedSeconds)
        {
            base.Update(game, elapsedSeconds);
        }

        public override void Draw(SpriteBatch sb, Game game, float elapsedSeconds)
        {
            
            // Alpha 100 of 255 leaves what is beneath partly visible.
            Primitives.FillRectangle(new Rectangle(0,0,640,480), Color.FromNonPremultiplied(0,0,0,100) );
            Primitives.DrawAndFillRectangle(rectMenu, Color.White, Color.Blue, 2);
            base.Draw(sb, game, elapsedSeconds);
        }

        public override void Initialize(Game game)
        {
            // With the 10-pixel margin, Resume is 560x50 at (20, 210), and Exit ends at the box's
            // bottom, spanning Y 350 to 400.
            bReturnToGame = new Button("Resume", new Rectangle(rectMenu.X+10, rectMenu.Y+10,
                                                                    rectMenu.Width-20, 50));
            bReturnToGame.Click += bReturnToGame_Click;
            bReturnToMenu = new Button("Exit to Main Menu (lose progress)", new Rectangle(rectMenu.X + 10, rectMenu.Bottom - 50,
                                                                    rectMenu.Width - 20, 40));
            bReturnToMenu.Click += bReturnToMenu_Click;
            

            UIElements.Add(bReturnToMenu);
            UIElements.Add(bReturnToGame);
            base.Initialize(game);
        }

        void bReturnToMenu_Click(Button obj)
        {
            Destruct(Everwinter.Main);
            // Count - 2 is the phase directly below this one, so at least two phases must be on
            // the stack.
            Root.PhaseStack[Root.PhaseStack.Count - 2].Destruct(Everwinter.Main);
        }

        void bReturnToGame_Click(Button obj)
        {
            Root.PopFromPhase();
        }

    }
}
