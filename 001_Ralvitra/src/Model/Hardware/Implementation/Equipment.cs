/*
 * Drives one device over a serial link by sending command telegrams through a TelegramManager and
 * reading raw telegrams from the transmitter. A session opens the port at 19200 first. Init then
 * reads the file parameters, switches both sides to 115200, and reads the program, factory and
 * calibration blocks into DataModel. GetDrop arms a trigger and waits for a 3846-byte telegram,
 * and the cancel, save and close methods follow from there. Each awaitable method has a blocking
 * Synch counterpart, which differs in details such as pauses, cancellation checks and the source
 * of the trigger settings. The drop, initialization and closing flags are static, so every
 * instance shares them.
 */
namespace Ralvitra.Model.Hardware.Implementation
{
    using System;
    using System.Threading;
    using System.Threading.Tasks;
    using Contracts;
    using Prism.Mvvm;
    using Globals;

    public class Equipment : BindableBase, IEquipment
    {
        /// <summary>
        /// These three codes are always sent as start, change, stop, bracketing a baud-rate switch
        /// in SetBaudRate, SynchSetBaudRate and SynchCloseConnection.
        /// </summary>
        const byte RALVITRA_STARTBAUDRATECHECK = 1;
        const byte RALVITRA_STOPBAUDRATECHECK = 2;
        const byte RALVITRA_CHANGEBAUDRATE = 3;

        // Commands to RALVITRA
        const byte RALVITRA_SETCALIBRATION = 0x1E;
        const byte RALVITRA_GETCALIBRATION = 0xA0;
        // **********160 (!)
        const byte RALVITRA_GETFACTORYSETUP = 0xA2;
        // **********162 (!)
        const byte RALVITRA_SETPROGPARM = 0x22;
        const byte RALVITRA_GETPROGPARM = 0xA4;
        // **********164 (!)
        const byte RALVITRA_SETFILE = 0x5F;
        //******** 95
        const byte RALVITRA_GETFILE = 0x73;
        // ******* 115
        const byte RALVITRA_INITCOMM = 0x3C;
        // ******* 60
        const byte RALVITRA_WAITFORDROP = 0x41;
        // ******* 65
        const byte RALVITRA_STOPWAITFORDROP = 0x42;
        // ******* 66

        // Commands to Bluetooth
        const byte BT_SETBAUDRATE_19K2 = 0xC0;
        // ************192 NEW
        const byte BT_SETBAUDRATE_115K2 = 0xC1;
        // ************193 NEW
        const byte BT_FLASHLIGHT = 0xC4;
        // ************ 196 NEW
        const byte BT_SETPOWERSAVETIMEOUT = 0xC5;
        // ************197 NEW
        const byte BT_READADC = 0xC7;
        // ***********199 NEW

        private static byte[] NODATA = new byte[0];
        private const byte ERROR_OK = 0;

        private const int ERRORINDEX = 3;

        // *************************************************************
        public static bool RalvitraConnected = false;
        /// <summary>
        /// Set once WAITFORDROP has been sent. Only SynchCancelDrop() and the two close methods
        /// clear it, so after the awaitable CancelDrop it stays true. It decides whether cancel and
        /// save send a stop first.
        /// </summary>
        private static bool waitingForDrop = false;
        /// <summary>
        /// Cleared at the start of an open, set to the port's open state afterwards, and set true
        /// again by Init. The close methods read it to decide whether to report Disconnected.
        /// </summary>
        private static bool RALVITRAInitialized = false;
        //privat var för att hjälpa till med missade svar från Ralvitra vid kommunikationsfel 
        private static bool closingConnection = false;

        /// <summary>
        /// Backing field for DropStatus; its setter goes through SetProperty, so bound views get
        /// change notifications.
        /// </summary>
        private DropStatus _dropStatus;
        /// <summary>
        /// Built in the constructor from the same transmitter, so commands and raw drop reads share
        /// one channel.
        /// </summary>
        private readonly ITelegramManager _telegramManager;
        private readonly ITelegramTransmiter _transmiter;

