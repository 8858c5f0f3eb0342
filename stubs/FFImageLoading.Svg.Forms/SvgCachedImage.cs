// Stands in for FFImageLoading.Svg.Forms: SvgCachedImage is a CachedImage whose source is an SVG
// file; like its base it keeps its values and renders nothing.
using FFImageLoading.Forms;

namespace FFImageLoading.Svg.Forms
{
    public class SvgCachedImage : CachedImage { }
}
