/*
 * Shows the end-of-level report as a game phase. On initialization it records the level as
 * completed in the saved settings; each draw rebuilds a letter grading the session on demolitions,
 * emigrations, days taken, average residence level and cheating; a left click pops the phase.
 */
using System;
using System.Linq;
using Auxiliary;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework;

namespace ImprovedXnaGame
{
    public class VictorySummaryScreen:Auxiliary.GamePhase
    {
        public Session Session;
        
        public VictorySummaryScreen(Session session)
            : base()
        {
            this.Session = session;
        }
        
        /// <summary>
        /// Raises MaximumLevelReached to NumericalID + 1 only when it is lower, so replaying an
        /// earlier level never lowers it; the settings are then saved before base initialization.
        /// </summary>
        public override void Initialize(Game game)
        {
            Level l = Session.Level;
            if (Everwinter.Main.MaximumLevelReached < l.NumericalID + 1)
                Everwinter.Main.MaximumLevelReached = l.NumericalID + 1;

            Root.SaveSettings();
            base.Initialize(game);
        }
        /// <summary>
        /// The whole report text is rebuilt on every frame from the current session values.
        /// </summary>
        public override void Draw(SpriteBatch sb, Game game, float elapsedSeconds)
        {
            Primitives.DrawImage(Everwinter.EverwinterMap, new Rectangle(0, 0, 640, 480), null, false, true);

            Primitives.DrawMultiLineText("Colonization Report", new Rectangle(0, 0, 640, 100), Color.Black, Library.FontTahomaBig, Auxiliary.Primitives.TextAlignment.Center);

            // The grades below use fixed thresholds: demolitions 0, under 5, or more; emigrations
            // 0, up to 10, or more; days below 90N+30 for excellent and below 180N+30 for good,
            // where N is the level's NumericalID, so N = 2 gives 210 and 390.
            string text = "Dear Princess Celestia,\n\n" + "Today I accomplished another victory on the far continent of Everwinter. All goals we set before us have been met. In addition:\n\n";

            // demolitions
            if (this.Session.Demolitions == 0)
                text += "[EXCELLENT] We did not have to demolish a single building.\n";
            else if (this.Session.Demolitions < 5)
                text += "[GOOD] We only had to demolish several structures.\n";
            else
                text += "[UNGOOD] Unfortunately, demolitions were commonplace during this operation.\n";

            // emmigrations
            if (Session.Emmigrations == 0)
                text += "[EXCELLENT] Everypony loved the new town and nopony emmigrated.\n";
            else if(Session.Emmigrations<=10)
                text += "[GOOD] Alas, we could not satistfy everypony's needs and so some had to emmigrate.\n";
            else
                text += "[UNGOOD] I apologize for being unkind. Many ponies were dissatisfied and chose to leave the town.\n";

            // construction
            if (Session.CurrentDay < 90*Session.Level.NumericalID+30 )
                text += "[EXCELLENT] We have completed all construction in a timely manner.\n";
            else if (Session.CurrentDay < 90*2*Session.Level.NumericalID+30)
                text += "[GOOD] We could have been faster, but our speed was sufficient.\n";
            else
                text += "[UNGOOD] I am sorry to say it took so long to get this town up and running. I did what I could.\n";

            // quality
            float fQuality = (float)Session.Buildings.Sum(b => b.IsResidence ? b.Level:0) / Session.Buildings.Count(b => b.IsResidence);
            // The average residence level is compared to 2.2 for Heat and Finale, 1.0 for
            // NotUnicornia, Tutorial and Landfall, and 1.2 otherwise; residences at levels 1, 1
            // and 2 average 1.33, enough except on the 2.2 levels. With no residences the float
            // division is 0/0, giving NaN, which fails the comparison and yields the good grade.
            float qualityRequired = !(new LevelID[] { LevelID.Heat, LevelID.Finale }.Contains(Session.Level.ID)) ? ((Session.Level.ID == LevelID.NotUnicornia || Session.Level.ID == LevelID.Tutorial ||
                Session.Level.ID == LevelID.Landfall) ? 1.0f : 1.2f) : 2.2f;
            if (fQuality >= qualityRequired)
                text += "[EXCELLENT] All our households were of high quality and well evolved.\n";
            else
                text += "[GOOD] Our households could be improved easily, but our current ones are sufficient.\n";


            // cheated
            if (!Session.Cheated)
                text += "[EXCELLENT] I have not cheated.\n";
            else
                text += "[GOOD] I had to break the fourth well and cheat.\n";


            // conclusion
            text += "\nThank you for your continued support of this expedition.\n\nYours truly,\n\n[Click anywhere to return to main menu.]";
            // The translucent white fill is drawn after the map and title, so it lies over both,
            // and the letter text is drawn on top of it.
            Primitives.FillRectangle(new Rectangle(0, 0, 640, 480), Color.FromNonPremultiplied(255, 255, 255, 150));
            Primitives.DrawMultiLineText(text, new Rectangle(50, 80, 540,500), Color.Black, null, Auxiliary.Primitives.TextAlignment.TopLeft);

            base.Draw(sb, game, elapsedSeconds);
        }

        

        public override void Update(Game game, float elapsedSeconds)
        {
            // Any left click closes the report by popping this phase.
            if (Root.WasMouseLeftClick)
            {
                Root.PopFromPhase();
            }
            
            base.Update(game, elapsedSeconds);
        }
    }
}
