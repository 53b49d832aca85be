/*
 * Models one placed building: its resource stocks, workers and residents, construction progress
 * and the level it has reached. The food and luxury variety counts, derived from which stocks are
 * positive, feed both GetIdealLevelForThisBuilding and WhatIsNeededToUpgradeToLevel, which apply
 * the same per-house rules, one as a level number and one as the first missing requirement. The
 * heat and fun flags are public fields that no code in this class sets; they are only read here.
 * Level in turn selects the resident cap, consume rate and storage cap. Lookups by resource key
 * rely on the constructor having added every Resource value to the dictionary.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework;

namespace ImprovedXnaGame
{
    public class Building
    {
        /// <summary>
        /// Compared in IsUnhappy: values below -9 count as unhappy, so exactly -9 does not.
        /// </summary>
        public float Happiness = 0;


        public float NextActionIn = 0;

        public float ChangedStateToMoreNegativeAtTime = 0;
        public float ChangedStateToMorePositiveAtTime = 0;

        public float ConstructionCompletionStage;

        public bool ConstructionInProgress;

        public int ConstructionTargetLevel;

        public float DaysSinceTargetLevelChange;

        /// <summary>
        /// Starts at 0, which gives no resident room (GetMaximumResidentsForLevel returns 0) and
        /// falls to the default storage cap of 500 and consume rate of 1.
        /// </summary>
        public int Level = 0;

        public bool Immigrating = false;
        public bool Emmigrating = false;


        /// <summary>
        /// Counts how many of the three food kinds (bread, berries, phytoplankton) have a positive
        /// stock, so it ranges 0 to 3; a stock of exactly 0 adds nothing.
        /// </summary>
        public int FoodVariety
        {
            get
            {
                int v = 0;

                foreach (KeyValuePair<Resource, float> r in Resources)
                {
                    if (r.Key == Resource.Bread || r.Key == Resource.Berries || r.Key == Resource.Phytoplankton)
                        if (r.Value > 0)
                            v++;
                }

                return v;
            }
        }

        /// <summary>
        /// Same count for the three luxury kinds; together with FoodVariety the sum can reach at
        /// most 6, which is why the top Pegasus level asks for 5.
        /// </summary>
        public int LuxuryVariety
        {
            get
            {
                int v = 0;

                foreach (KeyValuePair<Resource, float> r in Resources)
                {
                    if (r.Key == Resource.Clothing || r.Key == Resource.Furniture || r.Key == Resource.Juice)
                        if (r.Value > 0)
                            v++;
                }

                return v;
            }
        }

        public int GetMaximumResidents()
        {
            return GetMaximumResidentsForLevel(Level);
        }


        /// <summary>
        /// Level 1 holds 5, level 2 holds 10 and level 3 holds 20; level 0 and any other value give
        /// 0.
        /// </summary>
        internal int GetMaximumResidentsForLevel(int lvl)
        {
            if (lvl == 1) return 5;
            else if (lvl == 2) return 10;
            else if (lvl == 3) return 20;
            else return 0;
        }

        public bool IsResidence
        {
            get { return Template.ID == BuildingID.EarthPonyHouse || Template.ID == BuildingID.UnicornHouse || Template.ID == BuildingID.PegasusHouse; }
        }

        public bool IsUnhappy()
        {
            return Happiness < -9;
        }

        public int Residents;

        public Tile Where;
        public bool HasAtLeastLowHeat;
        public bool HasUltimateHeat;
        public bool HasAccessToFun;

        /// <summary>
        /// Returns the highest level, 0 to 3, whose needs are met right now; without water every
        /// template yields 0, and templates other than the three houses otherwise yield 1 through
        /// the default case.
        /// </summary>
        public int GetIdealLevelForThisBuilding()
        {
            if (Resources[Resource.Water] <= 0)
                return 0;

            switch (Template.ID)
            {
                case BuildingID.EarthPonyHouse:
                    // Example: bread and berries plus clothing with low heat gives 3; bread plus
                    // juice without heat or fun gives 2.
                    if(FoodVariety>=2 && LuxuryVariety>=1 && (HasAtLeastLowHeat || HasAccessToFun))
                        return 3;
                    else if(FoodVariety>=1 && (FoodVariety+LuxuryVariety>=2))
                        return 2;
                    else if(FoodVariety>=1)
                        return 1;
                    else
                        return 0;

                case BuildingID.UnicornHouse:
                    // Example: bread, berries, clothing and juice with only low heat fail this
                    // branch for lack of ultimate heat but pass the next one (1+ food, 1+ luxury,
                    // sum 4, low heat), giving 2.
                    if (FoodVariety >= 2 && LuxuryVariety>=2 && HasUltimateHeat)
                    {
                        return 3;
                    }
                    else if (FoodVariety >= 1 && LuxuryVariety >= 1 && FoodVariety+LuxuryVariety >= 3 && (HasAtLeastLowHeat || HasAccessToFun))
                    {
                        return 2;

                    }
                    else if (FoodVariety >= 1 && LuxuryVariety >= 1)
                        return 1;
                    else
                        return 0;

                case BuildingID.PegasusHouse:
                    // Fun is required at every Pegasus level and only the number of different
                    // goods separates them, e.g. 1 food plus 2 luxuries (sum 3) with fun gives 2.
                    if (FoodVariety >= 1 && FoodVariety+LuxuryVariety >= 5 && HasAccessToFun)
                        return 3;
                    else if (FoodVariety >= 1 && FoodVariety + LuxuryVariety >= 3 && HasAccessToFun)
                        return 2;
                    else if (FoodVariety >= 1 && HasAccessToFun)
                        return 1;
                    else
                        return 0;

                default:
                    return 1;
            }
        }

        /// <summary>
        /// Returns a short text for the first unmet requirement of the target level, checking in
        /// the same order as GetIdealLevelForThisBuilding, with water tested first for every
        /// template. Returns "nothing" when all checks pass or when no branch matches the template
        /// or target level.
        /// </summary>
        internal string WhatIsNeededToUpgradeToLevel(int targetlevel)
        {
            if (Resources[Resource.Water] <= 0)
                return "water";

            switch (Template.ID)
            {
                case BuildingID.EarthPonyHouse:

                    if (targetlevel == 3)
                    {
                        if (FoodVariety < 2)
                            return "2 types of food";
                        else if (LuxuryVariety < 1)
                            return "luxury items";
                        else if (!HasAtLeastLowHeat && !HasAccessToFun)
                            return "at least low heat or fun";
                    }
                    else if (targetlevel == 2)
                    {
                        if (FoodVariety < 1)
                            return "food";
                        else if (FoodVariety + LuxuryVariety < 2)
                            return "2 types of food, or luxury item";
                    }
                    else if(targetlevel==1)
                    {
                        if (FoodVariety < 1)
                            return "food";
                    }
                    break;

                case BuildingID.UnicornHouse:

                    if (targetlevel == 3)
                    {
                        if (FoodVariety < 2)
                            return "2 types of food";
                        else if (LuxuryVariety < 2)
                            return "2 types of luxury items";
                        else if (!HasUltimateHeat)
                            return "adjacent magic boiler";
                    }
                    else if (targetlevel == 2)
                    {
                        if (FoodVariety < 1)
                            return "food";
                        else if (LuxuryVariety < 1)
                            return "luxury items";
                        else if (FoodVariety + LuxuryVariety < 3)
                            return "3 different items (food or luxury)";
                        else if (!HasAtLeastLowHeat && !HasAccessToFun)
                            return "at least low heat or fun";
                    }
                    else if (targetlevel == 1)
                    {
                        if (FoodVariety < 1)
                            return "food";
                        else if (LuxuryVariety < 1)
                            return "luxury items";
                    }
                    break;

                case BuildingID.PegasusHouse:
                    
                    // These two checks apply to every target from 1 up, so the level-specific
                    // checks below run only once food and fun are present.
                    if (targetlevel >= 1)
                    {
                        if (FoodVariety < 1)
                            return "food";
                        else if (!HasAccessToFun)
                            return "fun";
                    }

                    if (targetlevel == 3)
                    {
                        if (FoodVariety + LuxuryVariety < 5)
                            return "5 different items (food or luxury)";
                    }
                    else if (targetlevel == 2)
                    {
                        if (FoodVariety + LuxuryVariety < 3)
                            return "3 different items (food or luxury)";
                    }
                    break;
            }

            return "nothing";
        }

        public Dictionary<Resource, float> Resources = new Dictionary<Resource,float>();

        public int Workers;

        public Building(BuildingTemplate template, Tile where) 
        {
            this.Where = where;
            this.Template = template;
            this.Residents = 0;
            this.Workers = 0;
            ConstructionCompletionStage = 0;

            // Adds every enum member at 0; without this, indexer reads such as
            // Resources[Resource.Water] would throw KeyNotFoundException.
            foreach (Resource r in Enum.GetValues(typeof(Resource)))
            {
                Resources.Add(r, 0);
            }

            // A new building starts with 105 water and 105 berries, so FoodVariety is 1 from the
            // start.
            Resources[Resource.Water] = 105;
            Resources[Resource.Berries] = 105;
            // Construction begins at once aiming at level 1 while Level itself stays 0.
            ConstructionTargetLevel = 1;
            ConstructionInProgress = true;
        }

        public BuildingTemplate Template;

        /// <summary>
        /// Level 1 gives 1, level 2 gives 0.75, level 3 gives 0.5; level 0 or any other value falls
        /// back to 1.
        /// </summary>
        internal float GetConsumeRate()
        {
            switch (Level)
            {
                case 1: return 1;
                case 2: return 0.75f;
                case 3: return 0.5f;
                default: return 1;
            }
        }

        /// <summary>
        /// Level 3 stores 2000, level 2 stores 1000, and level 1, 0 or anything else 500.
        /// </summary>
        internal int GetMaximumResourceAmount()
        {
            switch (Level)
            {
                case 3: return 2000;
                case 2: return 1000;
                default: return 500;
            }
        }

        public float LastActionIn;

        /// <summary>
        /// True only when every worker slot is filled and construction is finished; a Spa must also
        /// have ultimate heat, while other templates skip that test.
        /// </summary>
        public bool ProvidingHeatOrFun
        {
            get
            {
                return Workers == Template.MaxWorkers && !ConstructionInProgress && (Template.ID != BuildingID.Spa || HasUltimateHeat);
            }
        }
    }
}
