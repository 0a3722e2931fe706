namespace SpaceFillRevit2026.Settings
{
    /// <summary>
    /// The user's choices from the Settings tab, kept by SettingsManager in its JSON file.
    /// </summary>
    public class Settings
    {
        public ParameterMatching ParameterMatching { get; set; }

        public double SimilarityThreshold { get; set; }

        public bool AutoSuggest { get; set; }

        public Settings(ParameterMatching parameterMatching, double similarityThreshold, bool autoSuggest)
        {
            ParameterMatching = parameterMatching;
            SimilarityThreshold = similarityThreshold;
            AutoSuggest = autoSuggest;
        }
    }
}
