/*
 * Runs one playable level. It builds the building catalogue and construction menus for the level,
 * draws the map, buildings, side and bottom bars, building details, tutorial box and advisor
 * overlay, and turns mouse and keyboard input into game actions. Draw and Update share state
 * through private hover fields. Draw works out which tile, menu entry, icon or advisor is under
 * the mouse, and Update acts on the values from the most recent Draw when a click arrives. Update
 * consumes a click by clearing Root.WasMouseLeftClick or Root.WasMouseRightClick, so the order of
 * its blocks decides which handler gets the click. Map positions move between tile units and
 * screen pixels through a shared centre point and a zoom factor.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Auxiliary;
using Microsoft.Xna.Framework.Input;

namespace ImprovedXnaGame
{
    /// <summary>
    /// The layout assumes a 640x480 screen: the map fills the area left of a 40-pixel right bar and
    /// above a 20-pixel bottom bar. Draw and Update both dereference the two buttons, so Initialize
    /// must run before either of them.
    /// </summary>
    public class IngamePhase : GamePhase
    {
        public int NumericalID;
        /// <summary>
        /// Besides building the Session, this level's AdvisorPermissions decides which advisor
        /// portraits in the overlay can be picked.
        /// </summary>
        public Level SourceLevel; //Level this was built from

        /// <summary>
        /// Static, so one dictionary is shared by every IngamePhase. Each constructor call replaces
        /// it, which means all instances see the catalogue of the phase built most recently. Draw
        /// looks up templates by the IDs held in Submenus. Every ID that a submenu can list must
        /// therefore have an entry here, or the lookup throws.
        /// </summary>
        public static Dictionary<BuildingID, BuildingTemplate> BuildingTemplates = new Dictionary<BuildingID,BuildingTemplate>(); //Main buildings by ID
        /// <summary>
        /// The index of a submenu sets where its icon sits in the right bar: y = 30 + 40 * index.
        /// Removing an empty menu in the constructor moves the icons below it up.
        /// </summary>
        public List<Submenu> Submenus = new List<Submenu>();
        public Session Session;
        /// <summary>
        /// Floating texts anchored to tiles. Overhead() adds them and caps the count, and Draw
        /// moves them upward, ages them and drops them when their time runs out.
        /// </summary>
        public List<Overhead> Overheads = new List<Overhead>();

        /// <summary>
        /// The right bar covers x 600 to 640 and the bottom bar covers y 460 to 480 under the map.
        /// The hover test in Draw uses the literal limits 600 and 460, so these rectangles and that
        /// test must change together.
        /// </summary>
        public Rectangle RightBar = new Rectangle(600, 0, 40, 480);
        public Rectangle BottomBar = new Rectangle(0, 460, 600, 20);

        /// <summary>
        /// CenterScreenRules is the point in tile space that is drawn at CenterScreenReal, the
        /// centre of the screen. At zoom 1 with 40-pixel tiles, the top-left corner of tile (7,7)
        /// lands on pixel (320,240), so tile (0,0) starts at (40,-40).
        /// </summary>
        public Vector2 CenterScreenRules = new Vector2(7,7);
        public Vector2 CenterScreenReal = new Vector2(320, 240);
        /// <summary>
        /// Multiplies the on-screen tile size. Update doubles or halves it on each zoom input, so
        /// every size is 40 times a power of two.
        /// </summary>
        public float ZoomFactor = 1.0f;
        public float DEFAULT_TILESIZE = 40;

        /// <summary>
        /// Measured in tiles per second at zoom 1. Update divides by ZoomFactor, so the screen
        /// moves at the same pixel speed at any zoom.
        /// </summary>
        public float SCROLLING_SPEED = 10;

        /// <summary>
        /// Both buttons are created in Initialize. Draw repositions and shows them each frame, and
        /// Update forwards input to them.
        /// </summary>
        private Button bNextTutorial;
        private Button bClaimVictory;
        /// <summary>
        /// Turned on by clicking the demolish icon. Clicking any other icon, picking a building
        /// from a submenu, right-clicking, or left-clicking an empty map tile turns it off again.
        /// </summary>
        public bool HavingDemolishTool = false;

        /// <summary>
        /// While this is set, Draw shows the 60-pixel info panel above the bottom bar and a yellow
        /// outline on the building. A left click on a map tile sets it (to null for an empty tile),
        /// and a right click clears it.
        /// </summary>
        public Building SelectedBuilding;
        /// <summary>
        /// The open flyout and the y at which its first entry starts. Both are reset in Draw once
        /// the mouse leaves the right bar and the 200-pixel strip to its left.
        /// </summary>
        private Submenu submenuChosen = null;
        private int submenuY = -1;
        /// <summary>
        /// Rewritten by every Draw: the building entry under the mouse in the open flyout, or Null.
        /// Update reads it to start placing that building.
        /// </summary>
        private BuildingID submenuOverBuilding = BuildingID.Null;
        /// <summary>
        /// The building waiting to be placed. It stays set after a successful placement, so the
        /// same building can be put down again with one click per tile. Only a right click clears
        /// it.
        /// </summary>
        private BuildingID puttingDownBuilding = BuildingID.Null;
        /// <summary>
        /// The submenu entry description, shown in a box above the bottom bar. A separate local
        /// string in Draw holds the short icon tooltip shown inside the bottom bar.
        /// </summary>
        private string Tooltip = "";
        /// <summary>
        /// Null when the mouse is off the map or over a bar, the flyout or the info panel. Update
        /// skips construction, selection and demolition while it is null.
        /// </summary>
        private Tile mouseOverTile = null;
        /// <summary>
        /// The right-bar icon or speed button under the mouse, reset and recomputed in every Draw.
        /// Update treats any value other than Null as an icon click.
        /// </summary>
        private StrangeTile mouseOverStrangeTile = StrangeTile.Null;

        /// <summary>
        /// The order matters: Session is assigned before the menus are loaded, and the menus are
        /// then built from the same level object.
        /// </summary>
        public IngamePhase(int id, Level level)
        {
            NumericalID = id;
            SourceLevel = level;
            // The Session is created before the menus are loaded. Submenu receives the same level,
            // and Submenu filters its buildings by what that level offers.
            Session = new Session(level, this);
            LoadBuildingTemplatesAndMenus(level);
        }

        /// <summary>
        /// Replaces both the shared template dictionary and the submenu list each time it runs. The
        /// descriptions given here are the texts shown in the submenu tooltip and the info panel
        /// for non-residences.
        /// </summary>
        private void LoadBuildingTemplatesAndMenus(Level level)
        {
            //Building Templates
            BuildingTemplates = new Dictionary<BuildingID, BuildingTemplate>();
            BuildingTemplates.Add(BuildingID.MeltingCentre, new BuildingTemplate(BuildingID.MeltingCentre, "Melting Centre", "Provides drinkable water to 50 ponies when fully staffed. Must be built on a snow tile. Staffed by earth ponies.", 20, 10, Race.EarthPony, 0.3f));
            BuildingTemplates.Add(BuildingID.ForagingCamp, new BuildingTemplate(BuildingID.ForagingCamp, "Foraging Camp", "Provides crystal berries food to 30 ponies when fully staffed. Must be built on a crystal berries tile. Staffed by earth ponies.", 10, 5, Race.EarthPony, 0.3f));
            BuildingTemplates.Add(BuildingID.PhytoplanktonFarm, new BuildingTemplate(BuildingID.PhytoplanktonFarm, "Phytoplankton Farm", "Provides phytoplankton food to 30 ponies when fully staffed. Must be built on a phytoplankton water tile. Staffed by earth ponies.", 10, 5, Race.EarthPony, 0.2f));
            BuildingTemplates.Add(BuildingID.Fields, new BuildingTemplate(BuildingID.Fields, "Fields", "Provides bread to 30 ponies when fully staffed. Must be built on a grass tile. Staffed by earth ponies.", 10, 5, Race.EarthPony, 0.2f));
            BuildingTemplates.Add(BuildingID.Sawmill, new BuildingTemplate(BuildingID.Sawmill, "Sawmill", "Produces sufficient furniture for 30 ponies. Staffed by earth ponies.", 30, 5, Race.EarthPony, 0.15f));
            BuildingTemplates.Add(BuildingID.WoolMaker, new BuildingTemplate(BuildingID.WoolMaker, "Woolmaker", "Produces sufficient clothing for 30 ponies. Clothing is a luxury item. Staffed by unicorns, must be built on a grass tile.", 30, 5, Race.Unicorn, 0.15f));
            BuildingTemplates.Add(BuildingID.RainbowPool, new BuildingTemplate(BuildingID.RainbowPool, "Rainbow Juice Pool", "Rainbow Juice is a very luxurious item. This provides sufficient rainbow juice for 30 ponies. Staffed by pegasi.", 30, 5, Race.Pegasus, 0.15f));
            BuildingTemplates.Add(BuildingID.MagicBoiler, new BuildingTemplate(BuildingID.MagicBoiler, "Magic Boiler", "Radiates great heat in a small radius (1 tile). Also melts ice in adjacent tiles, transforming them to grass. Staffed by unicorns.", 50, 10, Race.Unicorn, 0.15f));
            BuildingTemplates.Add(BuildingID.CloudEliminator, new BuildingTemplate(BuildingID.CloudEliminator, "Cloud Eliminator", "A patrol of pegasi regularly clears cloud, providing some heat to a large radius of 2 tiles. Staffed by pegasi.", 50, 10, Race.Pegasus, 0.15f));
            BuildingTemplates.Add(BuildingID.Theatre, new BuildingTemplate(BuildingID.Theatre, "Theatre", "Performance played by unicorns provides fun to 1-tile radius.", 100, 5, Race.Unicorn, 0.1f));
            BuildingTemplates.Add(BuildingID.Spa, new BuildingTemplate(BuildingID.Spa, "Spa", "The ultimate relaxation. Provides sufficient \"fun\" to every household in a 2-tile radius. Staffed by only 5 unicorns. Requires hot water (great heat).", 200, 5, Race.Unicorn, 0.1f));
            BuildingTemplates.Add(BuildingID.Arena, new BuildingTemplate(BuildingID.Arena, "Jousting Arena", "Ponies can watch pegasi battle. The Arena amuses all households in the level. If you want mass entertainment, go for the Arena! Staffed by pegasi.", 300, 10, Race.Pegasus, 0.1f));
            BuildingTemplates.Add(BuildingID.EarthPonyHouse, new BuildingTemplate(BuildingID.EarthPonyHouse, "Earth Pony House", "Houses 5-20 earth ponies. Earth ponies require only one type of food to survive and work in most basic production buildings.", 10, 0, Race.EarthPony, 0.2f));
            BuildingTemplates.Add(BuildingID.UnicornHouse, new BuildingTemplate(BuildingID.UnicornHouse, "Unicorn House", "Houses 5-20 unicorns. Unicorns require food and luxury items not to emigrate, but can work in facilities that require advanced motorics, as Woolmakers or in the Spa.", 20, 0, Race.Unicorn, 0.2f));
            BuildingTemplates.Add(BuildingID.PegasusHouse, new BuildingTemplate(BuildingID.PegasusHouse, "Pegasus Cloudhouse", "Houses 5-20 pegasi. Pegasi require food and fun or they will emigrate. Pegasi work in advanced buildings such as the Cloud Eliminator or the Arena.", 30, 0, Race.Pegasus, 0.2f));
            BuildingTemplates.Add(BuildingID.WonderwellTower, new BuildingTemplate(BuildingID.WonderwellTower, "Wonderwell Tower", "Extracts Harmony from Wonderwells. Wonderwells have specific requirements as to what must to be done to begin extraction (see the Objectives). Must be built on a Wonderwell.", 100, 5, Race.Unicorn, 0.2f));

            //Construction Submenus
            Submenus = new List<Submenu>();
            // The first argument is the building whose texture becomes the category's icon in the
            // right bar. The array lists the entries in the order the flyout shows them. Submenu
            // narrows this list using the level.
            Submenus.Add(new Submenu(BuildingID.EarthPonyHouse, "Accomodation", new BuildingID[] { BuildingID.EarthPonyHouse, BuildingID.UnicornHouse, BuildingID.PegasusHouse }, level));
            Submenus.Add(new Submenu(BuildingID.MeltingCentre, "Food & Water", new BuildingID[] { BuildingID.MeltingCentre, BuildingID.ForagingCamp, BuildingID.PhytoplanktonFarm, BuildingID.Fields }, level));
            Submenus.Add(new Submenu(BuildingID.Sawmill, "Luxury Items", new BuildingID[] { BuildingID.Sawmill, BuildingID.WoolMaker, BuildingID.RainbowPool }, level));
            Submenus.Add(new Submenu(BuildingID.MagicBoiler, "Heat", new BuildingID[] { BuildingID.MagicBoiler, BuildingID.CloudEliminator }, level));
            Submenus.Add(new Submenu(BuildingID.Theatre, "Fun", new BuildingID[] { BuildingID.Theatre, BuildingID.Spa, BuildingID.Arena }, level));
            Submenus.Add(new Submenu(BuildingID.WonderwellTower, "Wonderwell Towers", new BuildingID[] { BuildingID.WonderwellTower }, level));
            // Walking backwards keeps RemoveAt from shifting an unvisited menu into the index that
            // was just checked. With the usual forward loop, two empty menus in a row would leave
            // the second one in place.
            for (int i = Submenus.Count - 1; i >= 0; i--) if (Submenus[i].BuildingsWithin.Count == 0) Submenus.RemoveAt(i); //Remove menus which have no buildings available
        }

        /// <summary>
        /// The int parameter is the building's upgrade level, not the map level. Only the three
        /// house types have tiered art: level 3 and level 2 get their own textures, and any other
        /// value (0, 1 or higher) uses the base picture. Any ID not listed, such as Null, gets the
        /// logo texture.
        /// </summary>
        private Texture2D Texture2DByBuildingID(BuildingID buildingID, int level)  //Texture for a building
        {
            switch (buildingID)
            {
                case BuildingID.MagicBoiler: return Everwinter.BuildingMagicBoiler;
                case BuildingID.CloudEliminator: return Everwinter.BuildingCloudEliminator;

                case BuildingID.Theatre: return Everwinter.BuildingTheatre;
                case BuildingID.Spa: return Everwinter.BuildingSpa;
                case BuildingID.Arena: return Everwinter.BuildingArena;
                
                case BuildingID.EarthPonyHouse:
                    if (level == 3) return Everwinter.BuildingEarthPonyHouse3;
                    else if (level == 2) return Everwinter.BuildingEarthPonyHouse2;
                    else return Everwinter.BuildingEarthPonyHouse;
                case BuildingID.UnicornHouse:
                    if (level == 3) return Everwinter.BuildingUnicornHouse3;
                    else if (level == 2) return Everwinter.BuildingUnicornHouse2;
                    else return Everwinter.BuildingUnicornHouse;
                case BuildingID.PegasusHouse:
                    if (level == 3) return Everwinter.BuildingPegasusHouse3;
                    else if (level == 2) return Everwinter.BuildingPegasusHouse2;
                    else return Everwinter.BuildingPegasusHouse;
                
                case BuildingID.WonderwellTower: return Everwinter.BuildingWonderwell;

                case BuildingID.MeltingCentre: return Everwinter.BuildingMeltingCentre;
                case BuildingID.ForagingCamp: return Everwinter.BuildingForagingCamp;
                case BuildingID.PhytoplanktonFarm: return Everwinter.BuildingPhytoplanktonFarm;
                case BuildingID.Fields: return Everwinter.BuildingFields;
                case BuildingID.Sawmill: return Everwinter.BuildingSawmill;
                case BuildingID.WoolMaker: return Everwinter.BuildingWoolmaker;
                case BuildingID.RainbowPool: return Everwinter.BuildingJuicePool;
                default: return Everwinter.EverwinterLogo450x113;
            }
        }
        /// <summary>
        /// Queues a floating message over a tile. Older messages on the same tile are pushed upward
        /// so the new one does not overlap them.
        /// </summary>
        public void Overhead(string text, Color clr, Tile where)
        {
            // The oldest entry is dropped when the list holds more than 10. Because one entry is
            // removed before each add, the list never grows past 11.
            if (Overheads.Count > 10) Overheads.RemoveAt(0);
            // Vertical spacing in pixels between stacked messages on one tile.
            float DELTA_Y = 30f;
            Overhead o = new Overhead(text, clr, where, 2.0f, 0.0f);
            // The highest offset that the next older message on this tile may take. It starts at
            // 0, the row measured from the tile anchor.
            float dyMinimum = 0;
            // Goes from newest to oldest and pushes each message at least 30 pixels above the one
            // after it. For example, offsets -10 and -40 become -30 and -60, while an older
            // message at -100 already fits and stays where it is.
            for (int i = Overheads.Count - 1; i >= 0; i--)
            {
                Overhead o2 = Overheads[i];
                if (o2.Where == where)
                {
                    if (o2.DeltaY + DELTA_Y > dyMinimum)
                    {
                        o2.DeltaY = dyMinimum - DELTA_Y;
                        dyMinimum = o2.DeltaY;
                    }
                }
            }
            // Added only after the older messages have been shifted, so the new entry is never
            // moved by the loop above.
            Overheads.Add(o);
        }

        /// <summary>
        /// Draws back to front: tile ground, building halos, buildings and construction bars,
        /// selection, floating texts, placement preview, side menus, bottom bar and info panel,
        /// tooltip, advisor overlay, and finally the base phase. Along the way it recomputes every
        /// hover field that Update reads, and it ages the floating texts using elapsedSeconds.
        /// </summary>
        public override void Draw(SpriteBatch sb, Game game, float elapsedSeconds)
        {
            // Both tooltip strings are cleared every frame. Only a control hovered in this frame
            // can fill them, so text from an earlier hover never stays on screen.
            Tooltip = "";
            string tooltip = "";
            mouseOverTile = null;
            // Converts the mouse from pixels into tile coordinates, rounded down, so a point
            // slightly left of or above the map (for example -0.5) becomes tile -1 and no tile.
            Vector2 mouseOver = Vector2.Floor(RealToRules(new Vector2(Root.Mouse_NewState.X, Root.Mouse_NewState.Y)));
            // The bounds check happens before Session.Map is indexed, so moving the mouse outside
            // the map leaves mouseOverTile null instead of throwing.
            if (Session.TileExists((int)mouseOver.X, (int)mouseOver.Y)) //Find mouse over tile
            {
                mouseOverTile = Session.Map[(int)mouseOver.X, (int)mouseOver.Y];
                // A tile counts as hovered only when the mouse is not over the right bar (x <
                // 600), not over the open flyout (x < 400), not over the bottom bar (y < 460), and
                // not over the 60-pixel info panel that appears while a building is selected (y <
                // 400).
                if (Root.Mouse_NewState.X < 600 && (submenuChosen == null || Root.Mouse_NewState.X < 400) && Root.Mouse_NewState.Y < 460 && (SelectedBuilding == null || Root.Mouse_NewState.Y < 400)) //However, ignore if over right menu or bottom menu.
                {
                    //Nothing
                }
                else
                {
                    // A tile under a bar or panel is not treated as hovered. Without this, a click
                    // on a menu could also build on or select the map tile underneath it.
                    mouseOverTile = null;
                }
            }

            //Clear background
            Primitives.FillRectangle(new Rectangle(0, 0, 640, 480), Color.White);

            //Draw tile background
            for (int x = 0; x < Session.Level.Width; x++)
            {
                for (int y = 0; y < Session.Level.Height; y++)
                {
                    // Each tile is converted from a one-tile rectangle in tile units to screen
                    // pixels, so scrolling and zoom apply to the ground layer too.
                    Rectangle rectRules = new Rectangle(x, y, 1, 1);
                    Rectangle rectReal = RulesToReal(rectRules);
                    Tile thisTile = Session.Map[x, y];
                    // The ground picture is chosen by the tile's TextureName, not by its Type. A
                    // tile's appearance and its gameplay type are read separately.
                    Primitives.DrawImage(Texture2DByTextureName(thisTile.TextureName), rectReal);
                }
            }

            //Draw emphasis by building
            for (int x = 0; x < Session.Level.Width; x++)
            {
                for (int y = 0; y < Session.Level.Height; y++)
                {
                    // Halos are drawn in a pass before the buildings, so the building images in
                    // the next pass cover the halo parts that overlap their tiles.
                    Building b = Session.Map[x, y].OccupantBuilding;

                    if (b != null) //If a building is placed
                    {
                        // The fire appears only when the boiler has all of its workers. An
                        // understaffed boiler shows no effect.
                        if (b.Template.ID == BuildingID.MagicBoiler && b.Workers == b.Template.MaxWorkers) //Boiler should have a fire emitting around it
                        {
                            // A 3x3 block that starts one tile up and left covers the boiler's own
                            // tile and its eight neighbours, which is the 1-tile radius named in
                            // its description.
                            Primitives.DrawImage(Everwinter.BoilerFire, RulesToReal(new Rectangle(x - 1, y - 1, 3, 3)), Color.White);
                        }

                        if (b.Template.ID == BuildingID.CloudEliminator && b.Workers == b.Template.MaxWorkers) //Cloud Eliminator should glow a bit around
                        {
                            // Starting two tiles up and left, the 5x5 block marks the 2-tile
                            // radius of a fully staffed Cloud Eliminator.
                            Primitives.DrawAndFillRectangle(RulesToReal(new Rectangle(x - 2, y - 2, 5, 5)), Color.FromNonPremultiplied(255, 255, 255, 70), Color.FromNonPremultiplied(255,255,255,200), 1);
                        }
                        // The theatre's 3x3 reach is shown only while the mouse is over its tile.
                        if (b.Template.ID == BuildingID.Theatre && mouseOverTile == Session.Map[x, y]) //Theatre should glow a bit around if moused over
                        {
                            Primitives.DrawAndFillRectangle(RulesToReal(new Rectangle(x - 1, y - 1, 3, 3)), Color.FromNonPremultiplied(Color.LightBlue.R, Color.LightBlue.G, Color.LightBlue.B, 100), Color.FromNonPremultiplied(0,0,255,200), 1);
                        }

                        //Draw red background tiles where ponies are unhappy
                        if (b.IsResidence && b.Happiness < 0)
                        {
                            // Residences below zero happiness get a translucent red overlay under
                            // the building picture.
                            Primitives.FillRectangle(RulesToReal(new Rectangle(b.Where.X, b.Where.Y, 1, 1)), Color.FromNonPremultiplied(255, 0, 0, 100));
                        }
                    }
                }
            }

            //Draw buildings
            for (int x = 0; x < Session.Level.Width; x++)
            {
                for (int y = 0; y < Session.Level.Height; y++)
                {
                    Rectangle rectRules = new Rectangle(x, y, 1, 1);
                    Rectangle rectReal = RulesToReal(rectRules);
                    // A 4-pixel strip just above the tile, used as the construction progress bar.
                    Rectangle rectHeatIndicator = new Rectangle(rectReal.X, rectReal.Y - 4, rectReal.Width, 4);
                    Tile thisTile = Session.Map[x, y];
                    if (thisTile.OccupantBuilding != null)
                    {
                        Auxiliary.Primitives.DrawImage(Texture2DByBuildingID(thisTile.OccupantBuilding.Template.ID, thisTile.OccupantBuilding.Level), rectReal);
                        // A completion stage of exactly 1 counts as finished. Any other value
                        // shows the construction icon and the bar.
                        if (thisTile.OccupantBuilding.ConstructionCompletionStage != 1)
                        {
                            //Draw "under construction" thing which also signalizes the level of construction currently underway by bar size and color
                            Auxiliary.Primitives.DrawImage(Everwinter.IconBuilding, rectReal);
                            Primitives.FillRectangle(rectHeatIndicator, Color.Gray);
                            // The filled width is the tile width times the completion stage; a
                            // stage of 0.5 at zoom 1 fills 20 of 40 pixels. The colour is yellow
                            // for a new building (level 0), lime for an upgrade (target above
                            // current level) and red for a downgrade.
                            Primitives.FillRectangle(new Rectangle(rectHeatIndicator.X, rectHeatIndicator.Y, (int)(rectHeatIndicator.Width * thisTile.OccupantBuilding.ConstructionCompletionStage), rectHeatIndicator.Height), thisTile.OccupantBuilding.Level == 0 ? Color.Yellow : thisTile.OccupantBuilding.ConstructionTargetLevel > thisTile.OccupantBuilding.Level ? Color.Lime : Color.Red);
                        }
                    }
                }
            }

            //Draw selection
            for (int x = 0; x < Session.Level.Width; x++)
            {
                for (int y = 0; y < Session.Level.Height; y++)
                {
                    Rectangle rectRules = new Rectangle(x, y, 1, 1);
                    Rectangle rectReal = RulesToReal(rectRules);
                    Tile thisTile = Session.Map[x, y];
                    // The outline is drawn in its own pass after all buildings, so neighbouring
                    // building images cannot cover its edges.
                    if (thisTile.OccupantBuilding != null && SelectedBuilding == thisTile.OccupantBuilding)
                    {
                        Primitives.DrawRectangle(rectReal, Color.Yellow, 2);
                    }
                }
            }
            // Iterates backwards so an expired entry can be removed with RemoveAt without skipping
            // the next one.
            for (int i = Overheads.Count - 1; i >= 0; i--)
            {
                Vector2 realAnchor = RulesToReal(new Vector2(Overheads[i].Where.X, Overheads[i].Where.Y));
                // A 600-pixel-wide text box centred on the tile's middle: the anchor x plus half a
                // scaled tile, minus 300. DeltaY lifts it above the anchor.
                Rectangle rect = new Rectangle((int)(realAnchor.X + DEFAULT_TILESIZE * 0.5f * ZoomFactor - 300), (int)(realAnchor.Y - 15 + Overheads[i].DeltaY), 600, 300);
                // A black copy one pixel up and left is drawn first as a shadow, and the coloured
                // text goes on top of it.
                Auxiliary.Primitives.DrawMultiLineText(Overheads[i].Text, new Rectangle(rect.X - 1, rect.Y - 1, rect.Width, rect.Height), Color.Black, Library.FontTahomaNormal, Primitives.TextAlignment.Top);
                Auxiliary.Primitives.DrawMultiLineText(Overheads[i].Text, rect, Overheads[i].Color, Library.FontTahomaNormal, Primitives.TextAlignment.Top);
                // Each message rises OVERHEAD_MOVEMENT pixels per second of the elapsed time
                // passed to Draw, and it is removed once its remaining lifetime reaches zero.
                Overheads[i].DeltaY -= OVERHEAD_MOVEMENT * elapsedSeconds;
                Overheads[i].DisappearAfterSeconds -= elapsedSeconds;
                if (Overheads[i].DisappearAfterSeconds <= 0) Overheads.RemoveAt(i);
            }

            //Preview building to put down
            if (puttingDownBuilding != BuildingID.Null && mouseOverTile != null && submenuChosen == null)
            {
                // The preview is shown only while a building is chosen, a map tile is hovered and
                // the flyout is closed. It is white-tinted when the placement is allowed and
                // red-tinted when CanConstructOnThisTile rejects it.
                Color clr = Color.FromNonPremultiplied(255, 255, 255, 150);
                Color clrBad = Color.FromNonPremultiplied(255, 0, 0, 150);
                if (!CanConstructOnThisTile(puttingDownBuilding, mouseOverTile)) clr = clrBad;

                Primitives.DrawImage(Texture2DByBuildingID(puttingDownBuilding, 1), RulesToReal(new Rectangle(mouseOverTile.X, mouseOverTile.Y, 1, 1)), clr);
            }
            if (HavingDemolishTool && mouseOverTile != null)
            {
                Color clr = Color.FromNonPremultiplied(255, 255, 255, 150);
                // The demolish cursor is fainter over an empty tile, because a click there only
                // drops the tool.
                if (mouseOverTile.OccupantBuilding == null) clr = Color.FromNonPremultiplied(255,255,255,50);
                Primitives.DrawImage(Everwinter.IconDemolish, RulesToReal(new Rectangle(mouseOverTile.X, mouseOverTile.Y, 1, 1)), clr);
            }

            // The map border is drawn in tile units, so it follows scrolling and zoom like the
            // tiles do.
            Primitives.DrawRectangle(RulesToReal(new Rectangle(0, 0, Session.Level.Width, Session.Level.Height)), Color.Black, 2); //Outside border

            //Menu
            if (Session.TutorialEnabled)
            {
                // The tutorial box spans the map width above the map and shows the current
                // tutorial step. The Next button from Initialize sits on its lower edge.
                Rectangle rectTutorial = new Rectangle(2, 2, RightBar.X - 4, 100);
                Primitives.DrawAndFillRectangle(rectTutorial, Color.White, Color.DarkGreen, 2);
                Primitives.DrawMultiLineText(Session.Level.Tutorials[Session.TutorialIndex].Text, new Rectangle(rectTutorial.X + 5, rectTutorial.Y + 4, rectTutorial.Width - 10, rectTutorial.Height), Color.Black);
                // The Next button appears only for steps marked Nextable. Other steps move on
                // through the checks in Update.
                bNextTutorial.Visible = Session.Level.Tutorials[Session.TutorialIndex].Nextable;
                bNextTutorial.Draw();
            }

            // The claim button moves below the tutorial box while the box is shown, and otherwise
            // sits at the top of the map.
            if (Session.TutorialEnabled) bClaimVictory.Rectangle = new Rectangle(10, 120, RightBar.X - 20, 40);
            else bClaimVictory.Rectangle = new Rectangle(10, 10, RightBar.X - 20, 40);

            // The flyout occupies the 200 pixels left of the right bar, x 400 to 600. The hover
            // test for tiles excludes x of 400 or more while a flyout is open.
            Rectangle rectSubmenu = new Rectangle(RightBar.X - 200, RightBar.Y, 200, RightBar.Height);
            // Runs before the icon loop. The flyout stays open while the mouse is anywhere over
            // the bar or the flyout strip, and closes as soon as it leaves both.
            if (!Root.IsMouseOver(new Rectangle(RightBar.X - 200, RightBar.Y, RightBar.Width + 200, RightBar.Height))) { submenuChosen = null; submenuY = -1; }

            Primitives.DrawAndFillRectangle(RightBar, Color.Blue, Color.Black, 1);
            for (int i = 0; i < Submenus.Count; i++)
            {
                // Category icons start 30 pixels below the top of the bar and are spaced one tile
                // (40 pixels) apart.
                int yCurrent = RightBar.Y + 30 + i * 40;
                Rectangle RectBigIcon = new Rectangle(RightBar.X, yCurrent, 40, 40);
                Primitives.DrawImage(Everwinter.BaseTile, RectBigIcon);
                Primitives.DrawImage(Texture2DByBuildingID(Submenus[i].MainTexture, 1), new Rectangle(RectBigIcon.X + 3, RectBigIcon.Y + 3, 34, 34));
                // Hovering an icon opens its flyout and lines up the flyout's first row with that
                // icon.
                if (Root.IsMouseOver(RectBigIcon))
                {
                    Primitives.FillRectangle(RectBigIcon, Color.FromNonPremultiplied(255, 255, 255, 100));
                    submenuChosen = Submenus[i];
                    submenuY = yCurrent;
                }
            }
            // Reset before the flyout is drawn, so an entry of a flyout that has since closed
            // cannot be picked in Update.
            submenuOverBuilding = BuildingID.Null;
            if (submenuChosen != null)
            {
                Primitives.FillRectangle(rectSubmenu, Color.FromNonPremultiplied(0,0,255,200));
                for (int i = 0; i < submenuChosen.BuildingsWithin.Count; i++)
                {
                    // Each entry is 40 pixels tall and starts from the y of the icon that opened
                    // the flyout.
                    int yCurrent = submenuY + i * 40;
                    Rectangle rectCurrent = new Rectangle(rectSubmenu.X, yCurrent, rectSubmenu.Width, 40);
                    // The dictionary indexer throws if the ID has no template, which is why every
                    // submenu ID must be registered in LoadBuildingTemplatesAndMenus.
                    BuildingTemplate currentTemplate = BuildingTemplates[submenuChosen.BuildingsWithin[i]];
                    if (Root.IsMouseOver(rectCurrent))
                    {
                        Primitives.FillRectangle(rectCurrent, Color.FromNonPremultiplied(255, 255, 255, 100));
                        submenuOverBuilding = submenuChosen.BuildingsWithin[i];
                        // The long tooltip combines the name, the cost in bits and the full
                        // description. It is drawn later in a box above the bottom bar.
                        Tooltip = currentTemplate.Name + " (costs " + currentTemplate.Cost + " bits)\n" + currentTemplate.Description;
                    }
                    Primitives.DrawImage(Everwinter.BaseTile, new Rectangle(rectSubmenu.X, yCurrent, 40, 40));
                    Primitives.DrawImage(Texture2DByBuildingID(submenuChosen.BuildingsWithin[i], 1), new Rectangle(rectSubmenu.X + 3, yCurrent + 3, 34, 34));
                    Primitives.DrawSingleLineText(currentTemplate.Name, new Vector2(rectSubmenu.X + 45, yCurrent + 5), Color.White, null);
                }
            }

            // Reset before the icons are checked, so the value left after this frame comes only
            // from a control hovered in this frame. The speed buttons below can overwrite it.
            mouseOverStrangeTile = StrangeTile.Null;
            // The bottom four slots of the bar are fixed offsets from its bottom edge: demolish
            // 200 pixels up, advisors 120, objectives 80 and menu 40. The speed buttons fill the
            // gap at y 320 to 360.
            Rectangle rectDemolishTool = new Rectangle(RightBar.X, RightBar.Bottom - 200, 40, 40);
            Rectangle rectSmallAdvisors = new Rectangle(RightBar.X, RightBar.Bottom - 120, 40, 40);
            Rectangle rectObjectives = new Rectangle(RightBar.X, RightBar.Bottom - 80, 40, 40);
            Rectangle rectMenu = new Rectangle(RightBar.X, RightBar.Bottom - 40, 40, 40);
            // The demolish tool exists only on levels whose numerical ID is 4 or higher. On
            // earlier levels its slot is empty and it cannot be hovered or clicked.
            if (Session.Level.NumericalID >= 4)
            {
                Auxiliary.Primitives.DrawImage(Everwinter.IconDemolish, rectDemolishTool);
                if (Root.IsMouseOver(rectDemolishTool))
                {
                    Primitives.FillRectangle(rectDemolishTool, Color.FromNonPremultiplied(255, 255, 255, 100));
                    mouseOverStrangeTile = StrangeTile.Demolish;
                    tooltip = "Demolish Tool";
                }
            }
            Primitives.DrawImage(Everwinter.TileAdvisors, rectSmallAdvisors);
            if (Root.IsMouseOver(rectSmallAdvisors))
            {
                Primitives.FillRectangle(rectSmallAdvisors, Color.FromNonPremultiplied(255, 255, 255, 100));
                mouseOverStrangeTile = StrangeTile.Advisors;
                tooltip = "Advisors";
            }
            Primitives.DrawImage(Everwinter.TileObjectives, rectObjectives);
            if (Root.IsMouseOver(rectObjectives))
            {
                Primitives.FillRectangle(rectObjectives, Color.FromNonPremultiplied(255, 255, 255, 100));
                mouseOverStrangeTile = StrangeTile.Objectives;
                tooltip = "Objectives";
            }
            Primitives.DrawImage(Everwinter.TileMenu, rectMenu);
            if (Root.IsMouseOver(rectMenu))
            {
                Primitives.FillRectangle(rectMenu, Color.FromNonPremultiplied(255, 255, 255, 100));
                mouseOverStrangeTile = StrangeTile.Menu;
                tooltip = "Menu";
            }

            // Four 20x20 buttons in a 2x2 grid: pause and normal speed in the upper row, 2x and
            // 16x in the lower row. Each one can set the local icon tooltip through the ref
            // parameter.
            DrawSpeedButton(new Rectangle(600, 320, 20, 20), StrangeTile.Pause, Everwinter.IconPause, ref tooltip);
            DrawSpeedButton(new Rectangle(620, 320, 20, 20), StrangeTile.Play1, Everwinter.IconPlay1, ref tooltip);
            DrawSpeedButton(new Rectangle(600, 340, 20, 20), StrangeTile.Play2, Everwinter.IconPlay2, ref tooltip);
            DrawSpeedButton(new Rectangle(620, 340, 20, 20), StrangeTile.Play3, Everwinter.IconPlay3, ref tooltip);

            //Bottom bar
            Primitives.DrawAndFillRectangle(BottomBar, Color.Blue, Color.Black, 1);            
            // The left-most slot (x 2) holds the bits, the next one (x 104) the population.
            Rectangle rectBits = new Rectangle(2, BottomBar.Y + 1, 100, 14);
            Rectangle rectPopulation = new Rectangle(104, BottomBar.Y + 1, 100, 14);
            // The 60-pixel panel sits directly above the bottom bar, which is why the tile hover
            // test ignores y of 400 or more while a building is selected.
            Rectangle rectBuildingInformation = new Rectangle(0, BottomBar.Y - 60, BottomBar.Width, 60);
            if (SelectedBuilding != null)
            {
                Primitives.DrawAndFillRectangle(rectBuildingInformation, Color.Blue, Color.Black, 1);
                //Name and image
                Primitives.DrawImage(Texture2DByBuildingID(SelectedBuilding.Template.ID, SelectedBuilding.Level), new Rectangle(rectBuildingInformation.X + 2, rectBuildingInformation.Y + 1, 58, 58));
                // The name shown can depend on the building's current level.
                string strBuildingName = SelectedBuilding.Template.GetName(SelectedBuilding.Level);
                Primitives.DrawSingleLineText(strBuildingName, new Vector2(rectBuildingInformation.X + 65 + 0, rectBuildingInformation.Y + 3), Color.White, null);

                if (SelectedBuilding.IsResidence) //If a residence, display level
                {
                    SpriteFont sf = Library.FontTahomaSmall;
                    // The level is shown only for residences, in the small font under the name.
                    Primitives.DrawSingleLineText("Level " + SelectedBuilding.Level, new Vector2(rectBuildingInformation.X + 65 + 0, rectBuildingInformation.Y + 20), Color.White, sf);
                }

                // Residents are shown against the current maximum. Immigration adds a lime tag and
                // emigration an orange one, and immigration is checked first when both are set.
                if (SelectedBuilding.IsResidence) //If a residence, display residency information
                    Primitives.DrawSingleLineText("Resident ponies: " + SelectedBuilding.Residents + " / " + SelectedBuilding.GetMaximumResidents() + (SelectedBuilding.Immigrating ? " (immigrating)" : SelectedBuilding.Emmigrating ? " (emmigrating!)" : ""), new Vector2(rectBuildingInformation.X + 65 + 0, rectBuildingInformation.Y + 40), SelectedBuilding.Immigrating ? Color.Lime : SelectedBuilding.Emmigrating ? Color.Orange : Color.White, Library.FontTahomaSmall);
                else //if not a residence, display information about staffing and workers
                    Primitives.DrawSingleLineText("Worker ponies: " + SelectedBuilding.Workers + " / " + SelectedBuilding.Template.MaxWorkers + (SelectedBuilding.Workers < SelectedBuilding.Template.MaxWorkers ? " (understaffed)" : ""), new Vector2(rectBuildingInformation.X + 65 + 0, rectBuildingInformation.Y + 40), SelectedBuilding.Workers < SelectedBuilding.Template.MaxWorkers ? Color.White : Color.LimeGreen, Library.FontTahomaSmall);

                if (SelectedBuilding.IsResidence) //If a residence, display food one has
                {
                    SpriteFont sf;

                    sf = Library.FontTahomaSmall;
                    // Counts Berries, Bread and Phytoplankton as food; Water has its own line
                    // below. The value is truncated to an int for display.
                    Primitives.DrawSingleLineText("Food (" + SelectedBuilding.FoodVariety + " types): " + (int)SelectedBuilding.Resources.Sum(kvp => (kvp.Key == Resource.Berries || kvp.Key == Resource.Bread || kvp.Key == Resource.Phytoplankton) ? kvp.Value : 0), new Vector2(rectBuildingInformation.X + 250, rectBuildingInformation.Y + 10), Color.White, sf);
                    sf = Library.FontTahomaSmall;
                    // Sums the stock of Furniture, Clothing and Juice, the same way the food line
                    // above sums its three food types.
                    Primitives.DrawSingleLineText("Luxury (" + SelectedBuilding.LuxuryVariety + " types): " + (int)SelectedBuilding.Resources.Sum(kvp => (kvp.Key == Resource.Furniture || kvp.Key == Resource.Clothing || kvp.Key == Resource.Juice) ? kvp.Value : 0), new Vector2(rectBuildingInformation.X + 250, rectBuildingInformation.Y + 25), Color.White, sf);
                    sf = Library.FontTahomaSmall;
                    // Water is read straight from the resource dictionary and truncated to an int
                    // for display.
                    Primitives.DrawSingleLineText("Water: " + (int)SelectedBuilding.Resources[Resource.Water], new Vector2(rectBuildingInformation.X + 250, rectBuildingInformation.Y + 40), Color.White, sf);
                    if (SelectedBuilding.ConstructionInProgress)
                    {
                        sf = Library.FontTahomaSmall;                        
                        // While work is under way: a target above the current level means
                        // construction if the target is 1 and an upgrade otherwise, and any other
                        // target means a downgrade.
                        Primitives.DrawSingleLineText(SelectedBuilding.ConstructionTargetLevel > SelectedBuilding.Level ? SelectedBuilding.ConstructionTargetLevel == 1 ? "Construction in progress..." : "Upgrade in progress...." : "Downgrade in progress...", new Vector2(rectBuildingInformation.X + 400, rectBuildingInformation.Y + 40), Color.White, sf);
                    }
                    else
                    {
                        string strMessage = "";

                        Color clrMessage = Color.White;
                        // Comparing target and current level chooses the message: equal shows what
                        // the next level needs (or the maximum at level 3), higher means an
                        // upgrade is coming, and lower lists what the current level needs before
                        // the ponies leave.
                        int targ = SelectedBuilding.ConstructionTargetLevel;
                        int curr = SelectedBuilding.Level;
                        if (targ == curr) //Stagnation, OR approaching maximum.
                        {
                            if (curr == 3) { clrMessage = Color.LimeGreen; strMessage = "Maximum Level."; }
                            else strMessage = "Wants: " + SelectedBuilding.WhatIsNeededToUpgradeToLevel(curr + 1);
                        }
                        else if (targ > curr)
                        {
                            strMessage = "Will upgrade soon: ";
                        }
                        else if (targ < curr)
                        {
                            clrMessage = Color.Orange;
                            // Asks what is needed for the current level, not the next one, because
                            // the house is about to lose the level it has.
                            strMessage = "Needs: " + SelectedBuilding.WhatIsNeededToUpgradeToLevel(curr) + Environment.NewLine + "Ponies will emigrate otherwise.";
                        }
                        Primitives.DrawSingleLineText(strMessage, new Vector2(rectBuildingInformation.X + 400, rectBuildingInformation.Y + 10), clrMessage, Library.FontTahomaSmall);

                        // The bar is drawn only when happiness is nonzero. It shows how far
                        // happiness has moved toward Session.HAPPINESS_TO_BEGIN_LEVEL_CHANGE, in
                        // lime for positive values and red for negative ones.
                        if (SelectedBuilding.Happiness != 0)
                        {
                            float prop = 0f;
                            // The negative branch flips the sign so that the fill width stays
                            // positive for unhappy houses too.
                            if (SelectedBuilding.Happiness >= 0) prop = SelectedBuilding.Happiness / Session.HAPPINESS_TO_BEGIN_LEVEL_CHANGE;
                            else prop = -SelectedBuilding.Happiness / Session.HAPPINESS_TO_BEGIN_LEVEL_CHANGE;
                            Rectangle rect = new Rectangle(rectBuildingInformation.X + 400, rectBuildingInformation.Y + 42, 100, 10);
                            Primitives.FillRectangle(rect, Color.Gray);
                            Primitives.FillRectangle(new Rectangle(rect.X, rect.Y, (int)(rect.Width * prop), rect.Height), SelectedBuilding.Happiness >= 0 ? Color.Lime : Color.Red);
                            Primitives.DrawRectangle(rect, Color.Black, 1);
                        }
                    }
                }
                else //if not a residence, display building information
                {
                    SpriteFont sf = Library.FontTahomaSmall;

                    // Non-residences show their template description in place of resource stocks.
                    Primitives.DrawMultiLineText(SelectedBuilding.Template.Description, new Rectangle(rectBuildingInformation.X + 255, rectBuildingInformation.Y + 5, 310, 60), Color.White, sf);

                    Rectangle rect = new Rectangle(rectBuildingInformation.X + 255, rectBuildingInformation.Y + 48, 200, 10);
                    // These checks run in order and only the first match is shown. A Spa without
                    // heavy heat or a Melting Centre on a tile that is no longer snow gets a red
                    // warning before any staffing status.
                    if (SelectedBuilding.Template.ID == BuildingID.Spa && SelectedBuilding.Where.HeatLevel != HeatLevel.HeavyHeat) //Spa is not working
                    {
                        Primitives.DrawSingleLineText("Requires heavy heat to operate. Build a Magic Boiler nearby.", new Vector2(rect.X, rect.Y - 7), Color.Red, Library.FontTahomaSmall);
                    }
                    else if (SelectedBuilding.Template.ID == BuildingID.MeltingCentre && SelectedBuilding.Where.Type != TileType.Snow) //Melting centre is not working
                    {
                        Primitives.DrawSingleLineText("The snow has melted on this tile. Do not build Boilers nearby.", new Vector2(rect.X, rect.Y - 7), Color.Red, Library.FontTahomaSmall);
                    }
                    else if (SelectedBuilding.Template.ID == BuildingID.CloudEliminator || SelectedBuilding.Template.ID == BuildingID.Arena || SelectedBuilding.Template.ID == BuildingID.Theatre || SelectedBuilding.Template.ID == BuildingID.Spa) //production buildings (including the one above)
                    {
                        if (SelectedBuilding.ProvidingHeatOrFun)
                        {
                            Primitives.DrawSingleLineText("Fully functional.", new Vector2(rect.X, rect.Y - 7), Color.LimeGreen, Library.FontTahomaSmall);
                        }
                        else
                        {
                            if (SelectedBuilding.Template.ID == BuildingID.Spa && SelectedBuilding.Where.HeatLevel != HeatLevel.HeavyHeat) //Spa is not working
                            {
                                Primitives.DrawSingleLineText("No effect (needs heavy heat).", new Vector2(rect.X, rect.Y - 7), Color.Red, Library.FontTahomaSmall);
                            }
                            Primitives.DrawSingleLineText("No effect (understaffed).", new Vector2(rect.X, rect.Y - 7), Color.Red, Library.FontTahomaSmall);

                        }
                    }
                    else //Any other building with no "last produced" message (but still a production building)
                    {
                        // Production buildings get a progress bar toward their next output. It is
                        // full after 7 days; for example, 3.5 days since LastActionIn fills 100 of
                        // 200 pixels. A building under construction shows an empty bar.
                        Primitives.FillRectangle(rect, Color.Gray);
                        float prop = Session.CurrentDay - SelectedBuilding.LastActionIn;
                        if (SelectedBuilding.ConstructionInProgress) { prop = 0; }
                        Primitives.FillRectangle(new Rectangle(rect.X, rect.Y, (int)(rect.Width * (prop / 7f)), rect.Height), Color.Lime);                    
                        Primitives.DrawRectangle(rect, Color.Black, 1);
                    }
                }
            }

            if (Tooltip != "")
            {
                // The text is measured against a 390-pixel width, and the 400-pixel box grows
                // upward from the bottom bar by the measured height plus 10 pixels of padding.
                Rectangle rectSizeOfText = Auxiliary.Primitives.GetMultiLineTextBounds(Tooltip, new Rectangle(0, 0, 390, 1000), Auxiliary.Library.FontTahomaSmall);
                Primitives.FillRectangle(new Rectangle(0, BottomBar.Y - rectSizeOfText.Height - 10, 400, rectSizeOfText.Height + 10), Color.FromNonPremultiplied(0, 0, 255, 150));
                Primitives.DrawMultiLineText(Tooltip, new Rectangle(5, BottomBar.Y - rectSizeOfText.Height - 5, rectSizeOfText.Width, rectSizeOfText.Height), Color.White, Library.FontTahomaSmall);
            }
            Primitives.DrawSingleLineText("Bits: " + Session.Bits, new Vector2(rectBits.X + 2, rectBits.Y), Color.White, Library.FontTahomaSmall);
            Primitives.DrawSingleLineText("Population: " + Session.CurrentPopulation, new Vector2(rectPopulation.X + 2, rectPopulation.Y), Color.White, Library.FontTahomaSmall);
            // The cast applies to CurrentDay before the modulus, so day 75.6 is shown as 75 % 30 =
            // 15.
            Primitives.DrawSingleLineText("Month: " + Session.MonthToString(Session.CurrentMonth) + " (day " + (int)Session.CurrentDay % 30 + ")", new Vector2(rectPopulation.X + 150, rectPopulation.Y), Color.White, Library.FontTahomaSmall);
            // The open flyout's name wins over the icon tooltip in this corner of the bottom bar.
            if (submenuChosen != null)
            {
                Primitives.DrawSingleLineText(submenuChosen.MenuName, new Vector2(BottomBar.Right - 100, BottomBar.Y + 3), Color.White, Library.FontTahomaSmall);
            }
            else if (tooltip != "")
            {
                Primitives.DrawSingleLineText(tooltip, new Vector2(BottomBar.Right - 100, BottomBar.Y + 3), Color.White, Library.FontTahomaSmall);
            }

            // The claim button is shown only after Update has set VictoryCanBeClaimed, through a
            // level goal or the ClaimVictory tutorial step.
            bClaimVictory.Visible = Session.VictoryCanBeClaimed;
            bClaimVictory.Draw();

            // The overlay covers the map area but not the right bar. Update freezes game time
            // while it is open, and a left click at x 600 or more closes it.
            if (AdvisorsVisible)
            {
                Primitives.FillRectangle(new Rectangle(0, 0, 600, 480), Color.FromNonPremultiplied(0, 0, 255, 220));
                // Cleared each frame so that only an available, hovered portrait can be picked by
                // the next click in Update.
                MouseOverAdvisor = AdvisorID.Null;
                // Draws six 100-pixel columns in the order of AllAdvisors, which must hold exactly
                // six entries for this loop.
                for (int i = 0; i < 6; i++)
                {
                    AdvisorID aid = AllAdvisors[i];
                    Rectangle rect = new Rectangle(i * 100, 0, 100, 158);
                    Texture2D tex = Texture2DByAdvisorID(aid);
                    // Only advisors the level permits can be highlighted or hovered. The others
                    // are drawn as black silhouettes labelled unavailable.
                    if (SourceLevel.AdvisorPermissions.Contains(aid))
                    {
                        if (CurrentAdvisor == aid) Primitives.FillRectangle(rect, Color.FromNonPremultiplied(255, 0, 255, 100));
                        if (Root.IsMouseOver(rect)) { Primitives.FillRectangle(rect, Color.FromNonPremultiplied(255, 255, 255, 100)); MouseOverAdvisor = aid; }
                        // The portrait is stretched to the column width but keeps its own pixel
                        // height.
                        sb.Draw(tex, new Rectangle(rect.X, rect.Y, rect.Width, tex.Height), Color.White);
                        Primitives.DrawMultiLineText(aid.ToString(), new Rectangle(rect.X - 1, rect.Y + 128 - 1, rect.Width, 40), Color.Black, null, Primitives.TextAlignment.Top);
                        Primitives.DrawMultiLineText(aid.ToString(), new Rectangle(rect.X, rect.Y + 128, rect.Width, 40), Color.White, null, Primitives.TextAlignment.Top);
                        Primitives.DrawMultiLineText(PonyNameFromAdvisor(aid), new Rectangle(rect.X - 1, rect.Y + 145 - 1, rect.Width, 40), Color.Black, Library.FontTahomaSmall, Primitives.TextAlignment.Top);
                        Primitives.DrawMultiLineText(PonyNameFromAdvisor(aid), new Rectangle(rect.X, rect.Y + 145, rect.Width, 40), Color.White, Library.FontTahomaSmall, Primitives.TextAlignment.Top);
                    }
                    else //no such advisor
                    {
                        sb.Draw(tex, new Rectangle(rect.X, rect.Y, rect.Width, tex.Height), Color.Black);
                        Primitives.DrawMultiLineText("unavailable", new Rectangle(rect.X - 1, rect.Y + 120 - 1, rect.Width, 40), Color.Black, null, Primitives.TextAlignment.Top);
                        Primitives.DrawMultiLineText("unavailable", new Rectangle(rect.X, rect.Y + 120, rect.Width, 40), Color.White, null, Primitives.TextAlignment.Top);
                    }
                }
                // The lower part of the overlay holds the statistics lines at the top and the
                // advisor's quote in its bottom 120 pixels.
                Rectangle rectInformation = new Rectangle(10, 160, 580, 310);
                Primitives.DrawRectangle(rectInformation, Color.White, 1);
                Color clrInformation = Color.White;
                string strInformation = "";
                switch (CurrentAdvisor)
                {
                    //Fluttershy: population
                    //Twilight Sparkle: diplomacy
                    //Rarity: economy
                    //Applejack: food
                    //Pinkie: fun
                    //Rainbow: cold
                    case AdvisorID.Population:
                        Primitives.DrawSingleLineText("Total Pony Population: " + Session.CurrentPopulation, new Vector2(rectInformation.X + 10, rectInformation.Y + 10), Color.White);
                        Primitives.DrawSingleLineText("Total Emmigrations: " + Session.Emmigrations, new Vector2(rectInformation.X + 10, rectInformation.Y + 30), Session.Emmigrations > 0 ? Color.Red : Color.White);
                        // A residence counts as unhappy when its happiness is below zero, the same
                        // rule that paints its tile red on the map.
                        int unhappyResidenceCount = Session.Buildings.Count(b => b.IsResidence && b.Happiness < 0);
                        Primitives.DrawSingleLineText("Unhappy residences: " + unhappyResidenceCount, new Vector2(rectInformation.X + 10, rectInformation.Y + 50), unhappyResidenceCount > 0 ? Color.Red : Color.White);
                        // Each residence adds a flat 20, the upper bound of every house
                        // description, whatever its current level.
                        Primitives.DrawSingleLineText("Maximum Potential Population: " + Session.Buildings.Sum(b => b.IsResidence ? 20 : 0), new Vector2(rectInformation.X + 10, rectInformation.Y + 70), Color.White);
                        if (unhappyResidenceCount > 0)
                        {
                            strInformation = "Um, someponies could perhaps be unhappy. We could... perhaps... build appropriate buildings for them? I mean, if that's alright with you.";
                            clrInformation = Color.Red;
                        }
                        else
                        {
                            strInformation = "You are running a very happy town, Princess. I am so happy to be here.";
                            clrInformation = Color.LimeGreen;
                        }
                        break;
                    case AdvisorID.Diplomacy:
                        // The float cast forces a real division, so houses at levels 1, 2 and 2
                        // average 1.67 instead of 1.
                        float averageLevel = (float)Session.Buildings.Sum(b => b.IsResidence ? b.Level : 0) / Session.Buildings.Count(b => b.IsResidence);
                        // Expected average house level: 2.2 on Finale and Heat, 1.0 on
                        // NotUnicornia, Landfall and the Tutorial, and 1.2 on every other level.
                        float expectedLevel = new LevelID[] { LevelID.Finale, LevelID.Heat }.Contains(Session.Level.ID) ? 2.2f : (Session.Level.ID == LevelID.NotUnicornia || Session.Level.ID == LevelID.Tutorial || Session.Level.ID == LevelID.Landfall) ? 1.0f : 1.2f;
                        // The time goal grows with the level's numerical ID: 90 days per step plus
                        // 30. Level 2, for example, must be played in under 210 days.
                        bool timeSpentBelowThreshold = Session.CurrentDay < 90 * Session.Level.NumericalID + 30;
                        Primitives.DrawSingleLineText("Total Emmigrations: " + Session.Emmigrations, new Vector2(rectInformation.X + 10, rectInformation.Y + 10), Session.Emmigrations > 0 ? Color.Red : Color.White);
                        Primitives.DrawSingleLineText("Total Demolitions: " + Session.Demolitions, new Vector2(rectInformation.X + 10, rectInformation.Y + 30), Session.Demolitions > 0 ? Color.Red : Color.White);
                        Primitives.DrawSingleLineText("Total Time Spent: " + (int)Session.CurrentDay + " days", new Vector2(rectInformation.X + 10, rectInformation.Y + 50), !timeSpentBelowThreshold ? Color.Red : Color.White);
                        // The average is truncated to one decimal for display, so 1.67 is shown as
                        // 1.6. The colour still compares the untruncated value.
                        Primitives.DrawSingleLineText("Average level of residences: " + ((int)(averageLevel * 10) / 10f), new Vector2(rectInformation.X + 10, rectInformation.Y + 70), averageLevel >= expectedLevel ? Color.White : Color.Red);
                        Primitives.DrawSingleLineText(Session.Cheated ? "You have cheated." : "You have not yet cheated.", new Vector2(rectInformation.X + 10, rectInformation.Y + 90), Session.Cheated ? Color.Red : Color.White);
                        // Scores five goals, one point each: no emigrations, no demolitions,
                        // within the time goal, the expected house level reached, and no cheating.
                        int count = ((Session.Emmigrations == 0 ? 1 : 0) + (Session.Demolitions == 0 ? 1 : 0) + (timeSpentBelowThreshold ? 1 : 0) + (averageLevel >= expectedLevel ? 1 : 0) + (Session.Cheated ? 0 : 1));
                        // Five points give the perfect-record quote, three or four the mild one,
                        // one or two the disaster one, and zero the cheating rebuke in red.
                        if (count >= 5)
                        {
                            strInformation = "We've got a perfect record! Princess Celestia is sure to be pleased.";
                            clrInformation = Color.LimeGreen;
                        }
                        else if (count >= 3) strInformation = "There are some spots on the record but overall, I think we're going to do fine.";
                        else if (count >= 1) strInformation = "This is a disaster. A catastrophe. How could I have let this happen?";
                        else if (count == 0) { strInformation = "I'm almost losing my faith in you. You cheated and we still fare so poorly?"; clrInformation = Color.Red; }
                        break;
                    case AdvisorID.Economy:
                        Primitives.DrawSingleLineText("Bits: " + Session.Bits, new Vector2(rectInformation.X + 10, rectInformation.Y + 10), Color.White);                        
                        // Expected monthly funding is the current population times
                        // Session.BITS_PER_MONTH_PER_PONY.
                        Primitives.DrawSingleLineText("Expected funding: " + Session.CurrentPopulation * Session.BITS_PER_MONTH_PER_PONY + " bits", new Vector2(rectInformation.X + 10, rectInformation.Y + 30), Color.White);
                        // Funding is taken to arrive every 30 days. At day 42.5 this shows 30 -
                        // 12.5 = 17.5, truncated to 17.
                        Primitives.DrawSingleLineText("Funding arrives in: " + (int)(30 - Session.CurrentDay % 30) + " days", new Vector2(rectInformation.X + 10, rectInformation.Y + 50), Color.White);
                        // More than 500 bits counts as rich and 100 to 500 as comfortable. Exactly
                        // 0 gets its own message, and every other amount, including a negative
                        // balance, gets the warning about having little money.
                        if (Session.Bits > 500) { clrInformation = Color.LimeGreen; strInformation = "Money should not be your concern, darling. You have enough of it to build several towns."; }
                        else if (Session.Bits >= 100) strInformation = "We have some money, yes, but I would advise you not to squander it, your highness.";
                        else if (Session.Bits == 0) { clrInformation = Color.Red; strInformation = "Of all the things that could happen, this is THE - WORST - POSSIBLE - THING! ...because, you know, we have no money."; }
                        else { strInformation = "We have preciously little money, your majesty. We must plan our next moves carefully, or wait for more funding."; clrInformation = Color.Red; }
                        break;
                    case AdvisorID.Fun:
                        Primitives.DrawSingleLineText("Theatres: " + Session.Buildings.Count(b => b.Template.ID == BuildingID.Theatre), new Vector2(rectInformation.X + 10, rectInformation.Y + 10), Color.White);
                        Primitives.DrawSingleLineText("Spas: " + Session.Buildings.Count(b => b.Template.ID == BuildingID.Spa), new Vector2(rectInformation.X + 10, rectInformation.Y + 30), Color.White);
                        Primitives.DrawSingleLineText((Session.Buildings.Find(b => b.Template.ID == BuildingID.Arena) != null) ? "We own an Arena." : "We don't have any Arenas.", new Vector2(rectInformation.X + 10, rectInformation.Y + 50), Color.White);
                        Primitives.DrawSingleLineText("Total Residences: " + Session.Buildings.Count(b => b.IsResidence), new Vector2(rectInformation.X + 10, rectInformation.Y + 70), Color.White);
                        Primitives.DrawSingleLineText("Residences with access to fun: " + Session.Buildings.Count(b => b.IsResidence && b.HasAccessToFun), new Vector2(rectInformation.X + 10, rectInformation.Y + 90), Color.White);
                        strInformation = "Hi, player! If you ever want to all that serious-face everypony's-lives-depend-on-me-making-right-decisions thing and I'll show you all the fun you can have in this town.";
                        clrInformation = Color.LimeGreen;
                        // Shows the warning when any residence lacks fun, found by comparing how
                        // many residences have fun with how many residences exist.
                        if (Session.Buildings.Count(b => b.IsResidence && b.HasAccessToFun) < Session.Buildings.Count(b => b.IsResidence))
                        {
                            Primitives.DrawSingleLineText("Some residences have no access to fun.", new Vector2(rectInformation.X + 10, rectInformation.Y + 110), Color.Red);
                            strInformation = "Oh no, somepony is not having fun!!!!!! Oh, what is Dashie going to do now? Them pegasi hate it when they can't relax well.";
                            clrInformation = Color.Red;
                        }
                        else Primitives.DrawSingleLineText("We have all the fun in this town covered at all times.", new Vector2(rectInformation.X + 10, rectInformation.Y + 110), Color.LimeGreen);
                        break;
                    case AdvisorID.Cold:
                        // An earth pony house counts as very cold only when it has neither low
                        // heat nor access to fun, while a unicorn house counts whenever it lacks
                        // low heat.
                        int veryColdEarthponyHouses = Session.Buildings.Count(b => b.Template.ID == BuildingID.EarthPonyHouse && !b.HasAtLeastLowHeat && !b.HasAccessToFun);
                        int veryColdUnicornHouses = Session.Buildings.Count(b => b.Template.ID == BuildingID.UnicornHouse && !b.HasAtLeastLowHeat);
                        int unicornHousesWithoutHeavyHeat = Session.Buildings.Count(b => b.Template.ID == BuildingID.UnicornHouse && !b.HasUltimateHeat);
                        Primitives.DrawSingleLineText("Very cold Unicorn residences: " + veryColdUnicornHouses, new Vector2(rectInformation.X + 10, rectInformation.Y + 10), veryColdUnicornHouses > 0 ? Color.Red : Color.White);
                        Primitives.DrawSingleLineText("Unicorn houses without heavy heat: " + unicornHousesWithoutHeavyHeat, new Vector2(rectInformation.X + 10, rectInformation.Y + 30), unicornHousesWithoutHeavyHeat > 0 ? Color.Red : Color.White);
                        Primitives.DrawSingleLineText("Earth pony houses without heat or fun: " + veryColdEarthponyHouses, new Vector2(rectInformation.X + 10, rectInformation.Y + 50), veryColdEarthponyHouses > 0 ? Color.Red : Color.White);
                        int understaffedHeatProductionBuildings = Session.Buildings.Count(b => b.Workers<b.Template.MaxWorkers && (b.Template.ID== BuildingID.CloudEliminator || b.Template.ID== BuildingID.MagicBoiler));
                        Primitives.DrawSingleLineText(understaffedHeatProductionBuildings > 0 ? "Some Magic Boilers or Cloud Eliminators are not fully staffed!" : "All heat production buildings are fully staffed.", new Vector2(rectInformation.X + 10, rectInformation.Y + 70), understaffedHeatProductionBuildings > 0 ? Color.Red : Color.White);
                        // The quotes are checked in order of severity. When everything is fine the
                        // hot quote wins, very cold houses come next, then unicorn houses without
                        // heavy heat, then understaffed heat buildings.
                        if (veryColdEarthponyHouses == 0 && veryColdUnicornHouses == 0 && unicornHousesWithoutHeavyHeat == 0 && understaffedHeatProductionBuildings == 0) { strInformation = "Wow, it's so hot in here I can barely stand it."; clrInformation = Color.LimeGreen; }
                        else if (veryColdEarthponyHouses > 0 || veryColdUnicornHouses > 0) { strInformation = "You know why this place can't be 20% cooler? Because it already is!"; clrInformation = Color.Red; }
                        else if (unicornHousesWithoutHeavyHeat > 0) { strInformation = "It would help the unicorns if it weren't so cold near their palaces."; clrInformation = Color.White; }
                        else if (understaffedHeatProductionBuildings > 0) { strInformation = "You know those heat production stuff things won't do us any good if nopony operates them, right?"; clrInformation = Color.White; }
                        else strInformation = "Hey, it's a frozen continent, but other than that, we're cool.";
                        break;
                    case AdvisorID.Food:
                        // Weekly output is scaled by staffing in integer arithmetic: 30 food a day
                        // at full staff. A camp with 3 of 5 workers gives 3 * 7 * 30 / 5 = 126.
                        int totalWeeklyFoodProduction = Session.Buildings.Sum(b => (b.Template.ID == BuildingID.PhytoplanktonFarm || b.Template.ID == BuildingID.Fields || b.Template.ID == BuildingID.ForagingCamp) ? (b.Workers * 7 * 30 / b.Template.MaxWorkers) : 0);
                        // Water uses 50 a day at full staff, so a Melting Centre with 4 of 10
                        // workers gives 4 * 7 * 50 / 10 = 140 a week.
                        int totalWeeklyWaterProduction = Session.Buildings.Sum(b => (b.Template.ID == BuildingID.MeltingCentre) ? (b.Workers * 7 * 50 / b.Template.MaxWorkers) : 0);
                        // Weekly consumption is residents times each house's consume rate times 7.
                        // The water check further down compares against this same figure.
                        float totalWeeklyFoodConsumption = Session.Buildings.Sum(b => b.IsResidence ? (b.Residents * b.GetConsumeRate() * 7) : 0);
                        strInformation = "Everything is just fine as ah see it.";
                        Primitives.DrawSingleLineText("Food production per week: " + totalWeeklyFoodProduction, new Vector2(rectInformation.X + 10, rectInformation.Y + 10), Color.White);
                        Primitives.DrawSingleLineText("Food consumption per week: " + (int)totalWeeklyFoodConsumption, new Vector2(rectInformation.X + 10, rectInformation.Y + 30), Color.White);
                        if (totalWeeklyFoodProduction >= totalWeeklyFoodConsumption) Primitives.DrawSingleLineText("We are producing an excess of food.", new Vector2(rectInformation.X + 10, rectInformation.Y + 50), Color.LimeGreen);
                        else { Primitives.DrawSingleLineText("Our food stores are being depleted.", new Vector2(rectInformation.X + 10, rectInformation.Y + 50), Color.Red); strInformation = "Am sorry to bother ya, Princess, but might ah suggest we build up our food production chains?"; clrInformation = Color.Red; }
                        // Second pass: production is split by food type, and each type is compared
                        // with the share of consumption one type has to cover.
                        float phytoplanktonFoodProduction = 0, berriesFoodProduction = 0, breadFoodProduction = 0, foodConsumptionPerType = 0;
                        foreach (Building b in Session.Buildings)
                        {
                            if (b.IsResidence)
                            {
                                // The weekly need for each single food type: total consumption
                                // is split across the FoodVariety types the house eats. Each food
                                // source below is compared against this share. A house with no
                                // food yet counts its whole need.
                                foodConsumptionPerType += b.Residents * b.GetConsumeRate() * 7 / Math.Max(1, b.FoodVariety);
                            }
                            // The same staffing formula as the total above, kept separately for
                            // berries, phytoplankton and bread.
                            if (b.Template.ID == BuildingID.ForagingCamp) berriesFoodProduction += b.Workers * 7 * 30 / b.Template.MaxWorkers;
                            if (b.Template.ID == BuildingID.PhytoplanktonFarm) phytoplanktonFoodProduction += b.Workers * 7 * 30 / b.Template.MaxWorkers;
                            if (b.Template.ID == BuildingID.Fields) breadFoodProduction += b.Workers * 7 * 30 / b.Template.MaxWorkers;
                        }
                        // A type with no production gets a neutral line, not a red one. Only a
                        // type that is produced but falls short turns red.
                        Primitives.DrawSingleLineText(berriesFoodProduction == 0 ? "We are not producing any berries." : berriesFoodProduction >= foodConsumptionPerType ? "Our production of berries is greater than their consumption." : "We are running out of berries!", new Vector2(rectInformation.X + 10, rectInformation.Y + 70), (berriesFoodProduction != 0 && berriesFoodProduction < foodConsumptionPerType) ? Color.Red : Color.White);
                        Primitives.DrawSingleLineText(phytoplanktonFoodProduction == 0 ? "We are not fishing for any phytoplankton." : phytoplanktonFoodProduction >= foodConsumptionPerType ? "Our supply of phytoplankton is greater than its consumption." : "We are running out of phytoplankton!", new Vector2(rectInformation.X + 10, rectInformation.Y + 90), (phytoplanktonFoodProduction != 0 && phytoplanktonFoodProduction < foodConsumptionPerType) ? Color.Red : Color.White);
                        Primitives.DrawSingleLineText(breadFoodProduction == 0 ? "We are not harvesting any bread." : breadFoodProduction >= foodConsumptionPerType ? "We produce more bread than we need." : "We don't have enough bread!", new Vector2(rectInformation.X + 10, rectInformation.Y + 110), (breadFoodProduction != 0 && breadFoodProduction < foodConsumptionPerType) ? Color.Red : Color.White);
                        // The all-food-is-fine quote needs every type to be strictly above its
                        // share, while the three status lines above accept equal amounts.
                        if (phytoplanktonFoodProduction > foodConsumptionPerType && berriesFoodProduction > foodConsumptionPerType && breadFoodProduction > foodConsumptionPerType)
                        {
                            strInformation = "Don't worry about food, sugarcube... em, princess. We have all the food we'll ever need.";
                            clrInformation = Color.LimeGreen;
                        }

                        // Water production is compared with total food consumption, and a shortage
                        // overrides any food quote set above.
                        Primitives.DrawSingleLineText(totalWeeklyWaterProduction < totalWeeklyFoodConsumption ? "We are running out of water!" : "We are producing more drinkable water than we need.", new Vector2(rectInformation.X + 10, rectInformation.Y + 130), totalWeeklyWaterProduction >= totalWeeklyFoodConsumption ? Color.White : Color.Red);
                        if (totalWeeklyWaterProduction < totalWeeklyFoodConsumption) { strInformation = "Oh oh, Ah'm runnin' out of drinkable water here! We need more melting centres now!"; clrInformation = Color.Red; }
                        break;
                    default: break;
                }
                // Every advisor's quote is wrapped in quotation marks and drawn in the bottom 120
                // pixels of the information area, in the colour the chosen case set.
                Primitives.DrawMultiLineText("\"" + strInformation + "\"", new Rectangle(rectInformation.X + 10, rectInformation.Bottom - 120, rectInformation.Width - 20, 119), clrInformation, Library.FontTahomaNormalBold);
            }
            // Called last, so anything the base phase draws ends up on top of this screen.
            base.Draw(sb, game, elapsedSeconds);
        }
        /// <summary>
        /// The label printed under each advisor portrait. An unknown ID gets a fallback label
        /// instead of an exception.
        /// </summary>
        private string PonyNameFromAdvisor(AdvisorID advisorId)
        {
            switch (advisorId)
            {
                case AdvisorID.Cold: return "Rainbow Dash";
                case AdvisorID.Diplomacy: return "Twilight Sparkle";
                case AdvisorID.Economy: return "Rarity";
                case AdvisorID.Food: return "Applejack";
                case AdvisorID.Fun: return "Pinkie Pie";
                case AdvisorID.Population: return "Fluttershy";
                default: return "Unrecognized Pony Advisor";
            }
        }
        /// <summary>
        /// Draws one speed button. It is tinted yellow when it is the current speed and lightened
        /// when hovered, and hovering also records it in mouseOverStrangeTile and sets the caller's
        /// tooltip through the ref parameter.
        /// </summary>
        public void DrawSpeedButton(Rectangle rectWhere, StrangeTile strangeTile, Texture2D texture, ref string tooltip)
        {
            Primitives.DrawImage(texture, rectWhere);
            if (CurrentSpeed == strangeTile) Primitives.FillRectangle(rectWhere, Color.FromNonPremultiplied(Color.Yellow.R, Color.Yellow.G, Color.Yellow.B, 100));
            // The labels match the scaling in Update: Play2 doubles and Play3 multiplies elapsed
            // game time by 16.
            if (Root.IsMouseOver(rectWhere)) { Primitives.FillRectangle(rectWhere, Color.FromNonPremultiplied(255, 255, 255, 100)); mouseOverStrangeTile = strangeTile; switch (strangeTile) { case StrangeTile.Pause: tooltip = "Pause"; break; case StrangeTile.Play1: tooltip = "Normal Speed"; break; case StrangeTile.Play2: tooltip = "Fast Forward (2x)"; break; case StrangeTile.Play3: tooltip = "Dash Forward (16x)"; break; } }

        }
        /// <summary>
        /// Upward drift of floating texts, in pixels per second.
        /// </summary>
        public float OVERHEAD_MOVEMENT = 40f;
        /// <summary>
        /// Checks run in a fixed order, and the first one that decides returns. Occupied tiles
        /// always fail, Wonderwell Towers need a wonderwell tile, and pegasus buildings are tested
        /// before the rock rule, so they may stand on rock.
        /// </summary>
        private bool CanConstructOnThisTile(BuildingID puttingDownBuilding, Tile tile) //whether one can put this down on this tile
        {
            if (tile.OccupantBuilding != null) return false; //no building may be placed on spaces occupied by other buildings
            if (puttingDownBuilding == BuildingID.WonderwellTower) return tile.Type == TileType.Wonderwell; //Wonderwell Towers may only be built on wonderwells, other things may only be built on land
            // Pegasus buildings accept grass, rock, snow and water.
            if (new BuildingID[] { BuildingID.CloudEliminator, BuildingID.RainbowPool, BuildingID.PegasusHouse }.Contains(puttingDownBuilding)) //If a pegasus building
            {
                return (tile.Type == TileType.Grass || tile.Type == TileType.Rock || tile.Type == TileType.Snow) || tile.Type == TileType.Water;
            }
            else if (tile.Type == TileType.Rock) return false; //other buildings cannot be placed on rock
            else
            {
                // Remaining buildings each need their resource tile. A Magic Boiler on water, for
                // example, reaches the default case and is rejected because it needs snow or
                // grass.
                switch (puttingDownBuilding)
                {
                    case BuildingID.MeltingCentre: return tile.Type == TileType.Snow;
                    case BuildingID.ForagingCamp: return tile.Type == TileType.Berries;
                    case BuildingID.PhytoplanktonFarm: return tile.Type == TileType.Phytoplankton;
                    case BuildingID.Sawmill: return (tile.Type == TileType.Tree);
                    case BuildingID.Fields: return (tile.Type == TileType.Grass);
                    case BuildingID.WoolMaker: return (tile.Type == TileType.Grass);
                    // The default covers the earth pony and unicorn houses, Magic Boiler, Theatre,
                    // Spa and Arena.
                    default: return (tile.Type == TileType.Snow || tile.Type == TileType.Grass);
                }
            }
        }
        /// <summary>
        /// The order here sets the order of the portrait columns in the overlay, from left to
        /// right.
        /// </summary>
        private AdvisorID[] AllAdvisors = new AdvisorID[] { AdvisorID.Economy, AdvisorID.Food, AdvisorID.Population, AdvisorID.Diplomacy, AdvisorID.Cold, AdvisorID.Fun };

        #region Border/zoom calculations and associated methods, added after everything else
        /// <summary>
        /// Converts screen pixels to tile units. At zoom 1 the mouse at (360,240) gives (40,0) / 40
        /// + (7,7) = (8,7). Draw floors this to find the hovered tile.
        /// </summary>
        private Vector2 RealToRules(Vector2 vectReal)
        {
            Vector2 onscreenDiff = vectReal - CenterScreenReal;
            Vector2 onscreenDiff2 = onscreenDiff / (DEFAULT_TILESIZE * ZoomFactor);
            return onscreenDiff2 + CenterScreenRules;
        }
        /// <summary>
        /// Converts the top-left corner through the vector overload and scales the size by the tile
        /// size. Both are truncated to ints, so at some zoom levels neighbouring tiles can be off
        /// by a pixel.
        /// </summary>
        private Rectangle RulesToReal(Rectangle rectRules)
        {
            Vector2 vectCorner = RulesToReal(new Vector2(rectRules.X, rectRules.Y));
            return new Rectangle((int)vectCorner.X, (int)vectCorner.Y, (int)(rectRules.Width * DEFAULT_TILESIZE * ZoomFactor), (int)(rectRules.Height * DEFAULT_TILESIZE * ZoomFactor));
        }
        /// <summary>
        /// The inverse of RealToRules: the offset from the centre in tiles, times pixels per tile,
        /// plus the screen centre.
        /// </summary>
        private Vector2 RulesToReal(Vector2 vectRules)
        {
            Vector2 onBoardDiff = vectRules - CenterScreenRules;
            Vector2 onscreenDiff = onBoardDiff * DEFAULT_TILESIZE * ZoomFactor;
            return onscreenDiff + CenterScreenReal;
        }
        #endregion
        #region Tile textures and other textures
        /// <summary>
        /// Maps a tile's TextureName to its picture, with the logo as the fallback for any name not
        /// listed.
        /// </summary>
        private Texture2D Texture2DByTextureName(TextureName textureName)
        {
            switch (textureName)
            {
                case TextureName.Rock: return Everwinter.TileRock;
                case TextureName.Snow: return Everwinter.TileSnow;
                case TextureName.Tree: return Everwinter.TileTree;
                case TextureName.Water: return Everwinter.TileWater;
                case TextureName.Berries: return Everwinter.TileBerries;
                case TextureName.Grass: return Everwinter.TileGrass;
                case TextureName.Wonderwell: return Everwinter.TileWonderwell;
                case TextureName.Phytoplankton: return Everwinter.TilePhytoplankton;
                default: return Everwinter.EverwinterLogo450x113;
            }
        }
        /// <summary>
        /// Any ID not listed, including Null, falls back to one of the portraits so that Draw
        /// always has a texture.
        /// </summary>
        public Texture2D Texture2DByAdvisorID(AdvisorID advisorId)
        {
            switch (advisorId)
            {
                case AdvisorID.Cold: return Everwinter.AdvisorRainbow;
                case AdvisorID.Economy: return Everwinter.AdvisorRarity;
                case AdvisorID.Food: return Everwinter.AdvisorAJ;
                case AdvisorID.Fun: return Everwinter.AdvisorPinkie;
                case AdvisorID.Diplomacy: return Everwinter.AdvisorTwilight;
                case AdvisorID.Population: return Everwinter.AdvisorFluttershy;
                default: return Everwinter.AdvisorFluttershy;
            }
        }
        #endregion

        /// <summary>
        /// The chosen game speed, stored as its button value. Update scales game time with it, and
        /// DrawSpeedButton highlights the matching button.
        /// </summary>
        public StrangeTile CurrentSpeed = StrangeTile.Play1;
        public bool AdvisorsVisible = false;
        /// <summary>
        /// The advisor whose statistics are shown. It starts as Economy and changes when an
        /// available portrait is clicked.
        /// </summary>
        public AdvisorID CurrentAdvisor = AdvisorID.Economy;
        /// <summary>
        /// The portrait hovered during the last Draw, or Null. Update copies it into CurrentAdvisor
        /// on a left click.
        /// </summary>
        public AdvisorID MouseOverAdvisor = AdvisorID.Null;

        /// <summary>
        /// Handles one frame of input in a fixed order: cheat key, game-time scaling, advisor
        /// overlay, session update, icon clicks, submenu picks, right-click cancel, construction,
        /// selection or demolition, scrolling and zoom, tutorial steps, and victory checks. Most
        /// click handlers clear the click flag once they act, so later blocks do not react to the
        /// same click.
        /// </summary>
        public override void Update(Game game, float elapsedSeconds)
        {
            // The cheat adds 100000 bits and sets Session.Cheated, which costs a point in the
            // diplomacy review.
            if (Root.WasKeyPressed(Keys.F1, ModifierKey.Shift, ModifierKey.Control))
            {
                Session.Bits += 100000;
                Session.Cheated = true;
                Everwinter.Main.SendCommand("CHEAT INGAME");
            }
            // The unscaled time is kept so that scrolling runs at the same speed whatever the game
            // speed, including while paused, and so that base.Update receives real time at the
            // end.
            float preElapsedSeconds = elapsedSeconds;
            switch (CurrentSpeed)
            {
                case StrangeTile.Pause: elapsedSeconds = 0; break;
                case StrangeTile.Play1: break; //Normal is normal
                case StrangeTile.Play2: elapsedSeconds *= 2f; break;
                case StrangeTile.Play3: elapsedSeconds *= 16f; break;
            }
            // While the overlay is open, every click is used up here and game time is frozen. The
            // map, icons and menus behind the overlay cannot be used.
            if (AdvisorsVisible)
            {
                if (Root.WasMouseLeftClick)
                {
                    // A click on a permitted portrait switches the advisor. A click on the right
                    // bar closes the overlay, and a click elsewhere on the overlay does nothing.
                    if (MouseOverAdvisor != AdvisorID.Null) { CurrentAdvisor = MouseOverAdvisor; }
                    else if (Root.Mouse_NewState.X >= 600) AdvisorsVisible = false;
                }
                if (Root.WasMouseRightClick)
                {
                    AdvisorsVisible = false;
                }
                // Clearing both flags stops the later click handlers in this Update from seeing a
                // click that was meant for the overlay.
                if (Root.WasMouseLeftClick || Root.WasMouseRightClick) { Root.WasMouseLeftClick = false; Root.WasMouseRightClick = false; }
                elapsedSeconds = 0;
            }
            // The session advances with scaled time: zero when paused or while the overlay is
            // open, and 2 or 16 times real time at the faster speeds.
            Session.RecalculateUpdate(elapsedSeconds);
            #region Mouse clicks on tiles and icons
            if (Root.WasMouseLeftClick)
            {
                // An icon click always drops the demolish tool first; clicking the demolish icon
                // itself then turns it back on.
                if (mouseOverStrangeTile != StrangeTile.Null)
                {
                    HavingDemolishTool = false;
                    if (mouseOverStrangeTile == StrangeTile.Demolish)
                    {
                        HavingDemolishTool = true;
                    }
                    if (mouseOverStrangeTile == StrangeTile.Menu)
                    {
                        // The menu and objectives open as new phases pushed on top of this one.
                        Root.PushPhase(new IngameMenuPhase());
                    }
                    if (mouseOverStrangeTile == StrangeTile.Advisors)
                    {
                        AdvisorsVisible = true;
                    }
                    if (mouseOverStrangeTile == StrangeTile.Objectives)
                    {
                        Root.PushPhase(new ObjectivesDisplayPhase(Session.Level.Quests));
                    }
                    if (mouseOverStrangeTile == StrangeTile.Pause) 
                    { 
                        CurrentSpeed = StrangeTile.Pause;
                        // At the TimeDilation tutorial step, clicking any speed button, including
                        // the one already active, moves the tutorial on.
                        if (Session.CurrentTutorialID == TutorialMessageID.TimeDilation)
                        {
                            Session.AdvanceTutorial();
                        }
                    }
                    if (mouseOverStrangeTile == StrangeTile.Play1) 
                    { 
                        CurrentSpeed = StrangeTile.Play1;

                        if (Session.CurrentTutorialID == TutorialMessageID.TimeDilation)
                        {
                            Session.AdvanceTutorial();
                        }
                    }
                    if (mouseOverStrangeTile == StrangeTile.Play2) 
                    { 
                        CurrentSpeed = StrangeTile.Play2;
                        if (Session.CurrentTutorialID == TutorialMessageID.TimeDilation)
                        {
                            Session.AdvanceTutorial();
                        }
                    }
                    if (mouseOverStrangeTile == StrangeTile.Play3) 
                    { 
                        CurrentSpeed = StrangeTile.Play3;
                        if (Session.CurrentTutorialID == TutorialMessageID.TimeDilation)
                        {
                            Session.AdvanceTutorial();
                        }
                    }
                    // Clearing the flag keeps an icon click from also counting as a click on the
                    // map.
                    Root.WasMouseLeftClick = false;
                }
            }
            #endregion

            #region Mouse clicks on submenu buildings (so as to prepare to put that building down)
            if (Root.WasMouseLeftClick)
            {
                if (submenuOverBuilding != BuildingID.Null)
                {
                    // Picking an entry closes the flyout and drops the demolish tool, so the next
                    // left click on the map places this building.
                    puttingDownBuilding = submenuOverBuilding;
                    submenuChosen = null;
                    HavingDemolishTool = false;
                    Root.WasMouseLeftClick = false;
                }
            }
            if (Root.WasMouseRightClick) //Cancel
            {
                // A right click while placing only cancels the placement and consumes the click.
                // Without a pending placement, the click goes on and clears the tool and the
                // selection.
                if (puttingDownBuilding != BuildingID.Null) { puttingDownBuilding = BuildingID.Null; Root.WasMouseRightClick = false; }
                HavingDemolishTool = false;
                SelectedBuilding = null;
            }
            #endregion

            #region Construction or Selecting
            //Leftclick on a tile = construction or select
            if (Root.WasMouseLeftClick)
            {
                // Placement needs a hovered map tile, which Draw leaves null under bars and
                // panels. A failed check shows a red floating message on the tile, and no bits are
                // spent.
                if (puttingDownBuilding != BuildingID.Null && mouseOverTile != null) //Construct
                {
                    HavingDemolishTool = false;
                    if (CanConstructOnThisTile(puttingDownBuilding, mouseOverTile))
                    {
                        if (Session.HasEnoughMoneyToBuild(puttingDownBuilding))
                        {
                            // The click is not cleared after building. The selection block below
                            // still sees it but does nothing, because puttingDownBuilding is still
                            // set.
                            Session.ConstructBuilding(puttingDownBuilding, mouseOverTile);
                        }
                        else
                        {
                            Overhead("You don't have enough bits.", Color.Red, mouseOverTile);
                        }
                    }
                    else
                    {
                        Overhead("You cannot construct this here.", Color.Red, mouseOverTile);
                    }
                }
            }
            if (Root.WasMouseLeftClick)
            {
                // Selection and demolition happen only when no building is waiting to be placed.
                if (puttingDownBuilding == BuildingID.Null && mouseOverTile != null) //Select building
                {
                    if (HavingDemolishTool) //Destroy a building
                    {
                        // With the tool active, an occupied tile is demolished and the tool stays
                        // on for more demolitions, while an empty tile just drops the tool. Either
                        // way the click is used up.
                        if (mouseOverTile.OccupantBuilding != null) Session.Demolish(mouseOverTile.OccupantBuilding);
                        else HavingDemolishTool = false;
                        Root.WasMouseLeftClick = false;
                    }
                    else SelectedBuilding = mouseOverTile.OccupantBuilding;
                }
            }
            #endregion

            #region Borders and scrolling
            // Arrow keys or the mouse near a screen edge scroll. The edge zones are a few pixels
            // inside the 640x480 screen plus 5 pixels beyond it, so a cursor further outside the
            // window does not scroll.
            bool left = Root.Keyboard_NewState.IsKeyDown(Keys.Left) || (Root.Mouse_NewState.X <= 3 && Root.Mouse_NewState.X > -5);
            bool up = Root.Keyboard_NewState.IsKeyDown(Keys.Up) || (Root.Mouse_NewState.Y <= 3 && Root.Mouse_NewState.Y > -5);
            bool right = Root.Keyboard_NewState.IsKeyDown(Keys.Right) || (Root.Mouse_NewState.X >= 637 && Root.Mouse_NewState.X < 642);
            bool down = Root.Keyboard_NewState.IsKeyDown(Keys.Down) || (Root.Mouse_NewState.Y >= 477 && Root.Mouse_NewState.Y < 482);
            bool zoomIn = Root.WasKeyPressed(Keys.P) || Root.Mouse_NewState.ScrollWheelValue > Root.Mouse_OldState.ScrollWheelValue;
            bool zoomOut = Root.WasKeyPressed(Keys.O) || Root.Mouse_NewState.ScrollWheelValue < Root.Mouse_OldState.ScrollWheelValue;
            // Uses the unscaled time. At zoom 2, half a second of scrolling moves 10 * 0.5 / 2 =
            // 2.5 tiles, which is the same 100 pixels as at zoom 1.
            if (left) CenterScreenRules.X -= SCROLLING_SPEED * preElapsedSeconds / ZoomFactor;
            if (up) CenterScreenRules.Y -= SCROLLING_SPEED * preElapsedSeconds / ZoomFactor;
            if (right) CenterScreenRules.X += SCROLLING_SPEED * preElapsedSeconds / ZoomFactor;
            if (down) CenterScreenRules.Y += SCROLLING_SPEED * preElapsedSeconds / ZoomFactor;
            // Each key press or wheel change in a frame doubles or halves the zoom once, however
            // far the wheel moved.
            if (zoomIn) ZoomFactor *= 2;
            if (zoomOut) ZoomFactor /= 2;

            // Tutorial steps that depend on player actions or on building counts move on here as
            // soon as their condition is met.
            if (Session.CurrentTutorialID == TutorialMessageID.MovingTutorial)
            {
                if (left || right || up || down) Session.AdvanceTutorial();
            }
            if (Session.CurrentTutorialID == TutorialMessageID.ZoomTutorial)
            {
                if (zoomIn || zoomOut) Session.AdvanceTutorial();
            }

            if (Session.CurrentTutorialID == TutorialMessageID.BuildAHouse)
            {
                if (Session.Buildings.Find(b => b.Template.ID == BuildingID.EarthPonyHouse) != null)
                    Session.AdvanceTutorial();
            }
            // Three houses in total, including the one from the previous step, are needed to pass
            // this step.
            if (Session.CurrentTutorialID == TutorialMessageID.BuildTwoMoreHouses)
            {
                if (Session.Buildings.Count(b => b.Template.ID == BuildingID.EarthPonyHouse) >= 3)
                    Session.AdvanceTutorial();
            }
            if (Session.CurrentTutorialID == TutorialMessageID.BuildAMeltingCentre)
            {
                if (Session.Buildings.Count(b => b.Template.ID == BuildingID.MeltingCentre) >= 1)
                    Session.AdvanceTutorial();
            }
            if (Session.CurrentTutorialID == TutorialMessageID.BuildAPhytoplanktonFarm)
            {
                if (Session.Buildings.Count(b => b.Template.ID == BuildingID.PhytoplanktonFarm) >= 1)
                    Session.AdvanceTutorial();
            }
            if (Session.CurrentTutorialID == TutorialMessageID.SelfSufficientVillage)
            {
                if (Session.Buildings.Count(b => b.Template.ID == BuildingID.EarthPonyHouse) >= 3 &&
                    Session.Buildings.Count(b => b.Template.ID == BuildingID.MeltingCentre) >= 1 &&
                    Session.Buildings.Count(b => b.Template.ID == BuildingID.ForagingCamp) >= 1)
                    Session.AdvanceTutorial();
            }
            if (Session.CurrentTutorialID == TutorialMessageID.BuildAForagingCamp)
            {
                if (Session.Buildings.Find(b => b.Template.ID == BuildingID.ForagingCamp) != null)
                    Session.AdvanceTutorial();
            }
            // Reaching the ClaimVictory step makes the claim button available. Nothing in this
            // class sets the flag back to false.
            if (Session.CurrentTutorialID == TutorialMessageID.ClaimVictory)
            {
                Session.VictoryCanBeClaimed = true;
            }

            // Landfall goal: at least five earth pony houses, with at least three of them at level
            // 2 or higher.
            if (Session.Level.ID == LevelID.Landfall && Session.Buildings.Count(b => b.Template.ID == BuildingID.EarthPonyHouse) >= 5 && Session.Buildings.Count(b => b.Template.ID == BuildingID.EarthPonyHouse && b.Level >= 2) >= 3)
            {
                Session.VictoryCanBeClaimed = true;
            }
            // NotUnicornia goal: three earth pony houses at level 2 or higher, three unicorn
            // houses, a sawmill, a woolmaker, no emigrations at all, and more than 30 days since
            // the third unicorn house was built.
            if (Session.Level.ID == LevelID.NotUnicornia && Session.Buildings.Count(b => b.Template.ID == BuildingID.EarthPonyHouse && b.Level >= 2) >= 3 && Session.Buildings.Count(b => b.Template.ID == BuildingID.UnicornHouse) >= 3 && Session.Buildings.Count(b => b.Template.ID == BuildingID.Sawmill) >= 1 && Session.Buildings.Count(b => b.Template.ID == BuildingID.WoolMaker) >= 1 && Session.Emmigrations == 0 && Session.ThirdUnicornHouseBuiltWhen + 30 < Session.CurrentDay)
            {
                Session.VictoryCanBeClaimed = true;
            }
            // A Wonderwell tower counts only once it is finished and fully staffed. On this level,
            // population must also reach at least 80.
            if (Session.Level.ID == LevelID.Wonderwell && Session.Buildings.Count(b => b.Template.ID == BuildingID.WonderwellTower && !b.ConstructionInProgress && b.Workers == b.Template.MaxWorkers) >= 1 && Session.Buildings.Count(b => b.Template.ID == BuildingID.UnicornHouse && b.Level >= 2) >= 1 && Session.CurrentPopulation >= 80)
            {
                Session.VictoryCanBeClaimed = true;
            }
            // Heat: a population of at least 150 and 3+3 level-3 houses.
            if (Session.Level.ID == LevelID.Heat && Session.Buildings.Count(b => b.Template.ID == BuildingID.UnicornHouse && b.Level >= 3) >= 3 && Session.Buildings.Count(b => b.Template.ID == BuildingID.EarthPonyHouse && b.Level >= 3) >= 3 && Session.CurrentPopulation >= 150)
            {
                Session.VictoryCanBeClaimed = true;
            }
            // Pegasi: at least 6 pegasus houses must be at level 2 or higher.
            if (Session.Level.ID == LevelID.Pegasi && Session.CurrentPopulation >= 100 && Session.Buildings.Count(b => b.Template.ID == BuildingID.WonderwellTower && !b.ConstructionInProgress && b.Workers == b.Template.MaxWorkers) >= 1 && Session.Buildings.Count(b => b.Template.ID == BuildingID.PegasusHouse && b.Level >= 2) >= 6)
            {
                // The Pegasi goal needs a population of at least 100, a finished and fully staffed
                // Wonderwell Tower, and six pegasus houses at level 2 or higher.
                Session.VictoryCanBeClaimed = true;
            }
            // The Finale goal needs four finished and fully staffed towers, six level-3 houses of
            // each race and 400 ponies. Reaching it does not unlock the claim button here: it
            // starts a special tutorial instead. The !TutorialEnabled check keeps the index from
            // being reset to 0 on every later frame.
            if (Session.Level.ID == LevelID.Finale && Session.Buildings.Count(b => b.Template.ID == BuildingID.WonderwellTower && !b.ConstructionInProgress && b.Workers == b.Template.MaxWorkers) >= 4 && Session.Buildings.Count(b => b.Template.ID == BuildingID.EarthPonyHouse && b.Level >= 3) >= 6 && Session.Buildings.Count(b => b.Template.ID == BuildingID.UnicornHouse && b.Level >= 3) >= 6 && Session.Buildings.Count(b => b.Template.ID == BuildingID.PegasusHouse && b.Level >= 3) >= 6 && Session.CurrentPopulation >= 400 && !Session.TutorialEnabled)
            {
                Session.TutorialEnabled = true;
                Session.TutorialIndex = 0; //Begin a special tutorial if reached a nearly-win condition in the finale world
            }

            // Restores real time, so that base.Update and the buttons are not affected by the game
            // speed or the overlay.
            elapsedSeconds = preElapsedSeconds;
            #endregion
            bNextTutorial.Update();
            bClaimVictory.Update();
            base.Update(game, elapsedSeconds);
        }

        /// <summary>
        /// Creates the two buttons that Draw and Update use and hooks up their click handlers. The
        /// phase must be initialized before its first Draw.
        /// </summary>
        public override void Initialize(Game game)
        {
            // The Next button sits at the lower right of the tutorial box, just left of the right
            // bar.
            bNextTutorial = new Button("Next", new Rectangle(RightBar.X - 100, 90, 90, 40));
            bNextTutorial.Click += new Action<Button>(bNextTutorial_Click);

            // Hidden until a victory condition is met. Its rectangle here is replaced in every
            // Draw, depending on whether the tutorial box is shown.
            bClaimVictory = new Button("Claim Victory", new Rectangle(10, 200, 580, 50));
            bClaimVictory.Visible = false;
            bClaimVictory.Click += new Action<Button>(bClaimVictory_Click);

            base.Initialize(game);
        }

        /// <summary>
        /// Sends the claim command, removes this phase and shows the summary screen built from the
        /// same Session.
        /// </summary>
        void bClaimVictory_Click(Button obj)
        {
            Everwinter.Main.SendCommand("CLAIM VICTORY");
            Root.PopFromPhase();
            Root.PushPhase(new VictorySummaryScreen(Session));
        }

        /// <summary>
        /// Moves to the next tutorial message. After the last one the tutorial is turned off, so
        /// Draw, which reads Tutorials[TutorialIndex] only while the tutorial is enabled, never
        /// indexes past the end.
        /// </summary>
        void bNextTutorial_Click(Button obj)
        {
            Session.TutorialIndex++;
            if (Session.TutorialIndex >= Session.Level.Tutorials.Count) //Tutorial has ended
            {
                Session.TutorialEnabled = false;
            }
        }
    }
}
