/*
 * Binds nine shared service interfaces to their Android classes in Prism's container, so shared
 * code that resolves an interface gets the Android class. Register gives a new instance on each
 * resolve, while the serial port and the information provider are singletons shared by everyone
 * who resolves them.
 */
using Ralvitra.Droid.Services.CloseApplication;
using Ralvitra.Droid.Services.Configuration;
using Ralvitra.Droid.Services.ExceptionLogging;
using Ralvitra.Droid.Services.FileSharing;
using Ralvitra.Droid.Services.Hardware;
using Ralvitra.Droid.Services.ImageResize;
using Ralvitra.Droid.Services.InfoProvider;
using Ralvitra.Droid.Services.NativeFont;
using Ralvitra.Droid.Services.WakeLockProvider;
using Ralvitra.Model.Hardware.Contracts;
using Ralvitra.Services.CloseApplication;
using Ralvitra.Services.Configuration;
using Ralvitra.Services.ExceptionLogging;
using Ralvitra.Services.FileSharing;
using Ralvitra.Services.ImageResize;
using Ralvitra.Services.InfoProvider;
using Ralvitra.Services.NativeFont;
using Ralvitra.Services.WakeLockProvider;
using Prism;
using Prism.Ioc;

namespace Ralvitra.Droid
{
    /// <summary>
    /// Registers the Android implementations of the shared services. Prism runs it before
    /// App.RegisterTypes.
    /// </summary>
    public class AndroidInitializer : IPlatformInitializer
    {
        public void RegisterTypes(IContainerRegistry containerRegistry)
        {
            containerRegistry.Register<ICloseApplication, AndroidCloseApplication>();
            containerRegistry.Register<IConfigFetcher, AndroidConfigFetcher>();
            containerRegistry.Register<IExceptionLogger, AndroidExceptionLogger>();
            containerRegistry.Register<IDocumentShare, AndroidDocumentShare>();
            // One instance serves the whole app, so whatever state it keeps is seen by every
            // caller.
            containerRegistry.RegisterSingleton<ISerialPort, AndroidSerialPort>();
            containerRegistry.Register<IImageResizer, AndroidImageResizer>();
            // Also a singleton; the other seven registrations create a fresh object on each
            // resolve.
            containerRegistry.RegisterSingleton<IInformationProvider, AndroidInformationProvider>();
            containerRegistry.Register<INativeFont, AndroidNativeFont>();
            containerRegistry.Register<IWakeLockProvider, AndroidWakeLockProvider>();
        }
    }
}
