// Start of the control program: the overlay and the game detection run until the main event loop quits.
namespace QuantumControl
{
    internal static class Program
    {
        private static void Main( string[] args )
        {
            new QuantumControl().Run( args );
        }
    }
}
