/*
 * Shows a full-screen logo, then replaces itself with a MenuPhase. Initialize sets two deadlines
 * from the current time: after one second the prompt appears and input may skip the intro, and
 * after two seconds the intro advances on its own.
 */
using System;
using Auxiliary;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;


namespace ImprovedXnaGame
{
    public class IntroPhase : GamePhase
    {
        public DateTime EndIntro;
        public DateTime EndForcedLogo;

        public override void Initialize(Game game)
        {
            EndIntro = DateTime.Now.AddSeconds(2);
            EndForcedLogo = DateTime.Now.AddSeconds(1);
            base.Initialize(game);
        }
        public override void Draw(SpriteBatch sb, Game game, float elapsedSeconds)
        {

            sb.Draw(Everwinter.TyphoonLogo, new Rectangle(0, 0, 640, 480), Color.White);
            if (DateTime.Now > EndForcedLogo)
            {
                Primitives.DrawMultiLineText("Press any key to continue", new Rectangle(0, 440, 640, 40), Color.Black, null,
                    Primitives.TextAlignment.Centered);
            }

            base.Draw(sb, game, elapsedSeconds);
        }



        public override void Update(Game game, float elapsedSeconds)
        {
            if (Root.Keyboard_NewState.GetPressedKeys().Length > 0 || Root.WasMouseLeftClick
                || Root.WasMouseRightClick || Root.WasMouseMiddleClick)
            {
                // Input before EndForcedLogo is ignored, and because it takes this branch it also
                // blocks the timed advance for that frame.
                if (DateTime.Now > EndForcedLogo)
                {
                    // Popping before pushing makes the menu replace the intro rather than stack on
                    // it.
                    Root.PopFromPhase();
                    Root.PushPhase(new MenuPhase());
                }
            }
            else if (DateTime.Now > EndIntro)
            {
                Root.PopFromPhase();
                Root.PushPhase(new MenuPhase());
            }
            base.Update(game, elapsedSeconds);
        }
    }
}
