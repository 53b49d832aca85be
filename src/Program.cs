/*
 * Runs the game loop and disposes the Everwinter instance when Run returns.
 */
namespace ImprovedXnaGame
{
    public static class Program
    {
        public static void Main(string[] args)
        {
            using (var game = new Everwinter())
                game.Run();
        }
    }
}
