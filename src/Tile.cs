/*
 * One map cell. The constructor picks the texture whose enum value has the same number as the
 * type, since both enums list the kinds in the same order.
 */
namespace ImprovedXnaGame
{
    public class Tile
    {
        public int X;
        public int Y;
        public TileType Type;
        public TextureName TextureName;
        public Building OccupantBuilding;
        public HeatLevel HeatLevel;

        public Tile(int x, int y, TileType type)
        {
            X = x;
            Y = y;
            Type = type;
            TextureName = (TextureName)type;
        }
    }
}
