namespace Magic.GlobalSettings
{
    // Settings of the whole game: debug god mode and the largest screen resolution allowed
    public class GlobalGameSettings : SingletonScriptableObject<GlobalGameSettings>
    {
        public bool godModeEnabled;
        /// <summary>
        /// maxResolutionValue is a pixel count: 3840 × 2160 = 8,294,400.
        /// </summary>
        public bool limitResolution;
        // Width times height
        public int maxResolutionValue = 3840 * 2160;
        public bool stillAllowAllResInOptions;
    }
}