        public ISerialPort CommPort { get; private set; }
        public IRalvitraDataModel DataModel { get; private set; }
        /// <summary>
        /// Plain auto-property with no change notification, unlike DropStatus.
        /// </summary>
        public EquipmentStatus ConnectionStatus { get; set; }

        public DropStatus DropStatus
        {
            get => _dropStatus;
            // Prism's SetProperty raises PropertyChanged only when the new value differs from the
            // stored one.
            set => SetProperty(ref _dropStatus, value);
        }

        /// <summary>
        /// The port given here is used for opening, closing and baud changes, while all reads and
        /// writes go through the transmitter's own port.
        /// </summary>
        public Equipment(ISerialPort port, IRalvitraDataModel datamodel, ITelegramTransmiter transmiter)
        {
            CommPort = port;
            DataModel = datamodel;
            _telegramManager = new TelegramManager(transmiter);
            _transmiter = transmiter;
        }

        /// <summary>
        /// Does nothing when the port is already open. The token is not passed on to Open.
        /// </summary>
        public async Task OpenConnection(CancellationToken ct)
        {
            if (!CommPort.IsOpen)
            {
                RALVITRAInitialized = false;

                // The session always starts at 19200, because Init exchanges its first telegrams
                // at that rate before switching to 115200.
                CommPort.BaudRate = 19200;
                CommPort.ReadTimeout = 6000;
                CommPort.WriteTimeout = 2000;

                await CommPort.Open();

                CommPort.BaudRate = 19200;
                CommPort.ReadTimeout = 6000;
                CommPort.WriteTimeout = 2000;

                // If Open leaves the port closed, the flag stays false and ConnectionStatus is
                // left as it was.
                RALVITRAInitialized = CommPort.IsOpen;

                if (CommPort.IsOpen)
                {
                    ConnectionStatus = EquipmentStatus.Connected;
                }
            }
        }

        /// <summary>
        /// Must run after a successful open. INITCOMM and GETFILE are exchanged at 19200, and every
        /// later exchange at 115200. Each Serialized value receives the reply with its header and
        /// CRC removed by TelegramManager. An exception from any step leaves the earlier blocks
        /// already stored and the status not yet Initialized.
        /// </summary>
        public async Task Init(CancellationToken ct)
        {
            await _telegramManager.ExecuteCommand(RALVITRA_INITCOMM, NODATA, ct);

            DataModel.FileParameters.Serialized = await _telegramManager.ExecuteCommand(RALVITRA_GETFILE, NODATA, ct);

            await SetBaudRate(115200, ct);

            DataModel.ProgramParameters.Serialized = await _telegramManager.ExecuteCommand(RALVITRA_GETPROGPARM, NODATA, ct);

            DataModel.FactoryParameters.Serialized = await _telegramManager.ExecuteCommand(RALVITRA_GETFACTORYSETUP, NODATA, ct);

            DataModel.Calibration.Serialized = await _telegramManager.ExecuteCommand(RALVITRA_GETCALIBRATION, NODATA, ct);

            // Convert.ToInt16(-1) gives the two-byte payload 0xFF 0xFF whatever the byte order.
            await _telegramManager.ExecuteCommand(BT_SETPOWERSAVETIMEOUT, BitConverter.GetBytes(Convert.ToInt16(-1)), ct);

            ConnectionStatus = EquipmentStatus.Initialized;

            RALVITRAInitialized = true;
            RalvitraConnected = true;
        }

        /// <summary>
        /// Any rate other than 115200 selects 19200, and a closed port makes this a no-op. The
        /// device is told first, then the Bluetooth module, and the local port is switched last, so
        /// that STOPBAUDRATECHECK goes out at the new rate.
        /// </summary>
        public async Task SetBaudRate(int baudRate, CancellationToken ct)
        {
            if (CommPort.IsOpen)
            {
                await _telegramManager.ExecuteCommand(RALVITRA_STARTBAUDRATECHECK, NODATA, ct);

                if (baudRate == 115200)
                {
                    await _telegramManager.ExecuteCommand(RALVITRA_CHANGEBAUDRATE, BitConverter.GetBytes(Convert.ToUInt16(1152)), ct);

                    await _telegramManager.ExecuteCommand(BT_SETBAUDRATE_115K2, NODATA, ct);
                    CommPort.BaudRate = 115200;
                }
                else
                {
                    await _telegramManager.ExecuteCommand(RALVITRA_CHANGEBAUDRATE, BitConverter.GetBytes(Convert.ToUInt16(192)), ct);

                    await _telegramManager.ExecuteCommand(BT_SETBAUDRATE_19K2, NODATA, ct);
                    CommPort.BaudRate = 19200;
                }

                // This pause ignores the cancellation token.
                await Task.Delay(200);

                await _telegramManager.ExecuteCommand(RALVITRA_STOPBAUDRATECHECK, NODATA, ct);
            }
        }

