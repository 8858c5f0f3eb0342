using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace Ralvitra.Services.DeviceBluetoothLe.Device.Compression
{
    /// <summary>
    /// Huffman tree over a table of symbols and frequencies. BuildTree joins the two least frequent
    /// nodes until one root is left; on equal frequencies the node listed first is taken first, so
    /// both ends of the link build the same codes from the same table. A 0 bit goes left, a 1 bit
    /// goes right.
    /// </summary>
    public class HuffmanTree
    {
        /// <summary>
        /// The leaves, in table order, before BuildTree is called.
        /// </summary>
        public List<HuffmanTreeNode> HuffmanTreeList { get; set; } = new List<HuffmanTreeNode>();

        public HuffmanTreeNode Root { get; private set; }

        /// <summary>
        /// The code of each symbol, filled by BuildCodes.
        /// </summary>
        public Dictionary<int, bool[]> Codes { get; } = new Dictionary<int, bool[]>();

        public void BuildTree()
        {
            var nodes = new List<HuffmanTreeNode>(HuffmanTreeList);
            while (nodes.Count > 1)
            {
                // OrderBy is stable, so ties keep their table order.
                var pair = nodes.OrderBy(n => n.Frequency).Take(2).ToList();
                nodes.Remove(pair[0]);
                nodes.Remove(pair[1]);
                nodes.Add(new HuffmanTreeNode() { Frequency = pair[0].Frequency + pair[1].Frequency, Left = pair[0], Right = pair[1] });
            }
            Root = nodes.FirstOrDefault();
        }

        public void BuildCodes()
        {
            Codes.Clear();
            AddCodes(Root, new List<bool>());
        }

        private void AddCodes(HuffmanTreeNode node, List<bool> path)
        {
            if (node == null)
            {
                return;
            }
            if (node.IsLeaf)
            {
                // A tree of one symbol still needs one bit per symbol.
                Codes[node.Name] = path.Count == 0 ? new[] { false } : path.ToArray();
                return;
            }
            AddCodes(node.Left, new List<bool>(path) { false });
            AddCodes(node.Right, new List<bool>(path) { true });
        }

        /// <summary>
        /// Walks from the root, one bit at a time from position, to a leaf and returns its symbol.
        /// Position ends after the last bit read. Padding bits at the end of the stream that do
        /// not reach a leaf give 0, with position at the end of the stream.
        /// </summary>
        public int Decode(BitArray bits, ref int position)
        {
            var node = Root;
            if (node.IsLeaf)
            {
                position++;
                return node.Name;
            }
            while (!node.IsLeaf)
            {
                if (position >= bits.Length)
                {
                    return 0;
                }
                node = bits[position++] ? node.Right : node.Left;
            }
            return node.Name;
        }
    }
}
