/*
 * Tests the town simulation on its own. Each test builds a session from a level without pushing
 * any phase, gives it ample bits, and advances it by calling RecalculateUpdate in the steps the
 * level phase uses at top speed. Buildings come either from ConstructBuilding, which runs real
 * construction, or from GameFixture.Place, which adds finished, staffed ones. No test calls
 * fixture.Do; the shared fixture supplies only the game's loaded level list. Slow effects are
 * bracketed, checked just before and just after a change is due.
 */
using System.Linq;
using ImprovedXnaGame;
using Xunit;

namespace Everwinter.Tests
{
    /// <summary>
    /// The town simulation, run through Session.RecalculateUpdate as IngamePhase runs it at 16x.
    /// </summary>
    [Collection("Game")]
    public class SimulationTests
    {
        private readonly GameFixture fixture;

        public SimulationTests(GameFixture fixture)
        {
            this.fixture = fixture;
        }

        private Session NewSession(LevelID id)
        {
            Level level = fixture.Game.Levels.First(l => l.ID == id);
            // The phase is built only to get its session and never enters the phase stack.
            Session session = new IngamePhase(level.NumericalID, level).Session;
            // 100000 bits keeps cost from refusing a building.
            session.Bits = 100000;
            return session;
        }

        private static void RunDays(Session session, float days)
        {
            // A 1/60 s frame at 16x speed is 16/60 s of game time per call.
            float step = 16 / 60f;
            // The counter adds the days each call covers, step * DAYS_PER_SECOND, and stops once
            // it reaches the requested days. The last call may overshoot by less than one step.
            for (float day = 0; day < days; day += step * session.DAYS_PER_SECOND)
                session.RecalculateUpdate(step);
        }

        [Fact]
        public void TutorialVillageFillsAndFeedsItself()
        {
            Session session = NewSession(LevelID.Tutorial);
            // Three houses side by side on row 7, plus water and food producers, all go through
            // real construction.
            foreach (int x in new[] { 5, 6, 7 })
                session.ConstructBuilding(BuildingID.EarthPonyHouse, session.Map[x, 7]);
            session.ConstructBuilding(BuildingID.MeltingCentre, session.Map[9, 7]);
            session.ConstructBuilding(BuildingID.ForagingCamp, session.Map[3, 2]);
            RunDays(session, 60);
            Building[] houses = session.Buildings.Where(b => b.IsResidence).ToArray();
            Assert.All(houses, h => Assert.Equal(1, h.Level));
            // Each house holds 5 residents, 3 × 5 = 15 in all, with water and berries in stock.
            Assert.All(houses, h => Assert.Equal(5, h.Residents));
            Assert.All(houses, h => Assert.True(h.Resources[Resource.Water] > 0 && h.Resources[Resource.Berries] > 0));
            Assert.Equal(15, session.CurrentPopulation);
            // Every non-residence is fully staffed, and nobody has left.
            Assert.All(session.Buildings.Where(b => !b.IsResidence), b => Assert.Equal(b.Template.MaxWorkers, b.Workers));
            Assert.Equal(0, session.Emmigrations);
        }

        [Fact]
        public void HouseLevelsUpWithFoodVarietyAndDownWithoutWater()
        {
            Session session = NewSession(LevelID.Sandbox);
            Building house = GameFixture.Place(session, BuildingID.EarthPonyHouse, 2, 2);
            house.Resources[Resource.Water] = 1000;
            house.Resources[Resource.Phytoplankton] = 1000;
            // At 29 days the house is happy but not yet upgraded. At 34 it is level 2 and
            // finished, so the upgrade lands between the two.
            RunDays(session, 29);
            Assert.Equal(1, house.Level);
            Assert.True(house.Happiness > 25);
            RunDays(session, 5);
            Assert.Equal(2, house.Level);
            Assert.False(house.ConstructionInProgress);

            // With the water cut, the house is still level 2 but unhappy after 29 days and back at
            // 1 by 34: the same delay, in reverse.
            house.Resources[Resource.Water] = 0;
            RunDays(session, 29);
            Assert.Equal(2, house.Level);
            Assert.True(house.IsUnhappy());
            RunDays(session, 5);
            Assert.Equal(1, house.Level);
        }

        [Fact]
        public void LeaversAreCounted()
        {
            Session session = NewSession(LevelID.Sandbox);
            Building crowded = GameFixture.Place(session, BuildingID.EarthPonyHouse, 2, 2, residents: 8);
            Building unhappy = GameFixture.Place(session, BuildingID.EarthPonyHouse, 4, 2, residents: 5);
            unhappy.Happiness = -20;
            RunDays(session, 2.5f);
            Assert.Equal(5, crowded.Residents);
            Assert.Equal(2, unhappy.Residents);
            // Three leave the crowded house (8 to 5) and three the unhappy one (5 to 2): 3 + 3 = 6
            // emigrations.
            Assert.Equal(6, session.Emmigrations);
        }

