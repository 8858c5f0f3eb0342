/*
 * Converts a size in density-independent pixels to physical pixels using the app context's display
 * metrics, so 10 dp at a density of 2.0 gives 20 px.
 */
using Android.App;
using Android.Util;
using Ralvitra.Services.NativeFont;
using Xamarin.Forms;

namespace Ralvitra.Droid.Services.NativeFont
{
    public class AndroidNativeFont : INativeFont
    {
        public float GetNativeSize(float size)
        {
            DisplayMetrics metrics = Android.App.Application.Context.Resources.DisplayMetrics;
            return TypedValue.ApplyDimension(ComplexUnitType.Dip, size, metrics);
        }
    }
}
