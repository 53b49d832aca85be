/*
 * Holds the fixed data shared by all buildings of one kind (identifier, name, cost, description,
 * race, worker slots, construction speed), plus a name lookup that varies by level for the three
 * house types.
 */
namespace ImprovedXnaGame
{
    public class BuildingTemplate
    {
        public BuildingID ID;
        public string Name;
        public int Cost;
        public string Description;
        public float ConstructionSpeedPerSecond;

        public Race Race;
        public int MaxWorkers;

        /// <summary>
        /// constructionspeed defaults to 0.2 when omitted; every other value is stored as given.
        /// </summary>
        public BuildingTemplate(BuildingID id, string name, string description, int cost, int maxworkers, Race race,float constructionspeed = 0.2f)
        {
            this.Race = race;
            this.ID = id;
            this.Cost = cost;
            this.Name = name;
            this.ConstructionSpeedPerSecond = constructionspeed;
            this.Description = description;
            this.MaxWorkers = maxworkers;
        }

        /// <summary>
        /// For the three house IDs, levels 3 and 2 get their own names and any other level,
        /// including 0, gets the basic house name; every other ID ignores the level and returns
        /// Name.
        /// </summary>
        internal string GetName(int level)
        {
            switch (ID)
            {
                case BuildingID.EarthPonyHouse:
                    if (level == 3)
                        return "Earth Pony Community";
                    else if (level == 2)
                        return "Earth Pony Mansion";
                    else
                        return "Earth Pony House";
                case BuildingID.UnicornHouse:
                    if(level==3)
                        return "Unicorn Palace";
                    else if(level==2)
                        return "Unicorn Villa";
                    else return "Unicorn House";
                case BuildingID.PegasusHouse:
                    if (level == 3)
                        return "Pegasus Awesome Dwelling";
                    else if (level == 2)
                        return "Pegasus Cloudmansion";
                    else
                        return "Pegasus Cloudhouse";
            }

            return this.Name;
        }
    }
}
