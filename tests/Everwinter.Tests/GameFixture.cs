using System;
using System.Collections.Concurrent;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Runtime.ExceptionServices;
using System.Threading;
using Auxiliary;
using ImprovedXnaGame;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Everwinter.Tests
{
    [CollectionDefinition("Game")]
    public class GameCollection : ICollectionFixture<GameFixture>
    {
    }

    /// <summary>
    /// The one game of the test run, on a thread of its own as the graphics context requires.
    /// Progress is read from a temporary config folder, seeded with level 1 reached; the folder is
    /// then removed, so the first save meets a new user's missing folder. The statistics stand-in
    /// records what the game reports.
    /// </summary>
    public class GameFixture : IDisposable
    {
        public ImprovedXnaGame.Everwinter Game;
        public readonly string SettingsFolder = Path.Combine(Path.GetTempPath(), "everwinter-tests-" + Environment.ProcessId);
        public readonly string StatsLog;
        public int MaximumLevelReachedAtStart;
        private readonly Process statsServer;
        private readonly BlockingCollection<Action> work = new BlockingCollection<Action>();

        public GameFixture()
        {
            Directory.CreateDirectory(Path.Combine(SettingsFolder, "Everwinter"));
            File.WriteAllText(SettingsFile, "MaximumLevelReached=1\n");
            Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", SettingsFolder);

            StatsLog = SettingsFolder + "-stats.log";
            File.WriteAllText(StatsLog, "");
            TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            string root = AppContext.BaseDirectory;
            while (!File.Exists(Path.Combine(root, "stubs", "stats_server.py")))
                root = Path.GetDirectoryName(root);
            statsServer = Process.Start("python3", new[] { Path.Combine(root, "stubs", "stats_server.py"), port.ToString(), StatsLog });
            Environment.SetEnvironmentVariable("http_proxy", "http://127.0.0.1:" + port);

            new Thread(() => { foreach (Action action in work.GetConsumingEnumerable()) action(); }) { IsBackground = true }.Start();
            Do(() =>
            {
                Game = new ImprovedXnaGame.Everwinter();
                Game.RunOneFrame();
                MaximumLevelReachedAtStart = Game.MaximumLevelReached;
                Directory.Delete(SettingsFolder, true);
            });
        }

        public string SettingsFile
        {
            get { return Path.Combine(SettingsFolder, "Everwinter", "settings.txt"); }
        }

        /// <summary>
        /// Runs the action on the game's thread and rethrows what it throws.
        /// </summary>
        public void Do(Action action)
        {
            ExceptionDispatchInfo error = null;
            using (ManualResetEventSlim done = new ManualResetEventSlim())
            {
                work.Add(() =>
                {
                    try { action(); }
                    catch (Exception e) { error = ExceptionDispatchInfo.Capture(e); }
                    done.Set();
                });
                done.Wait();
            }
            error?.Throw();
        }

        /// <summary>
        /// Empties the phase stack and starts from the given phases, bottom first.
        /// </summary>
        public void Start(params GamePhase[] phases)
        {
            Root.PhaseStack.Clear();
            foreach (GamePhase phase in phases)
                Root.PushPhase(phase);
        }

        public IngamePhase StartLevel(LevelID id)
        {
            Level level = Game.Levels.First(l => l.ID == id);
            IngamePhase phase = new IngamePhase(level.NumericalID, level);
            Start(new MenuPhase(), phase);
            return phase;
        }

        /// <summary>
        /// One frame as the game runs it, with this input: every phase is drawn, then the top phase
        /// updates. Root removes destructed phases only in the game's own frame (Idle).
        /// </summary>
        public void Step(int x, int y, bool leftClick = false, bool rightClick = false, params Keys[] keys)
        {
            Root.Keyboard_OldState = Root.Keyboard_NewState;
            Root.Keyboard_NewState = new KeyboardState(keys);
            Root.Mouse_OldState = Root.Mouse_NewState;
            Root.Mouse_NewState = new MouseState(x, y, 0, leftClick ? ButtonState.Pressed : ButtonState.Released, ButtonState.Released,
                rightClick ? ButtonState.Pressed : ButtonState.Released, ButtonState.Released, ButtonState.Released);
            Root.WasMouseLeftClick = leftClick;
            Root.WasMouseRightClick = rightClick;
            SpriteBatch batch = (SpriteBatch)typeof(ImprovedXnaGame.Everwinter).GetField("spriteBatch", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(Game);
            batch.Begin();
            Root.DrawPhase(new GameTime(TimeSpan.Zero, TimeSpan.FromSeconds(1 / 60f)));
            batch.End();
            Root.PhaseStack.Last().Update(Game, 1 / 60f);
        }

        public void Click(int x, int y)
        {
            Step(x, y);
            Step(x, y, leftClick: true);
        }

        /// <summary>
        /// One frame of the game itself: Root reads the real, idle input.
        /// </summary>
        public void Idle()
        {
            Game.RunOneFrame();
        }

        /// <summary>
        /// Puts a finished building on the tile, staffed in full until the town next updates.
        /// </summary>
        public static Building Place(Session session, BuildingID id, int x, int y, int level = 1, int residents = 0)
        {
            session.ConstructBuilding(id, session.Map[x, y]);
            Building building = session.Buildings.Last();
            building.ConstructionInProgress = false;
            building.ConstructionCompletionStage = 1;
            building.Level = building.ConstructionTargetLevel = level;
            building.Residents = residents;
            building.Workers = building.Template.MaxWorkers;
            return building;
        }

        public void Dispose()
        {
            statsServer.Kill();
            work.CompleteAdding();
        }
    }
}
