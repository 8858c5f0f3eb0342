namespace Ralvitra.AppResources
{
    /// <summary>
    /// Colours of the navigation bars and the palette for statistic cards, as hex strings.
    /// </summary>
    public static class AppColors
    {
        public const string BarBackgroundColor = "#2196F3";
        public const string BackgroundColor = "#FAFAFA";
        public const string BarTextColor = "#FFFFFF";

        /// <summary>
        /// Card colours; AggregationUtils picks entries 1, 6, 7, 8, 9 and 14.
        /// </summary>
        public static readonly string[] ColorPalette =
        {
            "#F44336", "#E91E63", "#9C27B0", "#673AB7", "#3F51B5", "#2196F3", "#03A9F4", "#00BCD4",
            "#009688", "#4CAF50", "#8BC34A", "#CDDC39", "#FFEB3B", "#FFC107", "#FF9800", "#FF5722",
            "#795548", "#9E9E9E", "#607D8B"
        };
    }
}
