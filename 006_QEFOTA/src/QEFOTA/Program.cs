/*
 * Entry point that runs one firmware upgrade pass and then exits.
 */
namespace QEFOTA
{
    public class Program
    {
        public static void Main(string[] args)
        {
            QuantumFWUpdater _updater = new QuantumFWUpdater();

            _updater.Upgrade();
        }
    }
}
