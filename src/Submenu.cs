using System.Collections.Generic;
using System.Linq;

namespace ImprovedXnaGame
{
    /// <summary>
    /// A build category of the right bar. It holds, in the given order, those of its buildings that
    /// the level allows.
    /// </summary>
    public class Submenu
    {
        public BuildingID MainTexture;
        public string MenuName;
        public List<BuildingID> BuildingsWithin;

        public Submenu(BuildingID mainTexture, string menuName, BuildingID[] buildings, Level level)
        {
            MainTexture = mainTexture;
            MenuName = menuName;
            BuildingsWithin = buildings.Where(id => level.AllowedBuildings.Contains(id)).ToList();
        }
    }
}
