/*
 * Holds one level's fixed settings: its map, starting bits, allowed buildings and advisors,
 * objectives text and tutorial messages.
 */
using System.Collections.Generic;

namespace ImprovedXnaGame
{
    /// <summary>
    /// A level's briefing, the buildings and advisors it offers, its objectives, map and tutorial.
    /// NumericalID is its place in Everwinter.Levels.
    /// </summary>
    public class Level
    {
        public LevelID ID;
        public string Name;
        public string Description;
        /// <summary>
        /// Submenus keep only the building IDs listed here.
        /// </summary>
        public BuildingID[] AllowedBuildings;
        public AdvisorID[] AdvisorPermissions;
        public string Quests;
        /// <summary>
        /// Session sizes its tile array by Width and Height and reads Height lines of Width letters
        /// from the map file.
        /// </summary>
        public int Width;
        public int Height;
        public string MapFile;
        public int StartingBits;
        public List<TutorialMessage> Tutorials = new List<TutorialMessage>();
        /// <summary>
        /// The constructor leaves this at 0 and Tutorials empty until they are assigned.
        /// </summary>
        public int NumericalID;

        public Level(LevelID id, string name, string description, BuildingID[] allowedBuildings, AdvisorID[] advisors, string quests, int width, int height, string mapFile, int startingBits)
        {
            ID = id;
            Name = name;
            Description = description;
            AllowedBuildings = allowedBuildings;
            AdvisorPermissions = advisors;
            Quests = quests;
            Width = width;
            Height = height;
            MapFile = mapFile;
            StartingBits = startingBits;
        }
    }
}
