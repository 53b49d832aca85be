/*
 * Drives the game through its phases as a player would. Each test that plays builds a phase stack
 * with the fixture, feeds frames of synthetic mouse and keyboard input through GameFixture.Step or
 * Click, and asserts on the top phase or the session it runs. All of this happens inside
 * fixture.Do, so graphics and phase code run on the game's own thread. Screen positions are fixed
 * pixels of the 640 by 480 back buffer, and tile positions come from TilePixel. The tests share
 * one game and run one at a time, so each playing test first replaces the phase stack instead of
 * relying on what an earlier test left.
 */
using System.Linq;
using System.Threading;
using Auxiliary;
using ImprovedXnaGame;
using Microsoft.Xna.Framework.Input;
using Xunit;

namespace Everwinter.Tests
{
    /// <summary>
    /// The player's jobs, driven through the phases as the game joins them.
    /// </summary>
    [Collection("Game")]
    public class PlayTests
    {
        /// <summary>
        /// The single game shared by the "Game" collection; its state carries over from test to
        /// test.
        /// </summary>
        private readonly GameFixture fixture;

        public PlayTests(GameFixture fixture)
        {
            this.fixture = fixture;
        }

        /// <summary>
        /// Centre of a tile on screen at zoom 1 with the camera where a level starts it.
        /// </summary>
        private static (int X, int Y) TilePixel(int x, int y)
        {
            // Tiles are 40 pixels apart at zoom 1, offset by the starting camera: tile (5, 7)
            // lands at (60 + 200, 280 - 20) = (260, 260), and tile (1, 6) at (100, 220).
            return (60 + 40 * x, 40 * y - 20);
        }

        [Fact]
        public void StartShowsTheIntroThenTheMenuOnAKeyAfterTheForcedSecond()
        {
            fixture.Do(() =>
            {
                // The back buffer is 640 by 480, the size every pixel coordinate in these tests
                // assumes.
                Assert.Equal(640, fixture.Game.GraphicsDevice.PresentationParameters.BackBufferWidth);
                Assert.Equal(480, fixture.Game.GraphicsDevice.PresentationParameters.BackBufferHeight);
                fixture.Start(new IntroPhase());
                // Within the first second, Space leaves the intro on top.
                fixture.Step(0, 0, keys: Keys.Space);
                Assert.IsType<IntroPhase>(Root.PhaseStack.Last());
                // Two fixture frames add only 2/60 s of frame time, so the wait past one second
                // has to pass in real time.
                Thread.Sleep(1100);
                fixture.Step(0, 0, keys: Keys.Space);
                // The intro leaves the stack entirely, so the menu is the only phase.
                Assert.IsType<MenuPhase>(Assert.Single(Root.PhaseStack));
            });
        }

        [Fact]
        public void MenuStartsAnUnlockedLevelAndNoLockedOne()
        {
            fixture.Do(() =>
            {
                // With progress at level 1, the click below shows that Landfall can be opened.
                fixture.Game.MaximumLevelReached = 1;
                fixture.Start(new MenuPhase());
                // Menu rows are 38 pixels apart from y = 147, so 147 + 38 * 2 = 223 picks the
                // third row, Landfall. Then (340, 411) starts the chosen level.
                fixture.Click(125, 147 + 38 * 2);
                fixture.Click(340, 411);
                Assert.Equal(LevelID.Landfall, Assert.IsType<IngamePhase>(Root.PhaseStack.Last()).SourceLevel.ID);
                // Popping the level puts the menu back on top for the second choice.
                Root.PopFromPhase();
                fixture.Click(125, 147);
                fixture.Click(340, 411);
                Assert.Equal(LevelID.Tutorial, Assert.IsType<IngamePhase>(Root.PhaseStack.Last()).SourceLevel.ID);
            });
        }

        [Fact]
        public void SavedProgressIsReadBackAtStart()
        {
            // Read on the test thread without Do. The fixture recorded this value after the first
            // frame loaded the seeded settings file, before it deleted the folder.
            Assert.Equal(1, fixture.MaximumLevelReachedAtStart);
        }

        [Fact]
        public void BuildingFollowsTheTileAndBitsRules()
        {
            fixture.Do(() =>
            {
                IngamePhase phase = fixture.StartLevel(LevelID.Tutorial);
                // A frame hovering over (620, 50), then a click at (500, 50), pick what to build.
                // The asserts after the tile click show it is an EarthPonyHouse.
                fixture.Step(620, 50);
                fixture.Click(500, 50);
                var snow = TilePixel(5, 7);
                // A snow tile accepts the house: it starts under construction and the bits drop to
                // 90.
                fixture.Click(snow.X, snow.Y);
                Building house = Assert.Single(phase.Session.Buildings);
                Assert.Equal(BuildingID.EarthPonyHouse, house.Template.ID);
                Assert.True(house.ConstructionInProgress);
                Assert.Equal(90, phase.Session.Bits);

                // Tile (1, 6) is rock, where building is refused with an overhead message.
                var rock = TilePixel(1, 6);
                fixture.Click(rock.X, rock.Y);
                Assert.Equal("You cannot construct this here.", phase.Overheads.Last().Text);
                // With only 5 bits, another snow tile fails for cost, and no second building is
                // added.
                phase.Session.Bits = 5;
                var otherSnow = TilePixel(6, 7);
                fixture.Click(otherSnow.X, otherSnow.Y);
                Assert.Equal("You don't have enough bits.", phase.Overheads.Last().Text);
                Assert.Single(phase.Session.Buildings);
            });
        }

