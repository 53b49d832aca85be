/*
 * Checks each level's victory condition by starting the level paused, placing houses with set
 * levels and resident counts, stepping one frame and reading Session.VictoryCanBeClaimed just
 * below and just at a threshold. The second test wins Landfall through the interface and follows
 * the result: the summary screen, the raised MaximumLevelReached both in memory and in the
 * settings file, and that the menu then starts NotUnicornia. All game access runs inside
 * fixture.Do.
 */
using System.IO;
using System.Linq;
using Auxiliary;
using ImprovedXnaGame;
using Xunit;

namespace Everwinter.Tests
{
    /// <summary>
    /// The victory checks of IngamePhase, with the town paused so only the checks run.
    /// </summary>
    [Collection("Game")]
    public class VictoryTests
    {
        private readonly GameFixture fixture;

        public VictoryTests(GameFixture fixture)
        {
            this.fixture = fixture;
        }

        /// <summary>
        /// Pause keeps the town simulation from changing the placed resident counts, so only the
        /// victory checks act between steps; the session is also given 100000 Bits.
        /// </summary>
        private IngamePhase StartPaused(LevelID id)
        {
            IngamePhase phase = fixture.StartLevel(id);
            phase.CurrentSpeed = StrangeTile.Pause;
            phase.Session.Bits = 100000;
            return phase;
        }

        [Fact]
        public void ClaimVictoryAppearsExactlyWhenTheObjectivesAreMet()
        {
            fixture.Do(() =>
            {
                IngamePhase wonderwell = StartPaused(LevelID.Wonderwell);
                GameFixture.Place(wonderwell.Session, BuildingID.WonderwellTower, 10, 8);
                GameFixture.Place(wonderwell.Session, BuildingID.UnicornHouse, 5, 5, 2, 10);
                Building crowd = GameFixture.Place(wonderwell.Session, BuildingID.EarthPonyHouse, 6, 5, 3, 69);
                // With the earth pony house at 69 residents the check must fail; raising it to 70
                // must make victory claimable.
                fixture.Step(300, 300);
                Assert.False(wonderwell.Session.VictoryCanBeClaimed);
                crowd.Residents = 70;
                fixture.Step(300, 300);
                Assert.True(wonderwell.Session.VictoryCanBeClaimed);

                IngamePhase heat = StartPaused(LevelID.Heat);
                // Lays three unicorn and three earth pony houses of 25 residents each; crowd ends
                // up as the last earth pony house, so dropping it to 24 leaves 74 earth ponies
                // against 75 afterwards.
                for (int x = 0; x < 3; x++)
                {
                    GameFixture.Place(heat.Session, BuildingID.UnicornHouse, x, 0, 3, 25);
                    crowd = GameFixture.Place(heat.Session, BuildingID.EarthPonyHouse, x, 1, 3, 25);
                }
                crowd.Residents = 24;
                fixture.Step(300, 300);
                Assert.False(heat.Session.VictoryCanBeClaimed);
                crowd.Residents = 25;
                fixture.Step(300, 300);
                Assert.True(heat.Session.VictoryCanBeClaimed);

                IngamePhase pegasi = StartPaused(LevelID.Pegasi);
                GameFixture.Place(pegasi.Session, BuildingID.WonderwellTower, 11, 10);
                Building[] cloudhouses = Enumerable.Range(0, 6).Select(x => GameFixture.Place(pegasi.Session, BuildingID.PegasusHouse, x, 0, 2, 20)).ToArray();
                // Six pegasus houses, with only the last one lowered to Level 1; raising it to
                // Level 2 must make victory claimable.
                cloudhouses[5].Level = 1;
                fixture.Step(300, 300);
                Assert.False(pegasi.Session.VictoryCanBeClaimed);
                cloudhouses[5].Level = 2;
                fixture.Step(300, 300);
                Assert.True(pegasi.Session.VictoryCanBeClaimed);
            });
        }

        [Fact]
        public void ClaimingVictoryReportsUnlocksAndSavesTheNextLevel()
        {
            fixture.Do(() =>
            {
                // Starting from 1 means a win on Landfall should raise the reached level to 2.
                fixture.Game.MaximumLevelReached = 1;
                IngamePhase landfall = StartPaused(LevelID.Landfall);
                // Houses at x 10 to 14 on row 7: the first three get 2 and the last two get 1 in
                // that argument, each with 5 residents.
                for (int x = 0; x < 5; x++)
                    GameFixture.Place(landfall.Session, BuildingID.EarthPonyHouse, 10 + x, 7, x < 3 ? 2 : 1, 5);
                // This click must claim victory, since the test then expects a
                // VictorySummaryScreen on top of PhaseStack.
                fixture.Click(300, 140);
                Assert.IsType<VictorySummaryScreen>(Root.PhaseStack.Last());
                Assert.Equal(2, fixture.Game.MaximumLevelReached);
                // The settings file must already contain the new value, so progress is saved at
                // the moment of the claim.
                Assert.Contains("MaximumLevelReached=2", File.ReadAllLines(fixture.SettingsFile));

                fixture.Click(300, 300);
                Assert.IsType<MenuPhase>(Assert.Single(Root.PhaseStack));
                // Clicks the third of a column of targets spaced 38 pixels apart from y 147, then
                // a second point at (340, 411).
                fixture.Click(125, 147 + 38 * 2);
                fixture.Click(340, 411);
                Assert.Equal(LevelID.NotUnicornia, Assert.IsType<IngamePhase>(Root.PhaseStack.Last()).SourceLevel.ID);
            });
        }
    }
}