        /// <summary>
        /// Sets ReadyToGetDrop, turns the flashlight on, then sends WAITFORDROP with a five-byte
        /// payload. After that it reads the next telegram directly from the transmitter.
        /// ExecuteCommand has already consumed the reply to WAITFORDROP, so this read waits for the
        /// drop data itself.
        /// </summary>
        public async Task<bool> GetDrop(bool falseDropDetection, byte[] dropBuffer, CancellationToken ct)
        {
            var dropSettings = new byte[5];
            var success = false;

            DropStatus = DropStatus.ReadyToGetDrop;

            await FlashToggle(ct, true);

            dropSettings[0] = 0x00;

            // Calibration around zerovolt has been performed. Improved from v1.70
            DataModel.Calibration.ForceSlope = 0.00063513727871097638;
            DataModel.Calibration.ForceOffset = 443.26384628260602;

            // Bytes 1–2 hold the trigger level in raw units. Example: TrigLevel 1.0 gives 1 /
            // 0.000635137 ≈ 1574.46, plus 443.26 ≈ 2017.73, which Convert rounds to 2018. A result
            // below 0 or above 65535 makes Convert.ToUInt16 throw OverflowException.
            BitConverter.GetBytes(Convert.ToUInt16(Globals.UserSettings.TrigLevel / DataModel.Calibration.ForceSlope + DataModel.Calibration.ForceOffset)).CopyTo(dropSettings, 1);

            // Byte 4 is left zero.
            dropSettings[3] = Globals.UserSettings.PreTrigTime;

            await _telegramManager.ExecuteCommand(RALVITRA_WAITFORDROP, dropSettings, ct);

            waitingForDrop = true;

            var receivedBytes = await _transmiter.ReceiveData(ct);

            // Only a 3846-byte telegram counts as a drop, and the telegram includes its size bytes
            // and CRC. Any other length returns false and leaves DropStatus at ReadyToGetDrop and
            // waitingForDrop set.
            if (receivedBytes.Length == 3846)
            {
                var flashData = new byte[5];
                flashData[0] = 0x00;
                // An all-zero payload, with byte 0 = 0, switches the flashlight off once the drop
                // has arrived.
                await _telegramManager.ExecuteCommand(BT_FLASHLIGHT, flashData, ct);
                // dropBuffer must hold at least 3846 bytes, or CopyTo throws.
                receivedBytes.CopyTo(dropBuffer, 0);
                success = true;
                DropStatus = DropStatus.DropReceived;
            }


            return success;
        }


        /// <summary>
        /// Payload layout: byte 0 is 1 for on and 0 for off, bytes 1–2 carry 50 and bytes 3–4 carry
        /// 1250, each as a UInt16 in machine byte order.
        /// </summary>
        public async Task FlashToggle(CancellationToken ct, bool flashOn = true)
        {
            var dropSettings = new byte[5];
            //  Bluetooth toggle flashlight ON/OFF
            //  Turning flashlight ON gives false flashes
            dropSettings[0] = (byte)(flashOn ? 1 : 0);
            BitConverter.GetBytes(Convert.ToUInt16(50)).CopyTo(dropSettings, 1);
            BitConverter.GetBytes(Convert.ToUInt16(1250)).CopyTo(dropSettings, 3);
            await _telegramManager.ExecuteCommand(BT_FLASHLIGHT, dropSettings, ct);
        }

