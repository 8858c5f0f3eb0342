/*
 * Abstraction for closing the running application, called with no arguments.
 */
namespace Ralvitra.Services.CloseApplication
{
    public interface ICloseApplication
    {
        void CloseApplication();
    }
}
