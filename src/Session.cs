using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Microsoft.Xna.Framework;

namespace ImprovedXnaGame
{
    /// <summary>
    /// One play of a level: its map, buildings, bits, calendar and tutorial state.
    /// RecalculateUpdate runs the town.
    /// </summary>
    public class Session
    {
        public float HAPPINESS_TO_BEGIN_LEVEL_CHANGE = 30;
        public int BITS_PER_MONTH_PER_PONY = 2;
        /// <summary>
        /// Game days per game second: a 30-day month lasts two minutes at normal speed.
        /// </summary>
        public float DAYS_PER_SECOND = 0.25f;
        /// <summary>
        /// Producers deliver once per this many days.
        /// </summary>
        public float PRODUCTION_CYCLE_DAYS = 7;
        /// <summary>
        /// Map file letters, in the order of TileType: snow, rock, tree, water, grass, crystal
        /// berries, phytoplankton, wonderwell.
        /// </summary>
        private const string TILE_LETTERS = "SRTWGBPX";
        private static readonly Resource[] FoodKinds = { Resource.Berries, Resource.Bread, Resource.Phytoplankton };
        private static readonly Resource[] LuxuryKinds = { Resource.Furniture, Resource.Clothing, Resource.Juice };
        private static readonly string[] MonthNames = { "January", "February", "March", "April", "May", "June", "July", "August", "September", "October", "November", "December" };

        public Level Level;
        private IngamePhase ingamePhase;
        public Tile[,] Map;
        public List<Building> Buildings = new List<Building>();
        public int Bits;
        public float CurrentDay = 0;
        public int Emmigrations = 0;
        public int Demolitions = 0;
        public bool Cheated = false;
        public bool VictoryCanBeClaimed = false;
        /// <summary>
        /// The day the third unicorn house was placed; never, until then.
        /// </summary>
        public float ThirdUnicornHouseBuiltWhen = float.MaxValue;
        public bool TutorialEnabled;
        public int TutorialIndex = 0;

        /// <summary>
        /// Reads the level's map from Content/Maps: one line per row, one letter per tile,
        /// separated by commas. The tutorial starts on every level that has one, except the
        /// Finale, whose messages are the closing speech.
        /// </summary>
        public Session(Level level, IngamePhase ingamePhase)
        {
            Level = level;
            this.ingamePhase = ingamePhase;
            Bits = level.StartingBits;
            TutorialEnabled = level.Tutorials.Count > 0 && level.ID != LevelID.Finale;
            Map = new Tile[level.Width, level.Height];
            using (StreamReader reader = new StreamReader(TitleContainer.OpenStream(Path.Combine("Content", "Maps", level.MapFile))))
            {
                for (int y = 0; y < level.Height; y++)
                {
                    string[] letters = reader.ReadLine().Split(',');
                    for (int x = 0; x < level.Width; x++)
                        Map[x, y] = new Tile(x, y, (TileType)TILE_LETTERS.IndexOf(letters[x].Trim()));
                }
            }
        }

        public int CurrentMonth
        {
            get { return (int)(CurrentDay / 30); }
        }

        public int CurrentPopulation
        {
            get { return Buildings.Sum(b => b.Residents); }
        }

        public TutorialMessageID CurrentTutorialID
        {
            get { return TutorialEnabled ? Level.Tutorials[TutorialIndex].ID : TutorialMessageID.None; }
        }

        public string MonthToString(int month)
        {
            return MonthNames[month % 12];
        }

        public bool TileExists(int x, int y)
        {
            return x >= 0 && y >= 0 && x < Level.Width && y < Level.Height;
        }

        /// <summary>
        /// Moves to the next message, as the Next button does, and ends the tutorial past the last.
        /// </summary>
        public void AdvanceTutorial()
        {
            TutorialIndex++;
            if (TutorialIndex >= Level.Tutorials.Count)
                TutorialEnabled = false;
        }

        public bool HasEnoughMoneyToBuild(BuildingID id)
        {
            return Bits >= IngamePhase.BuildingTemplates[id].Cost;
        }

        public void ConstructBuilding(BuildingID id, Tile tile)
        {
            BuildingTemplate template = IngamePhase.BuildingTemplates[id];
            Bits -= template.Cost;
            Building building = new Building(template, tile);
            tile.OccupantBuilding = building;
            Buildings.Add(building);
            if (id == BuildingID.UnicornHouse && Buildings.Count(b => b.Template.ID == BuildingID.UnicornHouse) == 3)
                ThirdUnicornHouseBuiltWhen = CurrentDay;
            ingamePhase.Overhead("-" + template.Cost + " bits", Color.Yellow, tile);
        }