        /// <summary>
        /// Returns the flag as it was before acting, so it can be true even when the port is closed
        /// and nothing was sent. The flag itself is not cleared here.
        /// </summary>
        public async Task<bool> CancelDrop(CancellationToken ct)
        {
            var success = waitingForDrop;

            if (waitingForDrop && CommPort.IsOpen)
            {
                await _telegramManager.ExecuteCommand(RALVITRA_STOPWAITFORDROP, NODATA, ct);

                await FlashToggle(ct, false);
            }

            return success;
        }


        /// <summary>
        /// The token is unused. The closingConnection flag keeps a second call from re-entering
        /// while Close runs. The flags at the end are reset even when the port was already closed.
        /// </summary>
        public void CloseConnection(bool stopApplication, CancellationToken ct)
        {
            //  Close the Bluetooth connection
            if (CommPort.IsOpen && !closingConnection)
            {
                closingConnection = true;

                CommPort.Close();

                RalvitraConnected = false;

                closingConnection = false;

                // Disconnected is reported only when the application keeps running and Init or an
                // open had marked the device initialized.
                if (!stopApplication && RALVITRAInitialized)
                {
                    ConnectionStatus = EquipmentStatus.Disconnected;
                }
            }

            RALVITRAInitialized = false;
            waitingForDrop = false;
        }



        /// <summary>
        /// A pending drop is stopped first. The file block is sent before the calibration block,
        /// both taken from DataModel. Any exception, including a failed cancel, turns into a false
        /// result.
        /// </summary>
        public async Task<bool> SaveNewCalibration(CancellationToken ct)
        {
            try
            {
                if (CommPort.IsOpen)
                {
                    if (waitingForDrop)
                    {
                        await CancelDrop(ct);
                        await Task.Delay(200);
                    }

                    // Save settings to RALVITRA
                    await _telegramManager.ExecuteCommand(RALVITRA_SETFILE, DataModel.FileParameters.Serialized, ct);
                    await _telegramManager.ExecuteCommand(RALVITRA_SETCALIBRATION, DataModel.Calibration.Serialized, ct);
                    return true;
                }

                return false;
            }
            catch 
            {
                return false;
            }
        }

        public void SynchOpenConnection()
        {
            if (!CommPort.IsOpen)
            {
                RALVITRAInitialized = false;

                CommPort.BaudRate = 19200;
                CommPort.ReadTimeout = 6000;
                CommPort.WriteTimeout = 2000;

                CommPort.SynchOpen();

                CommPort.BaudRate = 19200;
                CommPort.ReadTimeout = 6000;
                CommPort.WriteTimeout = 2000;

                RALVITRAInitialized = CommPort.IsOpen;

                if (CommPort.IsOpen)
                {
                    ConnectionStatus = EquipmentStatus.Connected;
                }
            }
        }

        /// <summary>
        /// Same as the overload without a token; the token is never read.
        /// </summary>
        public void SynchOpenConnection(CancellationToken ct)
        {
            if (!CommPort.IsOpen)
            {
                RALVITRAInitialized = false;

                CommPort.BaudRate = 19200;
                CommPort.ReadTimeout = 6000;
                CommPort.WriteTimeout = 2000;

                CommPort.SynchOpen();

                CommPort.BaudRate = 19200;
                CommPort.ReadTimeout = 6000;
                CommPort.WriteTimeout = 2000;

                RALVITRAInitialized = CommPort.IsOpen;

                if (CommPort.IsOpen)
                {
                    ConnectionStatus = EquipmentStatus.Connected;
                }
            }
        }

