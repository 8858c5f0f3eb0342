/*
 * Turns raw device values into usable numbers for a Bluetooth LE link. Four static frequency
 * tables feed four Huffman trees. Each tree is built lazily on its first read, coded, and then
 * cached in a static field, so every later read returns the same instance. Two helpers sit beside
 * them: one reads a 24-bit big-endian integer from a byte buffer, and one maps a battery voltage
 * in millivolts to a charge fraction through a fixed lookup table.
 */
using Ralvitra.Services.DeviceBluetoothLe.Device.Compression;
using System.Collections.Generic;
using System.Linq;

namespace Ralvitra.Services.DeviceBluetoothLe.Device
{
    public class BleServiceUtils
    {
        /// <summary>
        /// These 128-bit UUIDs name one GATT service and two of its characteristics. They must
        /// match the device's values character for character, or lookups for the service or
        /// characteristics will not find them.
        /// </summary>
        public const string ServiceUuid = "49535343-fe7d-4ae5-8fa9-9fafd205e455";
        public const string CharacteristictReadUuid = "49535343-1e4d-4bd9-ba61-23c647249616";
        public const string CharacteristicWriteUuid = "49535343-8841-43f4-a8d4-ecbe34729bb3";
        /// <summary>
        /// Both this constant and the next are 10, so a byte checked against either one matches the
        /// same value.
        /// </summary>
        public const byte EndPayloadValue = 10;
        public const byte EncodingBypassValue = 10;
        /// <summary>
        /// The value -100 also appears as a symbol in LoadCellMajor. That table can therefore
        /// encode this flag next to its ordinary values.
        /// </summary>
        public const short ByteRawDataFlag = -100;
        /// <summary>
        /// Each pair is a threshold in millivolts and the charge fraction at that threshold. The
        /// entries must stay in strictly descending millivolt order, because ResolveBatteryLevel
        /// depends on scanning them from the last entry to the first.
        /// </summary>
        private static readonly List<(int, double)> baterryLevels = new List<(int, double)>() {
            (4100, 1), (4000, .96), (3900, .93), (3800, .86), (3700, .8), (3600, .72), (3500, .66), (3400, .58), (3300, .47), (3200, .37), (3100, .3), (3000, .21), (2900, .12), (2800, .02), (2700, .0)
        };

        /// <summary>
        /// The symbols are the multiples of ten from -90 to 90, plus -100. Frequency sets each
        /// symbol's weight in the tree. Under standard Huffman weighting, 0 gets a code no longer
        /// than any other symbol's, and the rare -100 gets one of the longest.
        /// </summary>
        public static List<HuffmanTreeNode> LoadCellMajor { get; } = new List<HuffmanTreeNode>()
        {
            new HuffmanTreeNode() { Name = 0, Frequency = 6746 },
            new HuffmanTreeNode() { Name = 10, Frequency = 1486 },
            new HuffmanTreeNode() { Name = -10, Frequency = 1445 },
            new HuffmanTreeNode() { Name = 20, Frequency = 1007 },
            new HuffmanTreeNode() { Name = -20, Frequency = 984 },
            new HuffmanTreeNode() { Name = -30, Frequency = 689 },
            new HuffmanTreeNode() { Name = 30, Frequency = 686 },
            new HuffmanTreeNode() { Name = -40, Frequency = 524 },
            new HuffmanTreeNode() { Name = -50, Frequency = 456 },
            new HuffmanTreeNode() { Name = 40, Frequency = 435 },
            new HuffmanTreeNode() { Name = 50, Frequency = 406 },
            new HuffmanTreeNode() { Name = -60, Frequency = 368 },
            new HuffmanTreeNode() { Name = 70, Frequency = 343 },
            new HuffmanTreeNode() { Name = 60, Frequency = 318 },
            new HuffmanTreeNode() { Name = -70, Frequency = 293 },
            new HuffmanTreeNode() { Name = -90, Frequency = 286 },
            new HuffmanTreeNode() { Name = -80, Frequency = 262 },
            new HuffmanTreeNode() { Name = 80, Frequency = 257 },
            new HuffmanTreeNode() { Name = 90, Frequency = 235 },
            new HuffmanTreeNode() { Name = -100, Frequency = 30 }
        };