        /// <summary>
        /// Removes the building and its residents without a refund.
        /// </summary>
        public void Demolish(Building building)
        {
            Buildings.Remove(building);
            building.Where.OccupantBuilding = null;
            if (ingamePhase.SelectedBuilding == building)
                ingamePhase.SelectedBuilding = null;
            Demolitions++;
        }

        /// <summary>
        /// Advances the town by elapsedSeconds of game time, already scaled by the chosen speed.
        /// </summary>
        public void RecalculateUpdate(float elapsedSeconds)
        {
            if (elapsedSeconds <= 0)
                return;
            float days = elapsedSeconds * DAYS_PER_SECOND;
            int month = CurrentMonth;
            CurrentDay += days;
            if (CurrentMonth > month)
                Bits += CurrentPopulation * BITS_PER_MONTH_PER_PONY;

            // Construction, and level changes of houses, which run the same way.
            foreach (Building b in Buildings.Where(b => b.ConstructionInProgress))
            {
                b.ConstructionCompletionStage += b.Template.ConstructionSpeedPerSecond * elapsedSeconds;
                if (b.ConstructionCompletionStage >= 1)
                {
                    b.ConstructionCompletionStage = 1;
                    b.Level = b.ConstructionTargetLevel;
                    b.ConstructionInProgress = false;
                    b.LastActionIn = CurrentDay;
                    b.NextActionIn = CurrentDay + (b.IsResidence ? 0 : PRODUCTION_CYCLE_DAYS);
                }
            }

            // Residents work in the finished buildings of their own race, in building order.
            foreach (Race race in Enum.GetValues(typeof(Race)))
            {
                int available = Buildings.Where(b => b.IsResidence && b.Template.Race == race).Sum(b => b.Residents);
                foreach (Building b in Buildings.Where(b => !b.IsResidence && b.Template.Race == race))
                {
                    b.Workers = b.ConstructionInProgress ? 0 : Math.Min(available, b.Template.MaxWorkers);
                    available -= b.Workers;
                }
            }

            // Heat first, since a spa gives fun only with heavy heat of its own.
            foreach (Tile tile in Map)
                tile.HeatLevel = HeatLevel.None;
            foreach (Building b in Buildings.Where(b => b.ProvidingHeatOrFun))
            {
                if (b.Template.ID == BuildingID.MagicBoiler)
                    foreach (Tile tile in TilesAround(b.Where, 1))
                        tile.HeatLevel = HeatLevel.HeavyHeat;
                if (b.Template.ID == BuildingID.CloudEliminator)
                    foreach (Tile tile in TilesAround(b.Where, 2).Where(t => t.HeatLevel == HeatLevel.None))
                        tile.HeatLevel = HeatLevel.LowHeat;
            }
            foreach (Building b in Buildings)
            {
                b.HasUltimateHeat = b.Where.HeatLevel == HeatLevel.HeavyHeat;
                b.HasAtLeastLowHeat = b.Where.HeatLevel != HeatLevel.None;
                b.HasAccessToFun = false;
            }
            foreach (Building b in Buildings.Where(b => b.ProvidingHeatOrFun))
            {
                switch (b.Template.ID)
                {
                    case BuildingID.Theatre: GiveFun(b.Where, 1); break;
                    case BuildingID.Spa: GiveFun(b.Where, 2); break;
                    case BuildingID.Arena: GiveFun(b.Where, Math.Max(Level.Width, Level.Height)); break;
                }
            }

            foreach (Building b in Buildings.Where(b => !b.IsResidence && !b.ConstructionInProgress && CurrentDay >= b.NextActionIn))
            {
                b.LastActionIn = CurrentDay;
                b.NextActionIn = CurrentDay + PRODUCTION_CYCLE_DAYS;
                Produce(b);
            }

            foreach (Building b in Buildings.Where(b => b.IsResidence))
            {
                float need = b.Residents * b.GetConsumeRate() * days;
                b.Resources[Resource.Water] = Math.Max(0, b.Resources[Resource.Water] - need);
                Consume(b, FoodKinds, need);
                Consume(b, LuxuryKinds, need);
                if (!b.ConstructionInProgress)
                {
                    UpdateHappiness(b, days);
                    Migrate(b);
                }
            }
        }

        private void GiveFun(Tile centre, int radius)
        {
            foreach (Tile tile in TilesAround(centre, radius).Where(t => t.OccupantBuilding != null))
                tile.OccupantBuilding.HasAccessToFun = true;
        }

