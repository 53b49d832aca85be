namespace ImprovedXnaGame
{
    public enum BuildingID
    {
        Null,
        EarthPonyHouse,
        UnicornHouse,
        PegasusHouse,
        MeltingCentre,
        ForagingCamp,
        PhytoplanktonFarm,
        Fields,
        Sawmill,
        WoolMaker,
        RainbowPool,
        MagicBoiler,
        CloudEliminator,
        Theatre,
        Spa,
        Arena,
        WonderwellTower
    }

    public enum Race { EarthPony, Unicorn, Pegasus }

    public enum Resource { Water, Berries, Phytoplankton, Bread, Furniture, Clothing, Juice }

    public enum AdvisorID { Null, Economy, Food, Population, Diplomacy, Cold, Fun }

    /// <summary>
    /// The icons and speed buttons of the right bar.
    /// </summary>
    public enum StrangeTile { Null, Demolish, Advisors, Objectives, Menu, Pause, Play1, Play2, Play3 }

    public enum TileType { Snow, Rock, Tree, Water, Grass, Berries, Phytoplankton, Wonderwell }

    /// <summary>
    /// One texture per tile type, in the same order as TileType.
    /// </summary>
    public enum TextureName { Snow, Rock, Tree, Water, Grass, Berries, Phytoplankton, Wonderwell }

    public enum HeatLevel { None, LowHeat, HeavyHeat }

    public enum TutorialMessageID
    {
        None,
        MovingTutorial,
        ZoomTutorial,
        BuildAHouse,
        BuildTwoMoreHouses,
        BuildAMeltingCentre,
        BuildAForagingCamp,
        SelfSufficientVillage,
        TimeDilation,
        BuildAPhytoplanktonFarm,
        ClaimVictory
    }

    /// <summary>
    /// The level list names the levels by their order, the victory rules by their story. Both
    /// names of a level are the same value.
    /// </summary>
    public enum LevelID
    {
        Tutorial = 0,
        LevelTwo,
        LevelThree,
        LevelFour,
        LevelFive,
        LevelSix,
        LevelSeven,
        FreeMode,
        Sandbox,
        Landfall = LevelTwo,
        NotUnicornia = LevelThree,
        Wonderwell = LevelFour,
        Heat = LevelFive,
        Pegasi = LevelSix,
        Finale = LevelSeven
    }
}
