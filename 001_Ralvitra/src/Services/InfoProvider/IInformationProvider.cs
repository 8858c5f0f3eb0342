/*
 * Contract that is set up through Init and exposes the app version string.
 */
namespace Ralvitra.Services.InfoProvider
{
    public interface IInformationProvider
    {
        void Init();
        string AppVersion { get; set; }
    }
}