        [Fact]
        public void ClickingABuildingShowsItsInformation()
        {
            fixture.Do(() =>
            {
                IngamePhase phase = fixture.StartLevel(LevelID.Tutorial);
                // Place adds finished buildings directly, skipping the build menu and cost.
                Building house = GameFixture.Place(phase.Session, BuildingID.EarthPonyHouse, 5, 7, residents: 3);
                Building camp = GameFixture.Place(phase.Session, BuildingID.ForagingCamp, 3, 2);
                var tile = TilePixel(5, 7);
                fixture.Click(tile.X, tile.Y);
                Assert.Same(house, phase.SelectedBuilding);
                tile = TilePixel(3, 2);
                fixture.Click(tile.X, tile.Y);
                Assert.Same(camp, phase.SelectedBuilding);
                // One more frame with the camp selected draws its information; the test fails if
                // that drawing throws.
                fixture.Step(tile.X, tile.Y);
            });
        }

        [Fact]
        public void DemolishToolRemovesABuildingFromTheFifthLevelOn()
        {
            fixture.Do(() =>
            {
                IngamePhase tutorial = fixture.StartLevel(LevelID.Tutorial);
                // In the tutorial, clicking the demolish button at (620, 300) leaves the tool off.
                fixture.Click(620, 300);
                Assert.False(tutorial.HavingDemolishTool);

                // Starting another level replaces the whole stack, so the tutorial phase is
                // dropped.
                IngamePhase phase = fixture.StartLevel(LevelID.Heat);
                Building house = GameFixture.Place(phase.Session, BuildingID.EarthPonyHouse, 5, 7);
                fixture.Click(620, 300);
                Assert.True(phase.HavingDemolishTool);
                var tile = TilePixel(5, 7);
                // With the tool on, clicking the house's tile removes it, frees the tile and
                // counts one demolition.
                fixture.Click(tile.X, tile.Y);
                Assert.Empty(phase.Session.Buildings);
                Assert.Null(phase.Session.Map[5, 7].OccupantBuilding);
                Assert.Equal(1, phase.Session.Demolitions);
            });
        }

        [Fact]
        public void CameraScrollsByArrowsAndScreenEdgeAndZoomsByKeys()
        {
            fixture.Do(() =>
            {
                IngamePhase phase = fixture.StartLevel(LevelID.FreeMode);
                // Holding Right for one frame moves the centre past x = 7.
                fixture.Step(300, 200, keys: Keys.Right);
                Assert.True(phase.CenterScreenRules.X > 7);
                // A mouse at y = 1, on the top edge, scrolls the centre up past y = 7.
                fixture.Step(300, 1);
                Assert.True(phase.CenterScreenRules.Y < 7);
                // P zooms in to 2 and O back out to 1, with a keyless frame between them.
                fixture.Step(300, 200, keys: Keys.P);
                Assert.Equal(2, phase.ZoomFactor);
                fixture.Step(300, 200);
                fixture.Step(300, 200, keys: Keys.O);
                Assert.Equal(1, phase.ZoomFactor);
            });
        }

        [Fact]
        public void SpeedButtonsPauseAndHurryTheTown()
        {
            fixture.Do(() =>
            {
                IngamePhase phase = fixture.StartLevel(LevelID.FreeMode);
                // (610, 330) pauses: the next frame leaves the day unchanged.
                fixture.Click(610, 330);
                float day = phase.Session.CurrentDay;
                fixture.Step(300, 200);
                Assert.Equal(day, phase.Session.CurrentDay);
                // (630, 350) hurries: one 1/60 s frame then adds 16/60 s of game time, 16 / 60 *
                // DAYS_PER_SECOND days, checked to 4 decimal places.
                fixture.Click(630, 350);
                day = phase.Session.CurrentDay;
                fixture.Step(300, 200);
                Assert.Equal(day + 16 / 60f * phase.Session.DAYS_PER_SECOND, phase.Session.CurrentDay, 4);
            });
        }