        /// <summary>
        /// Checks the token before each step and returns early without changing status. Blocks
        /// stored before cancellation stay in DataModel. A receive cancelled inside a step yields
        /// null, which that step stores in Serialized before the next check stops the sequence.
        /// </summary>
        public void SynchInit(CancellationToken ct)
        {
            if (!ct.IsCancellationRequested)
            {
                _telegramManager.SynchExecuteCommand(RALVITRA_INITCOMM, NODATA, ct);
            }

            if (!ct.IsCancellationRequested)
            {
                DataModel.FileParameters.Serialized = _telegramManager.SynchExecuteCommand(RALVITRA_GETFILE, NODATA, ct);
            }

            if (!ct.IsCancellationRequested)
            {
                SynchSetBaudRate(115200, ct);
            }

            if (!ct.IsCancellationRequested)
            {
                DataModel.ProgramParameters.Serialized = _telegramManager.SynchExecuteCommand(RALVITRA_GETPROGPARM, NODATA, ct);
            }

            if (!ct.IsCancellationRequested)
            {
                DataModel.FactoryParameters.Serialized = _telegramManager.SynchExecuteCommand(RALVITRA_GETFACTORYSETUP, NODATA, ct);
            }

            if (!ct.IsCancellationRequested)
            {
                DataModel.Calibration.Serialized = _telegramManager.SynchExecuteCommand(RALVITRA_GETCALIBRATION, NODATA, ct);
            }

            if (!ct.IsCancellationRequested)
            {
                _telegramManager.SynchExecuteCommand(BT_SETPOWERSAVETIMEOUT, BitConverter.GetBytes(Convert.ToInt16(-1)), ct);
            }

            if (ct.IsCancellationRequested)
            {
                return;
            }

            ConnectionStatus = EquipmentStatus.Initialized;

            RALVITRAInitialized = true;
            RalvitraConnected = true;
        }

        /// <summary>
        /// Same order as SetBaudRate, but without the 200 ms pause before STOPBAUDRATECHECK.
        /// </summary>
        public void SynchSetBaudRate(int baudRate, CancellationToken ct)
        {
            if (CommPort.IsOpen)
            {
                _telegramManager.SynchExecuteCommand(RALVITRA_STARTBAUDRATECHECK, NODATA, ct);

                if (baudRate == 115200)
                {
                    _telegramManager.SynchExecuteCommand(RALVITRA_CHANGEBAUDRATE, BitConverter.GetBytes(Convert.ToUInt16(1152)), ct);

                    _telegramManager.SynchExecuteCommand(BT_SETBAUDRATE_115K2, NODATA, ct);
                    CommPort.BaudRate = 115200;
                }
                else
                {
                    _telegramManager.SynchExecuteCommand(RALVITRA_CHANGEBAUDRATE, BitConverter.GetBytes(Convert.ToUInt16(192)), ct);

                    _telegramManager.SynchExecuteCommand(BT_SETBAUDRATE_19K2, NODATA, ct);
                    CommPort.BaudRate = 19200;
                }

                _telegramManager.SynchExecuteCommand(RALVITRA_STOPBAUDRATECHECK, NODATA, ct);
            }
        }

        /// <summary>
        /// Unlike GetDrop, this takes the trigger level and pre-trigger time from
        /// DataModel.UserSettings and uses the stored calibration unchanged.
        /// </summary>
        public bool SynchGetDrop(byte[] dropBuffer, CancellationToken ct)
        {
            var dropSettings = new byte[5];
            var success = false;

            DropStatus = DropStatus.ReadyToGetDrop;

            SynchFlashToggle(ct);

            dropSettings[0] = 0x00;

            BitConverter.GetBytes(Convert.ToUInt16(DataModel.UserSettings.trigLevel / DataModel.Calibration.ForceSlope + DataModel.Calibration.ForceOffset)).CopyTo(dropSettings, 1);

            dropSettings[3] = DataModel.UserSettings.preTrigTime;

            _telegramManager.SynchExecuteCommand(RALVITRA_WAITFORDROP, dropSettings, ct);

            waitingForDrop = true;

            var receivedBytes = _transmiter.SynchReceiveData(ct);

            // A cancelled SynchReceiveData returns null, so this check has to come before
            // receivedBytes.Length is read.
            if (ct.IsCancellationRequested)
            {
                return false;
            }

            if (receivedBytes.Length == 3846)
            {
                var flashData = new byte[5];
                flashData[0] = 0x00;
                _telegramManager.SynchExecuteCommand(BT_FLASHLIGHT, flashData, ct);
                receivedBytes.CopyTo(dropBuffer, 0);
                success = true;
                DropStatus = DropStatus.DropReceived;
            }

            return success;
        }

