/*
 * Contract that maps a given font size to the platform's native size.
 */
namespace Ralvitra.Services.NativeFont
{
    public interface INativeFont
    {
        float GetNativeSize (float size);
    }
}
