// Stand-in for Android.Net.Uri (file: URIs handed to a share intent).
namespace Android.Net
{
    public class Uri : Android.OS.IParcelable
    {
        readonly string text;
        Uri(string text) { this.text = text; }
        public static Uri FromFile(Java.IO.File file) => new Uri(new System.Uri(file.AbsolutePath).AbsoluteUri);
        public override string ToString() => text;
    }
}
