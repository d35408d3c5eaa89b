/*
 * Integer constants for task scheduler and updater restart timing.
 */
namespace MelsaFen.Props
{
    public class TimerProps
    {
        public const int TaskSchedularRestart = 1;

        public const int TaskSchedularUpdaterRestart = 120;
    }
}