        [Fact]
        public void HeatAndFunReachTheirRadiusAndNoFurther()
        {
            Session session = NewSession(LevelID.Sandbox);
            GameFixture.Place(session, BuildingID.UnicornHouse, 0, 0, 3, 20);
            GameFixture.Place(session, BuildingID.PegasusHouse, 1, 0, 3, 20);
            // Each heat or fun source gets one house just inside its reach and one just outside.
            GameFixture.Place(session, BuildingID.MagicBoiler, 10, 10);
            Building spa = GameFixture.Place(session, BuildingID.Spa, 11, 10);
            GameFixture.Place(session, BuildingID.CloudEliminator, 30, 30);
            GameFixture.Place(session, BuildingID.Theatre, 20, 30);
            Building byBoiler = GameFixture.Place(session, BuildingID.EarthPonyHouse, 9, 9);
            Building pastBoiler = GameFixture.Place(session, BuildingID.EarthPonyHouse, 8, 10);
            Building byEliminator = GameFixture.Place(session, BuildingID.EarthPonyHouse, 32, 32);
            Building pastEliminator = GameFixture.Place(session, BuildingID.EarthPonyHouse, 33, 30);
            Building byTheatre = GameFixture.Place(session, BuildingID.EarthPonyHouse, 21, 31);
            Building pastTheatre = GameFixture.Place(session, BuildingID.EarthPonyHouse, 22, 30);
            Building bySpa = GameFixture.Place(session, BuildingID.EarthPonyHouse, 13, 12);
            Building pastSpa = GameFixture.Place(session, BuildingID.EarthPonyHouse, 14, 10);
            // A tenth of a day runs at least one update, which sets heat and fun.
            RunDays(session, 0.1f);

            // Boiler at (10, 10): the house at (9, 9) and the spa beside it get the top heat,
            // while (8, 10), two tiles along the row, gets none.
            Assert.True(byBoiler.HasUltimateHeat);
            Assert.True(spa.HasUltimateHeat);
            Assert.False(pastBoiler.HasAtLeastLowHeat);
            // The cloud eliminator at (30, 30) gives only low heat: (32, 32) gets it, and (33, 30)
            // does not.
            Assert.True(byEliminator.HasAtLeastLowHeat);
            Assert.False(byEliminator.HasUltimateHeat);
            Assert.False(pastEliminator.HasAtLeastLowHeat);
            // The theatre at (20, 30) reaches (21, 31) but not (22, 30). The spa at (11, 10)
            // reaches (13, 12) but not (14, 10).
            Assert.True(byTheatre.HasAccessToFun);
            Assert.False(pastTheatre.HasAccessToFun);
            Assert.True(bySpa.HasAccessToFun);
            Assert.False(pastSpa.HasAccessToFun);

            // An arena in the far corner, (39, 39), then gives fun to both (22, 30) and (8, 10),
            // well beyond the others' reach.
            GameFixture.Place(session, BuildingID.Arena, 39, 39);
            RunDays(session, 0.1f);
            Assert.True(pastTheatre.HasAccessToFun);
            Assert.True(pastBoiler.HasAccessToFun);
        }

        [Fact]
        public void BoilerMeltsTheSnowAroundItAndStopsAMeltingCentreThere()
        {
            Session session = NewSession(LevelID.Tutorial);
            GameFixture.Place(session, BuildingID.UnicornHouse, 1, 1, 3, 20);
            Building house = GameFixture.Place(session, BuildingID.EarthPonyHouse, 2, 1, 3, 20);
            GameFixture.Place(session, BuildingID.MagicBoiler, 6, 6);
            Building centre = GameFixture.Place(session, BuildingID.MeltingCentre, 7, 6);
            centre.NextActionIn = 1;
            RunDays(session, 0.5f);
            // After half a day, the boiler has turned the centre's own tile at (7, 6) to grass,
            // and (5, 5) shows grass too. (8, 6), two tiles from the boiler, stays snow.
            Assert.Equal(TileType.Grass, session.Map[7, 6].Type);
            Assert.Equal(TextureName.Grass, session.Map[5, 5].TextureName);
            Assert.Equal(TileType.Snow, session.Map[8, 6].Type);
            float water = house.Resources[Resource.Water];
            RunDays(session, 1);
            // The centre is fully staffed at 10 workers, yet the house's water still falls, so the
            // drop is not for want of workers.
            Assert.Equal(10, centre.Workers);
            Assert.True(house.Resources[Resource.Water] < water);
        }

        [Fact]
        public void FundingArrivesAtTheStartOfEachMonth()
        {
            Session session = NewSession(LevelID.Tutorial);
            GameFixture.Place(session, BuildingID.EarthPonyHouse, 5, 7, residents: 5);
            session.Bits = 0;
            session.CurrentDay = 29.9f;
            // With the bits zeroed and the day set just before the month's end, 0.2 s of update
            // stays within the month and pays nothing.
            session.RecalculateUpdate(0.2f);
            Assert.Equal(0, session.Bits);
            // A further 0.4 s crosses into the next month. That pays BITS_PER_MONTH_PER_PONY for
            // each of the 5 residents, and the month is now February.
            session.RecalculateUpdate(0.4f);
            Assert.Equal(5 * session.BITS_PER_MONTH_PER_PONY, session.Bits);
            Assert.Equal("February", session.MonthToString(session.CurrentMonth));
        }
    }
}
