/*
 * Keeps a drop's raw buffer and calibration bytes as blobs in one SQLite row, found through the
 * indexed DropId, with a flag for encoding.
 */
using SQLite;

namespace Ralvitra.Model.Drop
{
    public class RalvitraDropRawData
    {
        [PrimaryKey, AutoIncrement]
        public int RalvitraDropRawDataId { get; set; }
        [Indexed]
        public int DropId { get; set; }
        public byte[] RawBuffer { get; set; }
        public byte[] CalibrationParams { get; set; }
        public bool Encoded { get; set; }
    }
}
