using System;

namespace Magic.Packages.MagicLoading.Runtime.Loading
{
    // What the load scheduler tells the game: its steps done, and the unloading of scenes
    public static class LoadSchedulerNotifier
    {
        public static bool StartupDone { get; set; }
        public static bool PrepoolingDone { get; set; }

        public static Action OnUnloadStart;
        public static Action OnUnloadEnd;
    }
}