        /// <summary>
        /// Holds every integer from -9 to 9 exactly once. Codes are weighted by Frequency, so the
        /// order of the entries here does not set code length.
        /// </summary>
        public static List<HuffmanTreeNode> LoadCellMinor { get; } = new List<HuffmanTreeNode>()
        {
            new HuffmanTreeNode() { Name = 1, Frequency = 1192 },
            new HuffmanTreeNode() { Name = -1, Frequency = 1116 },
            new HuffmanTreeNode() { Name = -2, Frequency = 1056 },
            new HuffmanTreeNode() { Name = 2, Frequency = 989 },
            new HuffmanTreeNode() { Name = -3, Frequency = 948 },
            new HuffmanTreeNode() { Name = 3, Frequency = 1052 },
            new HuffmanTreeNode() { Name = 0, Frequency = 1860 },
            new HuffmanTreeNode() { Name = -4, Frequency = 849 },
            new HuffmanTreeNode() { Name = 4, Frequency = 842 },
            new HuffmanTreeNode() { Name = -5, Frequency = 791 },
            new HuffmanTreeNode() { Name = 5, Frequency = 807 },
            new HuffmanTreeNode() { Name = -6, Frequency = 818 },
            new HuffmanTreeNode() { Name = 6, Frequency = 726 },
            new HuffmanTreeNode() { Name = -7, Frequency = 686 },
            new HuffmanTreeNode() { Name = 7, Frequency = 715 },
            new HuffmanTreeNode() { Name = -9, Frequency = 732 },
            new HuffmanTreeNode() { Name = 9, Frequency = 665 },
            new HuffmanTreeNode() { Name = -8, Frequency = 707 },
            new HuffmanTreeNode() { Name = 8, Frequency = 675 }
        };

        /// <summary>
        /// Uses the same multiples of ten as LoadCellMajor but leaves out -100. A major symbol of
        /// -100 therefore cannot be encoded with this tree. Zero outweighs every other entry many
        /// times over.
        /// </summary>
        public static List<HuffmanTreeNode> GeophoneMajor { get; } = new List<HuffmanTreeNode>()
        {
            new HuffmanTreeNode() { Name = 0, Frequency = 43257 },
            new HuffmanTreeNode() { Name = -10, Frequency = 1951 },
            new HuffmanTreeNode() { Name = 10, Frequency = 1594 },
            new HuffmanTreeNode() { Name = -20, Frequency = 977 },
            new HuffmanTreeNode() { Name = 20, Frequency = 815 },
            new HuffmanTreeNode() { Name = -30, Frequency = 504 },
            new HuffmanTreeNode() { Name = 30, Frequency = 435 },
            new HuffmanTreeNode() { Name = -40, Frequency = 366 },
            new HuffmanTreeNode() { Name = 40, Frequency = 282 },
            new HuffmanTreeNode() { Name = -50, Frequency = 242 },
            new HuffmanTreeNode() { Name = 50, Frequency = 218 },
            new HuffmanTreeNode() { Name = -60, Frequency = 198 },
            new HuffmanTreeNode() { Name = -70, Frequency = 152 },
            new HuffmanTreeNode() { Name = 60, Frequency = 146 },
            new HuffmanTreeNode() { Name = -80, Frequency = 126 },
            new HuffmanTreeNode() { Name = 70, Frequency = 121 },
            new HuffmanTreeNode() { Name = 80, Frequency = 105 },
            new HuffmanTreeNode() { Name = -90, Frequency = 99 },
            new HuffmanTreeNode() { Name = 90, Frequency = 90 },
        };

        /// <summary>
        /// Holds every integer from -9 to 9 once. Here 0, -1 and 1 together carry most of the
        /// weight.
        /// </summary>
        public static List<HuffmanTreeNode> GeophoneMinor { get; } = new List<HuffmanTreeNode>()
        {
            new HuffmanTreeNode() { Name = 0, Frequency = 21689 },
            new HuffmanTreeNode() { Name = -1, Frequency = 8810 },
            new HuffmanTreeNode() { Name = 1, Frequency = 8730 },
            new HuffmanTreeNode() { Name = -2, Frequency = 1318 },
            new HuffmanTreeNode() { Name = 2, Frequency = 1159 },
            new HuffmanTreeNode() { Name = -4, Frequency = 866 },
            new HuffmanTreeNode() { Name = 4, Frequency = 784 },
            new HuffmanTreeNode() { Name = -3, Frequency = 878 },
            new HuffmanTreeNode() { Name = 3, Frequency = 754 },
            new HuffmanTreeNode() { Name = -5, Frequency = 905 },
            new HuffmanTreeNode() { Name = 5, Frequency = 676 },
            new HuffmanTreeNode() { Name = -6, Frequency = 797 },
            new HuffmanTreeNode() { Name = 6, Frequency = 633 },
            new HuffmanTreeNode() { Name = -7, Frequency = 690 },
            new HuffmanTreeNode() { Name = 7, Frequency = 593 },
            new HuffmanTreeNode() { Name = -8, Frequency = 626 },
            new HuffmanTreeNode() { Name = 8, Frequency = 611 },
            new HuffmanTreeNode() { Name = -9, Frequency = 635 },
            new HuffmanTreeNode() { Name = 9, Frequency = 524 }
        };

