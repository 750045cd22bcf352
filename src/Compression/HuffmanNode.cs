// Huffman decoding tree built by HuffmanTables.BuildTree: a leaf holds a symbol,
// an inner node branches on the next bit.
internal sealed class HuffmanNode
{
    internal bool IsLeaf;
    internal int Symbol;
    /// <summary>
    /// Zero and One stay null on leaves and wherever no code continues with that bit.
    /// </summary>
    internal HuffmanNode Zero;
    internal HuffmanNode One;
}

// Literal/length tree and distance tree of one deflate block
internal sealed class HuffmanTreePair
{
    internal HuffmanNode Literals;
    internal HuffmanNode Distances;
}