        private IEnumerable<Tile> TilesAround(Tile centre, int radius)
        {
            for (int x = centre.X - radius; x <= centre.X + radius; x++)
                for (int y = centre.Y - radius; y <= centre.Y + radius; y++)
                    if (TileExists(x, y))
                        yield return Map[x, y];
        }

        /// <summary>
        /// One production cycle: a unit a day for each pony served (50 for water, 30 otherwise),
        /// times the staffed share, split evenly among the residences up to their storage. A Magic
        /// Boiler melts the snow around it instead.
        /// </summary>
        private void Produce(Building b)
        {
            float staffedDays = (float)b.Workers / b.Template.MaxWorkers * PRODUCTION_CYCLE_DAYS;
            switch (b.Template.ID)
            {
                case BuildingID.MeltingCentre:
                    if (b.Where.Type == TileType.Snow)
                        Supply(Resource.Water, staffedDays * 50);
                    break;
                case BuildingID.ForagingCamp: Supply(Resource.Berries, staffedDays * 30); break;
                case BuildingID.PhytoplanktonFarm: Supply(Resource.Phytoplankton, staffedDays * 30); break;
                case BuildingID.Fields: Supply(Resource.Bread, staffedDays * 30); break;
                case BuildingID.Sawmill: Supply(Resource.Furniture, staffedDays * 30); break;
                case BuildingID.WoolMaker: Supply(Resource.Clothing, staffedDays * 30); break;
                case BuildingID.RainbowPool: Supply(Resource.Juice, staffedDays * 30); break;
                case BuildingID.MagicBoiler:
                    if (b.ProvidingHeatOrFun)
                        foreach (Tile tile in TilesAround(b.Where, 1).Where(t => t.Type == TileType.Snow))
                        {
                            tile.Type = TileType.Grass;
                            tile.TextureName = TextureName.Grass;
                        }
                    break;
            }
        }

        private void Supply(Resource resource, float amount)
        {
            List<Building> residences = Buildings.Where(b => b.IsResidence).ToList();
            foreach (Building b in residences)
                b.Resources[resource] = Math.Min(b.GetMaximumResourceAmount(), b.Resources[resource] + amount / residences.Count);
        }

        /// <summary>
        /// Takes the amount evenly from those of the kinds that are in stock.
        /// </summary>
        private void Consume(Building b, Resource[] kinds, float amount)
        {
            Resource[] inStock = kinds.Where(r => b.Resources[r] > 0).ToArray();
            foreach (Resource r in inStock)
                b.Resources[r] = Math.Max(0, b.Resources[r] - amount / inStock.Length);
        }

        /// <summary>
        /// Happiness moves a point a day toward the level the supplies justify, and back to 0 once
        /// the house is there. At the threshold the house starts changing level by one step.
        /// </summary>
        private void UpdateHappiness(Building b, float days)
        {
            int ideal = b.GetIdealLevelForThisBuilding();
            if (ideal > b.Level)
                b.Happiness += days;
            else if (ideal < b.Level)
                b.Happiness -= days;
            else
                b.Happiness = Math.Sign(b.Happiness) * Math.Max(0, Math.Abs(b.Happiness) - days);

            if (Math.Abs(b.Happiness) >= HAPPINESS_TO_BEGIN_LEVEL_CHANGE)
            {
                b.ConstructionTargetLevel = b.Level + Math.Sign(b.Happiness);
                b.ConstructionInProgress = true;
                b.ConstructionCompletionStage = 0;
                b.Happiness = 0;
                ingamePhase.Overhead(b.ConstructionTargetLevel > b.Level ? "Upgrading!" : "Downgrading!", b.ConstructionTargetLevel > b.Level ? Color.Lime : Color.Red, b.Where);
            }
        }

        /// <summary>
        /// A pony a day leaves a house that is unhappy or holds more than its level allows, and
        /// otherwise a pony a day moves in while there is room.
        /// </summary>
        private void Migrate(Building b)
        {
            b.Emmigrating = b.Residents > 0 && (b.Residents > b.GetMaximumResidents() || b.IsUnhappy());
            b.Immigrating = !b.Emmigrating && b.Residents < b.GetMaximumResidents();
            if ((b.Emmigrating || b.Immigrating) && CurrentDay >= b.NextActionIn)
            {
                b.NextActionIn = CurrentDay + 1;
                if (b.Emmigrating)
                {
                    b.Residents--;
                    Emmigrations++;
                }
                else
                    b.Residents++;
            }
        }
    }
}
