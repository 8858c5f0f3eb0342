namespace Ralvitra.Services.DeviceBluetoothLe.Device.Compression
{
    /// <summary>
    /// One node of a Huffman tree. A leaf carries a symbol in Name and how often it occurs in
    /// Frequency; an inner node carries the sum of its children's frequencies.
    /// </summary>
    public class HuffmanTreeNode
    {
        /// <summary>
        /// The symbol of a leaf, for example a delta from -100 to 100.
        /// </summary>
        public int Name { get; set; }

        public int Frequency { get; set; }

        /// <summary>
        /// Child reached by a 0 bit.
        /// </summary>
        public HuffmanTreeNode Left { get; set; }

        /// <summary>
        /// Child reached by a 1 bit.
        /// </summary>
        public HuffmanTreeNode Right { get; set; }

        public bool IsLeaf => Left == null && Right == null;
    }
}
