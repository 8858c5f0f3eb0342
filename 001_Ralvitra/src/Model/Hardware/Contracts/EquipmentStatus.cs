/*
 * Equipment states valued 0 to 3, from NotInitialized through Disconnected in declared order.
 */
namespace Ralvitra.Model.Hardware.Contracts
{
    /// <summary>
    /// Device status
    /// </summary>
    public enum EquipmentStatus
    {
        NotInitialized,
        Initialized,
        Connected,
        Disconnected
    }
}
