using System.Threading;
using System.Threading.Tasks;

namespace Ralvitra.Model.Hardware.Contracts
{
    /// <summary>
    /// Record In dot equipment interface
    /// </summary>
    public interface IEquipment
    {
         
        /// <summary>
        /// Gets device status
        /// </summary>
        EquipmentStatus ConnectionStatus { get; set; }

        /// <summary>
        /// Gets drop status
        /// </summary>
        DropStatus DropStatus { get; set; }

        #region Asynch

        /// <summary>
        /// Opens located remote device
        /// </summary>
        /// <param name="ct"></param>
        /// <returns></returns>
        Task OpenConnection(CancellationToken ct);

        /// <summary>
        /// Initialize connection - should be called after connection is established to check device presence and version
        /// </summary>
        /// <param name="ct"></param>
        /// <returns></returns>
        Task Init(CancellationToken ct);

        /// <summary>
        /// Gets drop
        /// </summary>
        /// <param name="dropBuffer"></param>
        /// <param name="ct"></param>
        /// <returns></returns>
        Task<bool> GetDrop(bool falseDropDetection, byte[] dropBuffer, CancellationToken ct);

        /// <summary>
        /// Sets toggle flas on oroff
        /// </summary>
        /// <param name="flashOn"></param>
        /// <param name="ct"></param>
        /// <returns></returns>
        Task FlashToggle(CancellationToken ct, bool flashOn = true);

        /// <summary>
        /// Cancels actual drop
        /// </summary>
        /// <param name="ct"></param>
        /// <returns></returns>
        Task<bool> CancelDrop(CancellationToken ct);

        /// <summary>
        /// The synchronous SynchCloseConnection uses the same stopApplication flag.
        /// </summary>
        void CloseConnection(bool stopApplication, CancellationToken ct);

        /// <summary>
        /// The async save takes no parameters, unlike SynchSaveNewCalibration, which receives the
        /// file and calibration parameters explicitly.
        /// </summary>
        Task<bool> SaveNewCalibration(CancellationToken ct);

        #endregion

        #region Synch
        /// <summary>
        /// Synchronousely opens located remote device
        /// </summary>
        /// <param name="ct"></param>
        /// <returns></returns>
        void SynchOpenConnection();

        /// <summary>
        /// Synchronousely opens located remote device
        /// </summary>
        /// <param name="ct"></param>
        /// <returns></returns>
        void SynchOpenConnection(CancellationToken ct);


        /// <summary>
        /// Synchronousely Initialize connection - should be called after connection is established to check device presence and version
        /// </summary>
        /// <param name="ct"></param>
        /// <returns></returns>
        void SynchInit(CancellationToken ct);


        /// <summary>
        /// Synchronousely gets drop
        /// </summary>
        /// <param name="dropBuffer"></param>
        /// <param name="ct"></param>
        /// <returns></returns>
        bool SynchGetDrop(byte[] dropBuffer, CancellationToken ct);

        /// <summary>
        /// Sets toggle flas on oroff
        /// </summary>
        /// <param name="flashOn"></param>
        /// <param name="ct"></param>
        /// <returns></returns>
        void SynchFlashToggle(CancellationToken ct, bool flashOn = true);

        /// <summary>
        /// Synchronousely cancels actual drop
        /// </summary>
        /// <param name="ct"></param>
        /// <returns></returns>
        bool SynchCancelDrop();

        /// <summary>
        /// Synchronousely cancels actual drop
        /// </summary>
        /// <param name="ct"></param>
        /// <returns></returns>
        bool SynchCancelDrop(CancellationToken ct);

        /// <summary>
        /// Synchronousely close commnection and eventually shut down app record in dot
        /// </summary>
        /// <param name="stopApplication"></param>
        void SynchCloseConnection(bool stopApplication);

        /// <summary>
        /// Save calibration paarameters
        /// </summary>
        /// <param name="i"></param>
        /// <returns></returns>
        bool SynchSaveNewCalibration(Model.Hardware.Globals.FileParameters fp, Model.Hardware.Globals.CalibrationParameters cp, CancellationToken ct);


        #endregion
    }
}