        /// <summary>
        /// Stays null until the first read of LoadCellMajorTree, then holds the built tree from
        /// that point on.
        /// </summary>
        private static HuffmanTree loadCellMajorTree;

        public static HuffmanTree LoadCellMajorTree
        {
            get
            {
                if (loadCellMajorTree == null)
                {
                    // The table is copied into a new list, so changes the build makes to its own
                    // list never reach the public LoadCellMajor list. The node objects themselves
                    // are still shared. The field is set before BuildTree runs, so the calls below
                    // go through the property, get this cached instance back, and do not recurse.
                    loadCellMajorTree = new HuffmanTree() { HuffmanTreeList = new List<HuffmanTreeNode>(LoadCellMajor) };
                    LoadCellMajorTree.BuildTree();
                    LoadCellMajorTree.BuildCodes();
                }
                return loadCellMajorTree;
            }
        }

        private static HuffmanTree loadCellMinorTree;

        public static HuffmanTree LoadCellMinorTree
        {
            get
            {
                if (loadCellMinorTree == null)
                {
                    // Follows the same lazy pattern as LoadCellMajorTree: copy the table, cache
                    // the tree, then build it and its codes once.
                    loadCellMinorTree = new HuffmanTree() { HuffmanTreeList = new List<HuffmanTreeNode>(LoadCellMinor) };
                    LoadCellMinorTree.BuildTree();
                    LoadCellMinorTree.BuildCodes();
                }
                return loadCellMinorTree;
            }
        }

        private static HuffmanTree geophoneMajorTree;

        public static HuffmanTree GeophoneMajorTree
        {
            get
            {
                if (geophoneMajorTree == null)
                {
                    // Follows the same lazy build as the other trees. This one is weighted by
                    // GeophoneMajor.
                    geophoneMajorTree = new HuffmanTree() { HuffmanTreeList = new List<HuffmanTreeNode>(GeophoneMajor) };
                    GeophoneMajorTree.BuildTree();
                    GeophoneMajorTree.BuildCodes();
                }
                return geophoneMajorTree;
            }
        }

        private static HuffmanTree geophoneMinorTree;

        public static HuffmanTree GeophoneMinorTree
        {
            get
            {
                if (geophoneMinorTree == null)
                {
                    // Follows the same lazy build, weighted by GeophoneMinor, and the result is
                    // cached for every later read.
                    geophoneMinorTree = new HuffmanTree() { HuffmanTreeList = new List<HuffmanTreeNode>(GeophoneMinor) };
                    GeophoneMinorTree.BuildTree();
                    GeophoneMinorTree.BuildCodes();
                }
                return geophoneMinorTree;
            }
        }

        /// <summary>
        /// Reads three bytes as a big-endian unsigned value from 0 to 16777215. For example, bytes
        /// 0x01 0x02 0x03 give 0x010203, which is 66051. The buffer must have at least offset + 3
        /// bytes, or indexing throws.
        /// </summary>
        public static uint GetUInt24(byte[] buffer, int offset)
        {
            return (uint)(buffer[offset]) << 16 | (uint)(buffer[offset + 1]) << 8 | (uint)(buffer[offset + 2]);
        }

        public static double ResolveBatteryLevel(int batteryMilivolts)
        {
            // Starts from the lowest entry, (2700, 0), so any voltage at or below 2700 returns 0.
            var closestLevel = baterryLevels.Last();
            for (int i = baterryLevels.Count - 1; i >= 0; i--)
            {
                // The comparison is strict, and the loop climbs from low thresholds to high ones.
                // The last match is therefore the highest threshold below the input. For example,
                // 3750 ends on (3700, .8) and returns 0.8. Exactly 3700 returns 0.72, exactly 4100
                // returns 0.96, and 4200 returns 1.
                if (batteryMilivolts > baterryLevels[i].Item1)
                {
                    closestLevel = baterryLevels[i];
                }
            }
            return closestLevel.Item2;
        }
    }
}
