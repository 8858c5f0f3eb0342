/*
 * Contract to apply a wake lock and to cancel it again.
 */
namespace Ralvitra.Services.WakeLockProvider
{
    public interface IWakeLockProvider
    {
        void ApplyWakeLock();
        void CancelWakeLock();
    }
}
