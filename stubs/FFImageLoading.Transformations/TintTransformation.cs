// Stands in for FFImageLoading.Transformations: TintTransformation keeps the tint colour (a hex
// string such as "#2196F3") and whether it replaces every colour (EnableSolidColor).
namespace FFImageLoading.Transformations
{
    public class TintTransformation : ITransformation
    {
        public string HexColor { get; set; }
        public bool EnableSolidColor { get; set; }
        public string Key => $"TintTransformation,HexColor={HexColor},EnableSolidColor={EnableSolidColor}";
    }
}
