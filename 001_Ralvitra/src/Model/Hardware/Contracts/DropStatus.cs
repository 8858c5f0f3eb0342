namespace Ralvitra.Model.Hardware.Contracts
{
    /// <summary>
    /// Drop status
    /// </summary>
    public enum DropStatus
    {
        /// <summary>
        /// NotReady is 0 and is the default drop status.
        /// </summary>
        NotReady,
        ReadyToGetDrop,
        DropReceived
    }
}