        public void SynchFlashToggle(CancellationToken ct, bool flashOn = true)
        {
            var dropSettings = new byte[5];
            //  Bluetooth toggle flashlight ON/OFF
            //  Turning flashlight ON gives false flashes
            dropSettings[0] = (byte)(flashOn ? 1 : 0);
            BitConverter.GetBytes(Convert.ToUInt16(50)).CopyTo(dropSettings, 1);
            BitConverter.GetBytes(Convert.ToUInt16(1250)).CopyTo(dropSettings, 3);
            _telegramManager.SynchExecuteCommand(BT_FLASHLIGHT, dropSettings, ct);
        }

        /// <summary>
        /// Sends the stop without waiting for a reply, clears waitingForDrop and leaves the
        /// flashlight as it is. The close and save methods use this form.
        /// </summary>
        public bool SynchCancelDrop()
        {

            bool success = false;

            if (waitingForDrop && CommPort.IsOpen)
            {
                _telegramManager.SynchExecuteCommandSendOnly(RALVITRA_STOPWAITFORDROP, NODATA);
                waitingForDrop = false;
                success = true;
            }

            return success;
        }

        /// <summary>
        /// Turns the flashlight off, then sends the stop and waits for its reply. Unlike the
        /// overload without a token, it leaves waitingForDrop set.
        /// </summary>
        public bool SynchCancelDrop(CancellationToken ct)
        {

            bool success = false;

            if (waitingForDrop && CommPort.IsOpen)
            {
                SynchFlashToggle(ct, false);
                _telegramManager.SynchExecuteCommand(RALVITRA_STOPWAITFORDROP, NODATA, ct);
                success = true;
            }

            return success;
        }

        /// <summary>
        /// Sequence: stop any pending drop, then return the device to 19200 with send-only
        /// telegrams so that no reply is awaited. The local port switches before STOPBAUDRATECHECK,
        /// so the stop goes out at 19200. There is a one-second wait on each side of Close. Flags
        /// reset as in CloseConnection.
        /// </summary>
        public void SynchCloseConnection(bool stopApplication)
        {
            //  Close the Bluetooth connection
            if (CommPort.IsOpen && !closingConnection)
            {
                closingConnection = true;

                // Factory must reset the RALVITRA rather than App, since commandS do not work first time after closing
                if(waitingForDrop)
                {
                    SynchCancelDrop();
                }

                _telegramManager.SynchExecuteCommandSendOnly(RALVITRA_STARTBAUDRATECHECK, NODATA);
                _telegramManager.SynchExecuteCommandSendOnly(RALVITRA_CHANGEBAUDRATE, BitConverter.GetBytes(Convert.ToUInt16(192)));
                CommPort.BaudRate = 19200;
                _telegramManager.SynchExecuteCommandSendOnly(RALVITRA_STOPBAUDRATECHECK, NODATA);
                Task.Delay(1000).Wait();
                CommPort.Close();
                Task.Delay(1000).Wait();

                RalvitraConnected = false;

                closingConnection = false;

                if (!stopApplication && RALVITRAInitialized)
                {
                    ConnectionStatus = EquipmentStatus.Disconnected;
                }
            }

            RALVITRAInitialized = false;
            waitingForDrop = false;
        }



        /// <summary>
        /// DataModel takes fp and cp only after both sends return. If either send throws, the
        /// exception propagates and DataModel keeps its old blocks.
        /// </summary>
        public bool SynchSaveNewCalibration(FileParameters fp, CalibrationParameters cp, CancellationToken ct)
        {
            if (CommPort.IsOpen)
            {
                if (waitingForDrop)
                {
                    SynchCancelDrop();
                }

                // Save settings to RALVITRA
                _telegramManager.SynchExecuteCommand(RALVITRA_SETFILE, fp.Serialized, ct);
                _telegramManager.SynchExecuteCommand(RALVITRA_SETCALIBRATION, cp.Serialized, ct);

                DataModel.FileParameters = fp;
                DataModel.Calibration = cp;

                return true;
            }

            return false;
        }


    }
}