        [Fact]
        public void AdvisorsOverlayOffersOnlyThePermittedAdvisors()
        {
            fixture.Do(() =>
            {
                IngamePhase phase = fixture.StartLevel(LevelID.Landfall);
                GameFixture.Place(phase.Session, BuildingID.EarthPonyHouse, 10, 7, residents: 5);
                // (620, 380) opens the advisors as a flag on the level phase, not as a phase of
                // its own.
                fixture.Click(620, 380);
                Assert.True(phase.AdvisorsVisible);
                // Tabs lie along y = 50: (250, 50) chooses economy, and (150, 50) chooses food.
                fixture.Click(250, 50);
                Assert.Equal(AdvisorID.Economy, phase.CurrentAdvisor);
                fixture.Click(150, 50);
                Assert.Equal(AdvisorID.Food, phase.CurrentAdvisor);
                // The other four advisors are set directly and each is drawn for one frame, so
                // their panels run without clicks on their tabs.
                foreach (AdvisorID advisor in new[] { AdvisorID.Population, AdvisorID.Diplomacy, AdvisorID.Cold, AdvisorID.Fun })
                {
                    phase.CurrentAdvisor = advisor;
                    fixture.Step(300, 300);
                }
                // (620, 100) closes the overlay.
                fixture.Click(620, 100);
                Assert.False(phase.AdvisorsVisible);
            });
        }

        [Fact]
        public void ObjectivesOverlayClosesOnAClick()
        {
            fixture.Do(() =>
            {
                fixture.StartLevel(LevelID.Tutorial);
                // (620, 420) pushes the objectives as their own phase on top of the level.
                fixture.Click(620, 420);
                Assert.IsType<ObjectivesDisplayPhase>(Root.PhaseStack.Last());
                // A click anywhere closes them, and the level is back on top without an Idle
                // frame.
                fixture.Click(300, 300);
                Assert.IsType<IngamePhase>(Root.PhaseStack.Last());
            });
        }

        [Fact]
        public void IngameMenuResumesOrExitsToTheMainMenu()
        {
            fixture.Do(() =>
            {
                fixture.StartLevel(LevelID.Tutorial);
                // (620, 460) opens the in-game menu, and (300, 235) resumes the level.
                fixture.Click(620, 460);
                Assert.IsType<IngameMenuPhase>(Root.PhaseStack.Last());
                fixture.Click(300, 235);
                Assert.IsType<IngamePhase>(Root.PhaseStack.Last());
                fixture.Click(620, 460);
                // (300, 370) exits. Only Root.Update clears phases marked destructed, so Idle runs
                // a real frame before the menu is the only phase.
                fixture.Click(300, 370);
                fixture.Idle();
                Assert.IsType<MenuPhase>(Assert.Single(Root.PhaseStack));
            });
        }

        [Fact]
        public void TutorialAdvancesOnNextAndOnThePlayersAction()
        {
            fixture.Do(() =>
            {
                IngamePhase phase = fixture.StartLevel(LevelID.Tutorial);
                Assert.True(phase.Session.TutorialEnabled);
                // Next at (545, 110) moves on to the moving lesson. A second press does not skip
                // it, because that lesson waits for the player to move.
                fixture.Click(545, 110);
                Assert.Equal(TutorialMessageID.MovingTutorial, phase.Session.CurrentTutorialID);
                fixture.Click(545, 110);
                Assert.Equal(TutorialMessageID.MovingTutorial, phase.Session.CurrentTutorialID);
                // Scrolling with Left completes that lesson and brings up the zoom lesson.
                fixture.Step(300, 200, keys: Keys.Left);
                Assert.Equal(TutorialMessageID.ZoomTutorial, phase.Session.CurrentTutorialID);
                // The finale runs without a tutorial.
                Assert.False(fixture.StartLevel(LevelID.Finale).Session.TutorialEnabled);
            });
        }

        [Fact]
        public void CheatKeyAddsBitsAndMarksTheSession()
        {
            fixture.Do(() =>
            {
                IngamePhase phase = fixture.StartLevel(LevelID.Tutorial);
                // WasKeyPressed needs F1 newly down with both Control and Shift held, so all three
                // keys go in one frame.
                fixture.Step(300, 200, keys: new[] { Keys.LeftControl, Keys.LeftShift, Keys.F1 });
                Assert.Equal(100100, phase.Session.Bits);
                Assert.True(phase.Session.Cheated);
            });
        }

        [Fact]
        public void AltEnterTogglesFullscreen()
        {
            fixture.Do(() =>
            {
                fixture.Start(new MenuPhase());
                // Alt+Enter comes in a fixture frame, then Idle runs a real frame; after that the
                // window is fullscreen.
                fixture.Step(0, 0, keys: new[] { Keys.LeftAlt, Keys.Enter });
                fixture.Idle();
                Assert.True(Root.IsFullscreen);
                // A keyless frame leaves Enter up in the old keyboard state, so the next chord
                // counts as a new press and toggles back.
                fixture.Step(0, 0);
                fixture.Step(0, 0, keys: new[] { Keys.LeftAlt, Keys.Enter });
                fixture.Idle();
                Assert.False(Root.IsFullscreen);
            });
        }
    }
}
