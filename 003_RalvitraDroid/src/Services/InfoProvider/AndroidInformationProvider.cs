/*
 * Reads the app's version name from the package manager through the current activity. AppVersion
 * stays unset until Init is called.
 */
using Ralvitra.Services.InfoProvider;

namespace Ralvitra.Droid.Services.InfoProvider
{
    public class AndroidInformationProvider : IInformationProvider
    {
        public string AppVersion { get; set; }

        public void Init()
        {
            Android.Content.Context context = Plugin.CurrentActivity.CrossCurrentActivity.Current.Activity;
            // Passing 0 as the flags asks for the basic package info only.
            Android.Content.PM.PackageInfo info = context.PackageManager.GetPackageInfo(context.PackageName, 0);
            AppVersion = info.VersionName;
        }
    }
}
