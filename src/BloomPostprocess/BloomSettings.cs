namespace BloomPostprocess
{
    /// <summary>
    /// One set of values for the bloom passes of BloomComponent.
    /// </summary>
    public class BloomSettings
    {
        public readonly float BloomThreshold;
        public readonly float BlurAmount;
        public readonly float BloomIntensity;
        public readonly float BaseIntensity;
        public readonly float BloomSaturation;
        public readonly float BaseSaturation;

        public BloomSettings(float bloomThreshold, float blurAmount, float bloomIntensity, float baseIntensity,
                             float bloomSaturation, float baseSaturation)
        {
            BloomThreshold = bloomThreshold;
            BlurAmount = blurAmount;
            BloomIntensity = bloomIntensity;
            BaseIntensity = baseIntensity;
            BloomSaturation = bloomSaturation;
            BaseSaturation = baseSaturation;
        }

        /// <summary>
        /// 0 is the component's default; 6 is the game's own look, which every screen uses.
        /// </summary>
        public static BloomSettings[] PresetSettings =
        {
            new BloomSettings(0.25f, 4, 1.25f, 1, 1, 1),    // Default
            new BloomSettings(0, 3, 1, 1, 1, 1),            // Soft
            new BloomSettings(0.5f, 8, 2, 1, 0, 1),         // Desaturated
            new BloomSettings(0.25f, 4, 2, 1, 2, 0),        // Saturated
            new BloomSettings(0, 2, 1, 0.1f, 1, 1),         // Blurry
            new BloomSettings(0.5f, 2, 1, 1, 1, 1),         // Subtle
            new BloomSettings(0.6f, 3, 0.8f, 1, 1, 1),      // Game
        };
    }
}
