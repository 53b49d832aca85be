/*
 * Runs the game: it loads every texture into static fields, builds the fixed list of nine levels,
 * reads launch options from the command line, and then hands control to the Root helper with an
 * IntroPhase as the first phase. Each frame, Update drains a queue of report commands onto a
 * BackgroundWorker, which sends them as HTTP GET requests unless tracking was switched off at
 * launch. Draw wraps both of Root's draw calls in a single SpriteBatch pass. LoadContent must run
 * before anything reads the static textures or Levels, since both are filled there.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Auxiliary;

namespace ImprovedXnaGame
{
    /// <summary>
    /// The single Game subclass. The constructor stores the instance in Main, so other code can
    /// reach it through the static field without passing it around.
    /// </summary>
    public class Everwinter : Game
    {
        /// <summary>
        /// Created in the constructor. Update also uses it directly for the Alt+Enter fullscreen
        /// toggle.
        /// </summary>
        private GraphicsDeviceManager graphics;
        /// <summary>
        /// Built in LoadContent from GraphicsDevice. Draw opens and closes it once per frame, and
        /// it is handed to Root.Init.
        /// </summary>
        private SpriteBatch spriteBatch;

        /// <summary>
        /// Set to null in LoadContent before the intro phase starts, so code reading it must allow
        /// for no active session.
        /// </summary>
        public Session Session;
        /// <summary>
        /// Carries the ApplicationWideSetting attribute, unlike Session just above it.
        /// </summary>
        [ApplicationWideSetting]
        public Session SavedSession;

        /// <summary>
        /// Assigned in the constructor. It stays null until an Everwinter has been constructed.
        /// </summary>
        public static Everwinter Main;

        /// <summary>
        /// All static textures stay null until LoadTextures runs from LoadContent. Reading any of
        /// them earlier yields null.
        /// </summary>
        public static Texture2D TileSnow;
        public static Texture2D TileRock;
        public static Texture2D TileTree;
        public static Texture2D TileWater;
        public static Texture2D TileGrass;
        public static Texture2D TileBerries;
        public static Texture2D TilePhytoplankton;
        public static Texture2D TileWonderwell;
        public static Texture2D BaseTile;
        public static Texture2D TileObjectives;
        public static Texture2D TileAdvisors;
        public static Texture2D TileMenu;
        public static Texture2D AdvisorTwilight;
        public static Texture2D AdvisorPinkie;
        public static Texture2D AdvisorAJ;
        public static Texture2D AdvisorRainbow;
        public static Texture2D AdvisorRarity;
        public static Texture2D AdvisorFluttershy;
        public static Texture2D IconBuilding;
        public static Texture2D IconPause;
        public static Texture2D IconPlay1;
        public static Texture2D IconPlay2;
        public static Texture2D IconPlay3;
        public static Texture2D BuildingEarthPonyHouse;
        public static Texture2D BuildingEarthPonyHouse2;
        public static Texture2D BuildingEarthPonyHouse3;
        public static Texture2D BuildingMeltingCentre;
        public static Texture2D BuildingForagingCamp;
        public static Texture2D BuildingPhytoplanktonFarm;
        public static Texture2D BuildingSawmill;
        public static Texture2D BuildingUnicornHouse;
        public static Texture2D BuildingUnicornHouse2;
        public static Texture2D BuildingUnicornHouse3;
        public static Texture2D BuildingPegasusHouse;
        public static Texture2D BuildingPegasusHouse2;
        public static Texture2D BuildingPegasusHouse3;
        public static Texture2D BuildingFields;
        public static Texture2D BuildingWoolmaker;
        public static Texture2D BuildingJuicePool;
        public static Texture2D BuildingMagicBoiler;
        public static Texture2D BuildingCloudEliminator;
        public static Texture2D BuildingTheatre;
        public static Texture2D BuildingSpa;
        public static Texture2D BuildingArena;
        public static Texture2D BuildingWonderwell;
        public static Texture2D TyphoonLogo;
        public static Texture2D EverwinterLogo450x113;
        public static Texture2D EverwinterMap;
        public static Texture2D BoilerFire;
        public static Texture2D IconDemolish;

        /// <summary>
        /// Pending report commands, filled by SendCommand on the game thread. Update copies and
        /// clears this list before starting the worker, so the worker never touches it.
        /// </summary>
        public List<string> CommandsToSendOverInternet = new List<string>();
        public List<string> CommandsBeingSentOverInternet = new List<string>();
        /// <summary>
        /// Runs OnlineWorker_DoWork off the game thread. It is restarted from Update whenever it is
        /// idle and tracking is permitted.
        /// </summary>
        public System.ComponentModel.BackgroundWorker OnlineWorker = new System.ComponentModel.BackgroundWorker();

        /// <summary>
        /// Also carries the ApplicationWideSetting attribute. It starts at 0.
        /// </summary>
        [ApplicationWideSetting]
        public int MaximumLevelReached = 0;
        /// <summary>
        /// Defaults to true. It is cleared only in LoadContent, when the second command-line
        /// argument is "donottrack".
        /// </summary>
        public bool TrackingPermitted = true;

        /// <summary>
        /// Filled once by LoadLevels. Its order sets each level's NumericalID.
        /// </summary>
        public List<Level> Levels = new List<Level>();


        /// <summary>
        /// The graphics device manager is created here, in the constructor, so it exists before the
        /// framework's Initialize and LoadContent run. The worker's DoWork handler is also attached
        /// here, before Update can first call RunWorkerAsync.
        /// </summary>
        public Everwinter()
        {
            graphics = new GraphicsDeviceManager(this);
            // Content.Load paths in LoadTextures resolve under this folder. For example,
            // "Buildings\\sawmill" is loaded from the Buildings subfolder of Content.
            Content.RootDirectory = "Content";
            IsMouseVisible = true;
            OnlineWorker.DoWork += new System.ComponentModel.DoWorkEventHandler(OnlineWorker_DoWork);
            // If a second Everwinter were constructed, it would overwrite this static reference.
            Main = this;
        }

        /// <summary>
        /// Runs on a worker thread with a private copy of the queued commands passed as the
        /// argument. Each command becomes one blocking GET request, and the response body is
        /// discarded.
        /// </summary>
        void OnlineWorker_DoWork(object sender, System.ComponentModel.DoWorkEventArgs e)
        {
            try
            {
                // Formatted once per batch from local time, so every command in the same batch
                // carries an identical "yyyy-MM-dd HH:mm:ss" value.
                string timestampToUseOnTheServer = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss");
                // The 'as' cast yields null for anything that is not a List<string>. The foreach
                // would then throw, and the empty catch below would absorb it.
                List<string> commandsToSend = e.Argument as List<string>;

                // Requests go out one after another in queue order, because DownloadString blocks.
                // An empty list sends nothing, and the worker finishes at once.
                foreach (string command in commandsToSend)
                {
                    // The command text and timestamp are concatenated straight into the query
                    // string, exactly as given.
                    string urlCommand = "http://stats.example/report.php?command=" + command + "&datetime=" + timestampToUseOnTheServer;
                    // A new WebClient is created and disposed for each command. If any request
                    // throws, the catch ends the whole batch, and the commands after it are not
                    // sent. They have already been removed from the queue by Update, so they are
                    // not retried.
                    using (System.Net.WebClient client = new System.Net.WebClient())
                        client.DownloadString(urlCommand);
                }
            }
            catch { }
        }

        /// <summary>
        /// The order of steps matters. Textures and levels load first. The texture flag and the
        /// tracking option are set before Root.Init, fullscreen is applied after Init, and the FPS
        /// position is computed from Root's screen size once Init has run. The intro phase is
        /// pushed last.
        /// </summary>
        protected override void LoadContent()
        {
            // Index 0 is the program path, so options start at index 1. Index 1 is compared with
            // "fullscreen", and index 2 with "donottrack". For example, "game fullscreen
            // donottrack" enables both, "game windowed donottrack" only disables tracking, and
            // "game donottrack" alone changes nothing, because the word sits at index 1.
            string[] commandLine = Environment.GetCommandLineArgs();

            // This must come after the graphics device exists, which is why it is here and not in
            // the constructor.
            spriteBatch = new SpriteBatch(GraphicsDevice);
            // Any asset missing from the Content folder makes Content.Load throw here, which stops
            // LoadContent.
            LoadTextures();
            LoadLevels();

            // Set before Root.Init, so the flag is already in place when Init runs.
            Root.EXECUTE_DoNotLoadXXLTextures = true;
            // The screen size passed to Root.Init.
            Resolution startingResolution = new Resolution(640, 480);
            // The length check guards the index: with only one argument, reading commandLine[2]
            // would throw IndexOutOfRangeException.
            if (commandLine.Length>2)
            {
                if (commandLine[2] == "donottrack")
                    TrackingPermitted = false;
            }

            // The final argument is passed as false. The fullscreen choice from the command line
            // is applied separately, below.
            Root.Init(this, spriteBatch, graphics, startingResolution, false);
            // Fullscreen is set through Root only after Init has run, and only when the first
            // option is exactly "fullscreen". The comparison is case-sensitive.
            if (commandLine.Length > 1)
            {
                if (commandLine[1] == "fullscreen")
                {
                    Root.IsFullscreen = true;
                }
            }

            // The position is offset from Root's current screen size. With the 640×480 starting
            // size this gives (440, 430).
            Root.DISPLAY_DisplayFPSCounterWhere = new Vector2(Root.ScreenWidth - 200, Root.ScreenHeight - 50);

            // No game is loaded at launch. A Session is expected to be created later, once play
            // begins.
            Session = null;

            // This is the first phase Root runs. Update and Draw then delegate to Root for
            // everything that follows.
            Root.PushPhase(new IntroPhase());
        }

        /// <summary>
        /// Safe to call only from the game thread. The command waits in the queue until the next
        /// Update in which the worker is idle and tracking is allowed.
        /// </summary>
        public void SendCommand(string command)
        {
            CommandsToSendOverInternet.Add(command);
        }

        /// <summary>
        /// Each frame has three steps: the Alt+Enter check, the dispatch of queued report commands,
        /// and then the update delegated to Root.
        /// </summary>
        protected override void Update(GameTime gameTime)
        {
            // This toggles fullscreen directly on the GraphicsDeviceManager, unlike the launch
            // option, which goes through Root.IsFullscreen.
            if (Root.WasKeyPressed(Keys.Enter, ModifierKey.Alt))
            {
                graphics.ToggleFullScreen();
            }

            // The IsBusy check matters because RunWorkerAsync throws InvalidOperationException
            // while a previous batch is still running. While tracking is off, nothing is dequeued,
            // so commands added by SendCommand stay in the list.
            if (!OnlineWorker.IsBusy && TrackingPermitted)
            {
                // The worker gets a fresh copy so it never shares a list with SendCommand. This
                // runs even when the queue is empty, in which case an empty batch is sent and
                // finishes at once.
                List<string> commandsToSend = new List<string>();
                foreach (string command in CommandsToSendOverInternet)
                {
                    commandsToSend.Add(command);
                }
                // Clearing here means each command goes into exactly one batch, whether or not its
                // request later succeeds.
                CommandsToSendOverInternet.Clear();
                // The copy arrives as e.Argument in OnlineWorker_DoWork.
                OnlineWorker.RunWorkerAsync(commandsToSend);
            }

            // Root updates after the fullscreen toggle and the dispatch step, so commands that
            // Root queues during this call wait for the next frame.
            Root.Update(gameTime);

            base.Update(gameTime);
        }

        /// <summary>
        /// Both of Root's draw calls share one SpriteBatch Begin/End pair.
        /// </summary>
        protected override void Draw(GameTime gameTime)
        {
            // The alpha is 255, so this is an opaque near-black (10, 10, 10) that fills the whole
            // back buffer each frame.
            GraphicsDevice.Clear(Color.FromNonPremultiplied(10, 10, 10, 255));
            // With the default deferred mode, sprites are drawn in call order. Whatever Root.Draw
            // draws therefore lands on top of what DrawPhase draws.
            spriteBatch.Begin();
            Root.DrawPhase(gameTime);
            Root.Draw(gameTime);
            spriteBatch.End();
            base.Draw(gameTime);
        }

        /// <summary>
        /// base.Initialize is where the framework calls LoadContent, so the textures, levels and
        /// Root are all set up during this call.
        /// </summary>
        protected override void Initialize()
        {
            base.Initialize();
        }

        /// <summary>
        /// Nothing is released here. The textures come from the Content manager.
        /// </summary>
        protected override void UnloadContent()
        {
        }

        /// <summary>
        /// Builds the nine levels in a fixed order and assigns their NumericalID values from their
        /// list positions. Each Level takes an ID, a title, a briefing, the buildings and advisors
        /// it allows, an objectives text, two numbers, a map CSV file name and one more number.
        /// Tutorial messages are added after construction.
        /// </summary>
        public void LoadLevels()
        {
            // In the level strings, "\n" line breaks separate paragraphs and the bracketed lists
            // of new buildings and advisors.
            Level level1 = new Level(LevelID.Tutorial, "Tutorial", "Welcome to Everwinter, Princess. As you know, you have been chosen by Celestia to lead a joint-race expedition to the newly discovered continent of never-ending winter. In this tutorial, yours truly will teach you how to build settlements and so begin our great journey of discovery.\n\nEverwinter may be unforgiving and have harsh climate, but as you will see, it is truly a land of wonders.\n\n[New buildings: Earth Pony House, Melting Centre, Foraging Camp]\n[New Advisors: Economy (Rarity)]", new BuildingID[] { BuildingID.EarthPonyHouse, BuildingID.MeltingCentre, BuildingID.ForagingCamp }, new AdvisorID[] { AdvisorID.Economy }, "Build 3 earth-pony houses\nBuild a melting centre.\nFollow Spike's instructions.", 15, 15, "tutorial.csv", 100);
            // In every TutorialMessage call shown, true comes with text that asks the player to
            // click Next. False comes with a TutorialMessageID and text that asks for an in-game
            // action such as moving, zooming or building. Messages are added in the order they are
            // meant to be shown.
            level1.Tutorials.Add(new TutorialMessage("Welcome to Everwinter, the continent of snow. Click \"Next\" to continue.", true));
            // Two of the tutorial steps come with IDs for player actions: MovingTutorial for
            // moving around the map and ZoomTutorial for zooming.
            level1.Tutorials.Add(new TutorialMessage("To move around, move your mouse to borders of the screen or use the arrow keys. Try it now.", false, TutorialMessageID.MovingTutorial));
            level1.Tutorials.Add(new TutorialMessage("To zoom in, move your scroll wheel or press 'P'. To zoom out, trust your wheel or press 'O'. Try it now.", false, TutorialMessageID.ZoomTutorial));
            level1.Tutorials.Add(new TutorialMessage("Excellent. Let's get started! Whenever you start building a town, first you should build earth-pony houses. Click 'Next'.", true));
            level1.Tutorials.Add(new TutorialMessage("When you build those, earth ponies will immigrate into your town shortly and will automatically start working in production buildings. Click 'Next'.", true));
            level1.Tutorials.Add(new TutorialMessage("Look at the bar at the bottom of the screen. It says how many bits you have. These are used only to construct buildings. Click 'Next'.", true));
            level1.Tutorials.Add(new TutorialMessage("To build an earth-pony house, move over 'Accomodation' icon to the right, then click 'Earth Pony House', then left-click somewhere on the map. Do it now.", false, TutorialMessageID.BuildAHouse));
            level1.Tutorials.Add(new TutorialMessage("Ok, but one house won't be sufficient. Build two more. Do it now.", false, TutorialMessageID.BuildTwoMoreHouses));
            level1.Tutorials.Add(new TutorialMessage("Earth ponies have two basic needs: They need drinkable water and food, both of which are scarce in Everwinter. Click 'Next'.", true));
            level1.Tutorials.Add(new TutorialMessage("Drinkable water can be extracted from snow. Build a Melting Centre on a snow tile now.", false, TutorialMessageID.BuildAMeltingCentre));
            level1.Tutorials.Add(new TutorialMessage("Good! Now build a Foraging Camp over a Crystal Berries tile.", false, TutorialMessageID.BuildAForagingCamp));
            level1.Tutorials.Add(new TutorialMessage("Nice work. Your little village should now be self-sufficient. Let's go over details now. Click 'Next'.", true));
            level1.Tutorials.Add(new TutorialMessage("You gain bits periodically as funding from core Equestria. The amount is based on the number of ponies in your town. Click 'Next'.", true));
            level1.Tutorials.Add(new TutorialMessage("In every level, you may check out your Objectives by clicking on the button in the right bar. They may also give additional advice. Click 'Next'.", true));
            level1.Tutorials.Add(new TutorialMessage("You should also often check your advisors (button is near the objectives). They will tell you what needs your attention. Click 'Next'.", true));
            level1.Tutorials.Add(new TutorialMessage("That's it, Princess. I have the utmost confidence in your ability to rule this new land. Click 'Claim Victory' whenever you feel like it.", false, TutorialMessageID.ClaimVictory));
            
            // This level adds PhytoplanktonFarm and Sawmill to the building list, and its
            // objectives text expects a phytoplankton farm.
            Level level2 = new Level(LevelID.LevelTwo, "Making Landfall", "Why Celestia has chosen to colonize this harsh territory? That is because of the Wonderwells, amazing natural springs where pure harmony emanates from the ground. Their effects are incredible but utilizing them is hard. Before you attempt this, Princess, you should upgrade the dwellings of your ponies.\n\n[New buildings: Phytoplankton Farm, Sawmill]\n[New advisors: Food (Applejack)]", new BuildingID[] { BuildingID.EarthPonyHouse, BuildingID.ForagingCamp, BuildingID.MeltingCentre, BuildingID.PhytoplanktonFarm, BuildingID.Sawmill }, new AdvisorID[]{AdvisorID.Food, AdvisorID.Economy}, "Build at least 5 earth pony houses.\nUpgrade at least 3 earth pony houses to second level.\nBuild a phytoplankton farm.", 20, 20, "landfall.csv", 60);
            level2.Tutorials.Add(new TutorialMessage("Welcome back, Princess. Today we'll upgrade some of our earth pony houses so we can accomodate more settlers.", true));
            level2.Tutorials.Add(new TutorialMessage("But let's start by building a self-sufficient village. You know the drill - 3 earth pony houses, a melting centre and a foraging camp.", false, TutorialMessageID.SelfSufficientVillage));
            level2.Tutorials.Add(new TutorialMessage("Good. Now it's probably time I introduced you to time dilation controls. See those buttons in the bottom right corner of the screen? Don't click on them, click 'Next'.", true));
            level2.Tutorials.Add(new TutorialMessage("Funding from Equestria arrives at the start of each month. You can see which month it is by looking at the bottom bar.", true));
            level2.Tutorials.Add(new TutorialMessage("We cannot build the Phytoplankton Farm we need for the upgrade until we get additional bits, that means we must wait until next month.", true));
            level2.Tutorials.Add(new TutorialMessage("So press a time dilation button now to speed up the wait.", false, TutorialMessageID.TimeDilation));
            level2.Tutorials.Add(new TutorialMessage("Great! When the funding from Equestria arrives, build a Phytoplankton Farm on a Phytoplankton tile in the ocean.", false, TutorialMessageID.BuildAPhytoplanktonFarm));
            level2.Tutorials.Add(new TutorialMessage("Pony houses upgrade automatically when their requests are met. You can see what each house needs to upgrade by left-clicking it and looking at the additional bottom bar.", true));
            level2.Tutorials.Add(new TutorialMessage("In short, everypony needs water and food. If you fail to provide these, they will eventually emigrate.", true));
            level2.Tutorials.Add(new TutorialMessage("Higher-level houses have additional needs - they may require 2 different types of food, for example.", true));
            level2.Tutorials.Add(new TutorialMessage("They may also require luxury items, such as furniture provided by the Sawmill.", true));
            level2.Tutorials.Add(new TutorialMessage("Don't forget to check your advisors regularly. They may have valuable advice.", true));
            level2.Tutorials.Add(new TutorialMessage("To claim victory, you must have a total of 5 houses, 3 of which are upgraded. You may check these objectives at any time by clicking the Objectives button.", true));
            level2.Tutorials.Add(new TutorialMessage("Well, good luck to you. (Click 'Next' to close this window.)", true));

            // This level's building list leaves out PhytoplanktonFarm, which matches its first
            // tutorial line saying that no phytoplankton exists at this location.
            Level level3 = new Level(LevelID.LevelThree, "Not Unicornia?", "We are close to finding the first Wonderwell. When we do find it, we'll hopefully be able to export some of its harmony back to Equestria - I wonder whether it could, I don't know, distilled and then we could use it for defense next time Discord appears, perhaps?\n\nAnyway, we won't be able to operate Wonderwells without the unicorns' magic. But unicorns have only reluctantly agreed to take part in this expedition and their settlers require(!) luxury items even here. Well, the sooner we start, the sooner we finish.\n\n[New buildings: Unicorn House, Woolmaker]\n[New advisors: Population (Fluttershy), Diplomacy (Twilight Sparkle)]", new BuildingID[] { BuildingID.EarthPonyHouse, BuildingID.ForagingCamp, BuildingID.MeltingCentre, BuildingID.Sawmill, BuildingID.UnicornHouse, BuildingID.WoolMaker }, new AdvisorID[]{AdvisorID.Economy, AdvisorID.Food, AdvisorID.Population, AdvisorID.Diplomacy}, "Gather a population of at least 50 ponies.\nBuild a Sawmill.\nBuild a Woolmaker's.\nBuild and upgrade at least 3 earth pony houses and build 3 unicorn houses and mainthem all for 30 days without any emmigration.", 20, 20, "notunicornia.csv", 100);
            level3.Tutorials.Add(new TutorialMessage("Notice that there is no phytoplankton at this location. We will need other means to secure evolution of earth pony houses.", true));
            level3.Tutorials.Add(new TutorialMessage("Fortunately, earth ponies also accept a luxury item in lieu of food variety. A Sawmill should produce enough furniture for their needs.", true));
            level3.Tutorials.Add(new TutorialMessage("You may also now build Unicorn Houses but first make sure you have a working supply of food and furniture or the unicorns will leave soon after arriving.", true));
            level3.Tutorials.Add(new TutorialMessage("To win this, you need to construct 3 level-2 earth pony houses and 3 level-1 unicorn houses which you must maintain for a month without any emmigration.", true));
            level3.Tutorials.Add(new TutorialMessage("Also, once unicorns arrive, build a Woolmaker. That is another luxury item production building, but it is operated by unicorns. Unicorns cannot work in earth pony production buildings and vice versa.", true));
            level3.Tutorials.Add(new TutorialMessage("And remember, when in doubt, check your Advisors and the Objectives list. Click 'Next' to close this window.", true));

            // This is the first building list that includes WonderwellTower. Level five's list
            // leaves it out again, and levels six and seven list it.
            Level level4 = new Level(LevelID.LevelFour, "Wonderwell K2X", "Our explorers have located the first wonderwell! The element it radiates seems to be Kindness.\n\nHere's the procedure I suggest we follow. First, build up a small settlement. Then build a Wonderwell Tower on top of the well. That should begin the extraction process. It will take time but there's another catch. The wonderwells seem to require a demonstration of harmony on our part or the process will fail.\nIt is vitally important you satisfy the needs of everypony.\n\n[New buildings: Fields, Theatre, Wonderwell Tower]\n[New advisors: Fun (Pinkie Pie)]", new BuildingID[] { BuildingID.EarthPonyHouse, BuildingID.ForagingCamp, BuildingID.MeltingCentre, BuildingID.PhytoplanktonFarm, BuildingID.Sawmill, BuildingID.UnicornHouse, BuildingID.WoolMaker, BuildingID.Fields, BuildingID.Theatre, BuildingID.WonderwellTower }, new AdvisorID[] { AdvisorID.Economy, AdvisorID.Food, AdvisorID.Population, AdvisorID.Fun, AdvisorID.Diplomacy }, "Build a Wonderwell Tower and use it to extract harmony from the wonderwell.\n\nWonderwell Tower Extraction Requirements:\n\n- Upgrade 1 unicorn house to level 2.\n- Maintain a population of at least 80 ponies.\n\n(Hint: You will need to build a theatre to satisfy the \"fun\" requirement of level-2 unicorn houses.)", 20, 20, "wonderwell.csv", 150);
            level4.Tutorials.Add(new TutorialMessage("Let's go through the new buildings. Fields produce Bread which is another kind of food. However, they can only be built on grass tiles (which are rare).", true));
            level4.Tutorials.Add(new TutorialMessage("Theatre provides fun. This is how fun works: The fun production buildings (such as theatre) provide fun automatically to all nearby households.", true));
            level4.Tutorials.Add(new TutorialMessage("Theatre, for example, provides fun to all adjacent households. Fun is simple: you either have access to it or you don't.", true));
            level4.Tutorials.Add(new TutorialMessage("Level 1 unicorn houses and level 2 earth pony houses require fun to evolve.", true));
            level4.Tutorials.Add(new TutorialMessage("Now, about that Wonderwell, what you need to is build it, staff it with unicorns and then do whatever it tells you to.", true));
            level4.Tutorials.Add(new TutorialMessage("Which basically means whatever the Objectives say.", true));
            level4.Tutorials.Add(new TutorialMessage("One more detail: Ponies in evolved households consume less food, less water and less luxury items. Click 'Next' to close this window.", true));

            // This level adds MagicBoiler and Spa, and the Cold advisor appears in its advisor
            // list for the first time.
            Level level5 = new Level(LevelID.LevelFive, "20% colder", "Good job on that Wonderwell, Princess!\n\nBut now our relationships with unicorn leaders grow weaker. They demand even better accomodation for their settlers. As you know, our colonization effort cannot continue very well without them so we will have to oblige. The catch is, advanced unicorn dwellings need to be warm. Here, have these blueprints, I hope they'll help.\n\n[New buildings: Magic Boiler, Spa]\n[New advisors: Cold (Rainbow Dash)]", new BuildingID[] { BuildingID.EarthPonyHouse, BuildingID.UnicornHouse, BuildingID.ForagingCamp, BuildingID.MeltingCentre, BuildingID.PhytoplanktonFarm, BuildingID.Fields, BuildingID.Sawmill, BuildingID.WoolMaker, BuildingID.Theatre, BuildingID.MagicBoiler, BuildingID.Spa }, new AdvisorID[] { AdvisorID.Economy, AdvisorID.Food, AdvisorID.Population, AdvisorID.Fun, AdvisorID.Cold, AdvisorID.Diplomacy }, "Have a population of at least 150.\nHave three level-3 earth pony houses and three level-3 unicorn houses.", 20, 20, "heat.csv", 300);
            level5.Tutorials.Add(new TutorialMessage("The Magic Boiler is another unicorn-staffed building. It has two vital functions.", true));
            level5.Tutorials.Add(new TutorialMessage("One, if fully staffed, it provides \"heavy heat\" to all adjacent households and spas. Unicorns require heavy heat to advance to level 3.", true));
            level5.Tutorials.Add(new TutorialMessage("\"Low heat\" is provided by both the Magic Boiler and the Cloud Eliminator, a pegasus building we'll learn to build later.", true));
            level5.Tutorials.Add(new TutorialMessage("Two, Magic Boilers automatically convert adjacent snow tiles into grass over time. This may be helpful or disadvantageous", true));
            level5.Tutorials.Add(new TutorialMessage("It provides area for growing crops and for woolmakers, but on the other hand, it stops adjacent Melting Centres from functioning.", true));
            level5.Tutorials.Add(new TutorialMessage("To win this level, you must raise a population of 150 and have 3 level-3 houses of both types. Click 'Next' to close this window.", true));

            // Levels six and seven pass the same sixteen building IDs, covering every building
            // listed in this method.
            Level level6 = new Level(LevelID.LevelSix, "Hail Pegasi", "We have located another Wonderwell, but we cannot use this one without the help of pegasi. Luckily, they were happy to help us. The pegasi have a number of advantages in Everwinter. They do not feel cold and so do not require boilers and they can build their houses and buildings over water and rocks.\n\nThis wonderwell, you see, is located over a large body of water. We must use what limited space we have to build basic structures for earth ponies and unicorns and the pegasi will do the rest.\n\n[New buildings: Pegasus Cloudhouse, Rainbow Juice Pool, Cloud Eliminator, Arena]",
            new BuildingID[] { BuildingID.Arena, BuildingID.CloudEliminator, BuildingID.EarthPonyHouse, BuildingID.Fields, BuildingID.ForagingCamp, BuildingID.MagicBoiler, BuildingID.MeltingCentre, BuildingID.PegasusHouse, BuildingID.PhytoplanktonFarm, BuildingID.RainbowPool, BuildingID.Sawmill, BuildingID.Spa, BuildingID.Theatre, BuildingID.UnicornHouse, BuildingID.WoolMaker, BuildingID.WonderwellTower }, new AdvisorID[] { AdvisorID.Economy, AdvisorID.Food, AdvisorID.Population, AdvisorID.Fun, AdvisorID.Cold, AdvisorID.Diplomacy }, "Extract Harmony from the Wonderwell. This will require:\n\nHave a population of at least 100 ponies.\nLevel up 6 pegasus cloudhouses to level 2.\nBuild and staff a wonderwell tower.", 20, 20, "pegasi.csv", 600);
            level6.Tutorials.Add(new TutorialMessage("Check the Objectives for details of what this Wonderwell requires.", true));
            level6.Tutorials.Add(new TutorialMessage("You will need earth ponies, unicorns AND pegasi for this mission.", true));
            level6.Tutorials.Add(new TutorialMessage("Know that you may use the Demolish tool in the right bar to destroy any buildings you may have rashly built. This costs nothing but it will not refund the building cost.", true));
            level6.Tutorials.Add(new TutorialMessage("Also take note of the large number of bits at your disposal. A good strategy would be to build an arena, then pegasus cloudhouses (as long as you already have water and food).", true));
            level6.Tutorials.Add(new TutorialMessage("That way, all pegasi will have the fun requirement satisfied. Click 'Next' to close this window.", true));
            
            // The closing messages below show no action IDs until the last one, which waits on
            // ClaimVictory, as the tutorial's final message does.
            Level level7 = new Level(LevelID.LevelSeven, "Finale", "This is it, Princess! We have found four Wonderwells concentrated in a single location. Their requirements are enormous but, even if can do this, it will be a proof to everypony that we can settle Everwinter. A new golden age will come over the planet, both in Everwinter and Equestria.\n\nYou must make this work. You must make all three races work together in harmony.", 
            new BuildingID[] { BuildingID.Arena, BuildingID.CloudEliminator, BuildingID.EarthPonyHouse, BuildingID.Fields, BuildingID.ForagingCamp, BuildingID.MagicBoiler, BuildingID.MeltingCentre, BuildingID.PegasusHouse, BuildingID.PhytoplanktonFarm, BuildingID.RainbowPool, BuildingID.Sawmill, BuildingID.Spa, BuildingID.Theatre, BuildingID.UnicornHouse, BuildingID.WoolMaker, BuildingID.WonderwellTower }, new AdvisorID[] { AdvisorID.Economy, AdvisorID.Food, AdvisorID.Population, AdvisorID.Fun, AdvisorID.Cold, AdvisorID.Diplomacy }, "Build 4 Wonderwells and satisfy their requirements:\n\n- Maintain a population over 400 ponies.\n- Have six level-3 houses of every race.", 20, 20, "finale.csv", 500);
            level7.Tutorials.Add(new TutorialMessage("We've done it, everypony. We've done it.", true));
            level7.Tutorials.Add(new TutorialMessage("We have found Everwinter and found its wonders. We came, we faced the challenge.", true));
            level7.Tutorials.Add(new TutorialMessage("Everwinter was relentless but so were we. Everypony did their best to culture and civilize this new land.", true));
            level7.Tutorials.Add(new TutorialMessage("And we've done it. We've proven we can do anything. Everwinter is now part of Equestria.", true));
            level7.Tutorials.Add(new TutorialMessage("Thank you, Princess, for leading this expedition. And thank you, everypony, for all your hard work. Now, we can rejoice and have fun.", true));
            level7.Tutorials.Add(new TutorialMessage("[Thank you for playing the Everwinter game, I hope you've enjoyed it as much as I did making it.]", true));
            level7.Tutorials.Add(new TutorialMessage("[You may claim victory now.]", false, TutorialMessageID.ClaimVictory));

            // Free Mode and Sandbox have empty objective strings and share "free1.csv". Their
            // building lists are identical and leave out WonderwellTower. They differ in title,
            // briefing and final number (200 against 100000).
            Level level8 = new Level(LevelID.FreeMode, "Free Mode", "There is no objective to this level. Feel free to set your own.", new BuildingID[] { BuildingID.Arena, BuildingID.CloudEliminator, BuildingID.EarthPonyHouse, BuildingID.Fields, BuildingID.ForagingCamp, BuildingID.MagicBoiler, BuildingID.MeltingCentre, BuildingID.PegasusHouse, BuildingID.PhytoplanktonFarm, BuildingID.RainbowPool, BuildingID.Sawmill, BuildingID.Spa, BuildingID.Theatre, BuildingID.UnicornHouse, BuildingID.WoolMaker }, new AdvisorID[] { AdvisorID.Cold, AdvisorID.Diplomacy, AdvisorID.Economy, AdvisorID.Food, AdvisorID.Fun, AdvisorID.Population }, "", 40, 40, "free1.csv", 200);
            Level level9 = new Level(LevelID.Sandbox, "Sandbox", "Just do whatever.", new BuildingID[] { BuildingID.Arena, BuildingID.CloudEliminator, BuildingID.EarthPonyHouse, BuildingID.Fields, BuildingID.ForagingCamp, BuildingID.MagicBoiler, BuildingID.MeltingCentre, BuildingID.PegasusHouse, BuildingID.PhytoplanktonFarm, BuildingID.RainbowPool, BuildingID.Sawmill, BuildingID.Spa, BuildingID.Theatre, BuildingID.UnicornHouse, BuildingID.WoolMaker }, new AdvisorID[] { AdvisorID.Cold, AdvisorID.Diplomacy, AdvisorID.Economy, AdvisorID.Food, AdvisorID.Fun, AdvisorID.Population }, "", 40, 40, "free1.csv", 100000);
            
            // The order of these Add calls defines each level's position in Levels.
            Levels.Add(level1);
            Levels.Add(level2);
            Levels.Add(level3);
            Levels.Add(level4);
            Levels.Add(level5);
            Levels.Add(level6);
            Levels.Add(level7);
            Levels.Add(level8);
            Levels.Add(level9);

            // NumericalID equals the list index and is assigned only after all nine levels are
            // added. This gives Tutorial 0, Finale 6 and Sandbox 8, and reordering the Add calls
            // renumbers the levels.
            for (int x = 0; x < Levels.Count; x++)
                Levels[x].NumericalID = x;
        }

        /// <summary>
        /// Loads every texture into the static fields by asset name relative to the Content root.
        /// Each field is assigned once, with no checks. A failed load throws and leaves the fields
        /// that come after it null.
        /// </summary>
        public void LoadTextures()
        {
            // The pause icon and the three play icons are loaded first. After them come the logos
            // and the map.
            Everwinter.IconPause = Content.Load<Texture2D>("pauseTile");
            Everwinter.IconPlay1 = Content.Load<Texture2D>("playTile");
            Everwinter.IconPlay2 = Content.Load<Texture2D>("fastForwardTile");
            Everwinter.IconPlay3 = Content.Load<Texture2D>("dashTile");
            Everwinter.TyphoonLogo = Content.Load<Texture2D>("typhoonLogo");
            Everwinter.EverwinterMap = Content.Load<Texture2D>("everwinterMap");
            Everwinter.EverwinterLogo450x113 = Content.Load<Texture2D>("logo");
            // Building textures live in the Buildings subfolder. The three house types each have
            // three separate level textures.
            Everwinter.BuildingEarthPonyHouse = Content.Load<Texture2D>("Buildings\\EarthPonyHouse");
            Everwinter.BuildingEarthPonyHouse2 = Content.Load<Texture2D>("Buildings\\EarthPonyHouseLevel2");
            Everwinter.BuildingEarthPonyHouse3 = Content.Load<Texture2D>("Buildings\\EarthPonyHouseLevel3");
            Everwinter.BuildingMeltingCentre = Content.Load<Texture2D>("Buildings\\meltingCentre");
            Everwinter.BuildingForagingCamp = Content.Load<Texture2D>("Buildings\\foragingCamp");
            Everwinter.BuildingPhytoplanktonFarm = Content.Load<Texture2D>("Buildings\\phytoplanktonFarm");
            Everwinter.BoilerFire = Content.Load<Texture2D>("boilerfire");
            Everwinter.IconDemolish = Content.Load<Texture2D>("demolish");
            Everwinter.BuildingUnicornHouse = Content.Load<Texture2D>("Buildings\\UnicornHouse1");
            Everwinter.BuildingUnicornHouse2 = Content.Load<Texture2D>("Buildings\\UnicornHouse2");
            Everwinter.BuildingUnicornHouse3 = Content.Load<Texture2D>("Buildings\\UnicornHouse3");
            Everwinter.BuildingPegasusHouse = Content.Load<Texture2D>("Buildings\\PegasusHouse1");
            Everwinter.BuildingPegasusHouse2 = Content.Load<Texture2D>("Buildings\\PegasusHouse2");
            Everwinter.BuildingPegasusHouse3 = Content.Load<Texture2D>("Buildings\\PegasusHouse3");
            Everwinter.BuildingFields = Content.Load<Texture2D>("Buildings\\Fields");
            Everwinter.BuildingWoolmaker = Content.Load<Texture2D>("Buildings\\woolmaker");
            Everwinter.BuildingJuicePool = Content.Load<Texture2D>("Buildings\\juicepool");
            Everwinter.BuildingMagicBoiler = Content.Load<Texture2D>("Buildings\\boiler");
            Everwinter.BuildingCloudEliminator = Content.Load<Texture2D>("Buildings\\cloudeliminator");
            Everwinter.BuildingTheatre = Content.Load<Texture2D>("Buildings\\theatre");
            Everwinter.BuildingSpa = Content.Load<Texture2D>("Buildings\\spa");
            Everwinter.BuildingArena = Content.Load<Texture2D>("Buildings\\arena");
            Everwinter.BuildingWonderwell = Content.Load<Texture2D>("Buildings\\wondertower");
            Everwinter.BuildingSawmill = Content.Load<Texture2D>("Buildings\\sawmill");
            Everwinter.IconBuilding = Content.Load<Texture2D>("buildingIcon");
            // Terrain tiles and the four button textures load from the Content root.
            Everwinter.TileSnow = Content.Load<Texture2D>("snow");
            Everwinter.TileRock = Content.Load<Texture2D>("rock");
            Everwinter.TileTree = Content.Load<Texture2D>("tree");
            Everwinter.TileWater = Content.Load<Texture2D>("water");
            Everwinter.TileGrass = Content.Load<Texture2D>("grass");
            Everwinter.TileBerries = Content.Load<Texture2D>("crystalBerries");
            Everwinter.TileWonderwell = Content.Load<Texture2D>("wonderwell");
            Everwinter.TilePhytoplankton = Content.Load<Texture2D>("phytoplankton");
            Everwinter.BaseTile = Content.Load<Texture2D>("baseButton");
            Everwinter.TileMenu = Content.Load<Texture2D>("menuButton");
            Everwinter.TileAdvisors = Content.Load<Texture2D>("advisorsButton");
            Everwinter.TileObjectives = Content.Load<Texture2D>("objectivesButton");
            // Advisor portraits load from the Advisors subfolder, one texture per advisor field.
            Everwinter.AdvisorFluttershy = Content.Load<Texture2D>("Advisors\\advFluttershy");
            Everwinter.AdvisorPinkie = Content.Load<Texture2D>("Advisors\\advPinkiePie");
            Everwinter.AdvisorRainbow = Content.Load<Texture2D>("Advisors\\advRainbow");
            Everwinter.AdvisorRarity = Content.Load<Texture2D>("Advisors\\advRarity");
            Everwinter.AdvisorTwilight = Content.Load<Texture2D>("Advisors\\advTwilight");
            Everwinter.AdvisorAJ = Content.Load<Texture2D>("Advisors\\advApplejack");
        }
    }
}
