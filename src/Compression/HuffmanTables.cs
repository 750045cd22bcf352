/*
 * Builds and queries the Huffman data a deflate encoder needs: tables mapping match lengths and
 * distances to their codes and extra bits, fixed literal and distance codes built in the static
 * constructor, and code lengths derived from symbol frequencies. Bit lengths either go through
 * CreateNodes, which assigns canonical codes via AssignCodes, or into BuildTree, which turns
 * (code, length) pairs into a binary decoding tree. PackageMerge sorts frequencies and derives
 * length-limited code lengths for BuildCodeLengths and BuildLimitedCodeLengths. RunLengthEncode
 * compresses such a length array into the code-length alphabet. The only shared state is the
 * static tables, filled by the static constructor on first use of the class.
 */
using System;
using System.Linq;

internal sealed class HuffmanTables
{
    // Tables for deflate.

    // Order of the bit length code lengths
    internal static readonly int[] CodeLengthOrder = {16, 17, 18,
        0, 8, 7, 9, 6, 10, 5, 11, 4, 12, 3, 13, 2, 14, 1, 15};
    /// <summary>
    /// LengthBases holds the shortest match length of each length code, indexed by code minus 257.
    /// It must stay ascending so GetLengthCode can binary search it. LengthExtraBits gives how many
    /// extra bits follow each code.
    /// </summary>
    internal static readonly int[] LengthBases = {3, 4, 5, 6, 7, 8, 9, 10, 11,
        13, 15, 17, 19, 23, 27, 31,
        35, 43, 51, 59, 67, 83, 99, 115,
        131, 163, 195, 227, 258};
    internal static readonly int[] LengthExtraBits = {0, 0, 0, 0, 0, 0, 0, 0,
        1, 1, 1, 1, 2, 2, 2, 2,
        3, 3, 3, 3, 4, 4, 4, 4,
        5, 5, 5, 5, 0};
    /// <summary>
    /// These are the distance counterparts, indexed directly by distance code 0 to 29.
    /// DistanceBases must stay ascending for the binary search in GetDistanceCode.
    /// </summary>
    internal static readonly int[] DistanceBases = {1, 2, 3, 4, 5, 7, 9, 13,
        17, 25, 33, 49, 65, 97, 129, 193,
        257, 385, 513, 769, 1025, 1537, 2049, 3073,
        4097, 6145, 8193, 12289, 16385, 24577};
    internal static readonly int[] DistanceExtraBits = {0, 0, 0, 0, 1, 1, 2, 2,
        3, 3, 4, 4, 5, 5, 6, 6,
        7, 7, 8, 8, 9, 9, 10, 10,
        11, 11, 12, 12, 13, 13};
    /// <summary>
    /// Each IntPair holds a code in First and its bit length in Second. These arrays describe the
    /// fixed literal/length and distance codes, and FixedTree is the decoding tree built from them.
    /// </summary>
    internal static IntPair[] FixedLiteralNodes;
    internal static IntPair[] FixedDistanceNodes;
    internal static HuffmanTreePair FixedTree;


    static HuffmanTables()
    {
        FixedLiteralNodes = new IntPair[288];
        FixedDistanceNodes = new IntPair[32];
        int q;
        for(q = 0; q <= 143; ++q)
        {
            // Literals 0 to 143 get the 8-bit codes 48 to 191. The next loops give 144 to 255 the
            // 9-bit codes from 400, symbols 256 to 279 the 7-bit codes from 0, and 280 to 287 the
            // 8-bit codes from 192.
            FixedLiteralNodes[q].First = 48 + q;
            FixedLiteralNodes[q].Second = 8;
        }
        for(q = 144; q <= 255; ++q)
        {
            FixedLiteralNodes[q].First = 400 + q - 144;
            FixedLiteralNodes[q].Second = 9;
        }
        for(q = 256; q <= 279; ++q)
        {
            FixedLiteralNodes[q].First = q - 256;
            FixedLiteralNodes[q].Second = 7;
        }
        for(q = 280; q <= 287; ++q)
        {
            FixedLiteralNodes[q].First = 192 + q - 280;
            FixedLiteralNodes[q].Second = 8;
        }
        for(q = 0; q <= 31; ++q)
        {
            // Every distance symbol uses its own value as a 5-bit code.
            FixedDistanceNodes[q].First = q;
            FixedDistanceNodes[q].Second = 5;
        }
        FixedTree = BuildTreePair(FixedLiteralNodes, FixedDistanceNodes);
    }

    /// <summary>
    /// Dot product of counts and lengths, giving a bit total; lengths must be at least as long as
    /// counts.
    /// </summary>
    internal static int SumProducts(int[] counts, int[] lengths)
    {
        int i = 0;
        for(int s = 0; s < counts.Length; ++s)
            i += counts[s] * lengths[s];
        return i;
    }

    /// <summary>
    /// Bit cost of the given symbol counts under the fixed codes, excluding extra bits. The count
    /// arrays can hold at most 288 and 32 entries.
    /// </summary>
    internal static int ComputeEncodedBits(int[] literalCounts, int[] distanceCounts)
    {
        int h = 0;
        for(int i = 0; i < literalCounts.Length; ++i)
            h += literalCounts[i] * FixedLiteralNodes[i].Second;
        for(int i = 0; i < distanceCounts.Length; ++i)
            h += distanceCounts[i] * FixedDistanceNodes[i].Second;
        return h;
    }

    /// <summary>
    /// Wraps bit lengths into pairs whose codes AssignCodes then fills. A length of 0 marks an
    /// unused symbol and leaves its code at 0.
    /// </summary>
    internal static IntPair[] CreateNodes(int[] lengths)
    {
        IntPair[] g = new IntPair[lengths.Length];

        for(int s = 0; s < lengths.Length; ++s)
            g[s].Second = lengths[s];

        AssignCodes(g);
        return g;
    }

    /// <summary>
    /// Assigns canonical codes: codes of one length are consecutive in symbol order, and each
    /// length's first code follows from the counts of shorter lengths. For lengths {2, 1, 3, 3} the
    /// first codes are 0 for length 1, 2 for length 2 and 6 for length 3, so the symbols get 2, 0,
    /// 6 and 7. The array needs at least one entry.
    /// </summary>
    internal static void AssignCodes(IntPair[] nodes)
    {
        int l = nodes[0].Second;

        // find max bit length(MAX_BITS)
        for(int s = 1; s < nodes.Length; ++s)
        {
            if(l < nodes[s].Second)
                l = nodes[s].Second;
        }
        // number of codes of each length
        int[] sc0, sc;

        sc0 = new int[l + 1];
        int i;
        for(i = 0; i < nodes.Length; ++i)
        {
            sc0[nodes[i].Second]++;
        }

        // first code of each length
        sc = new int[l + 1];
        int code0 = 0;
        // Zeroing the count of unused symbols keeps them from pushing the first code of length 1
        // upward.
        sc0[0] = 0; // we know there are no codes of length 0 in the tree
        for(int k0 = 1; k0 <= l; ++k0)
        {
            // Addition binds tighter than the shift, so this is the previous first code plus the
            // previous length's count, shifted left one bit.
            code0 = code0 + sc0[k0 - 1] << 1;
            sc[k0] = code0;
        }

        // assign codes to the entries
        for(int n = 0; n < nodes.Length; ++n)
        {
            // Unused symbols keep whatever code they already had.
            if(nodes[n].Second != 0)
            {
                nodes[n].First = sc[nodes[n].Second]++;
            }
        }
    }

    internal static HuffmanTreePair BuildTreePair(IntPair[] literals, IntPair[] distances)
    {
        return new HuffmanTreePair() { Literals = BuildTree(literals), Distances = BuildTree(distances) };
    }

    /// <summary>
    /// Gathers the symbols with nonzero length, keeping each symbol's index as its Code. It then
    /// builds the tree from the root with an empty prefix at depth 0.
    /// </summary>
    internal static HuffmanNode BuildTree(IntPair[] nodes)
    {
        SymbolEntry[] szarr = new SymbolEntry[nodes.Length];
        int cni = 0;
        for(int i = 0; i < nodes.Length; ++i)
        { 
            if(nodes[i].Second > 0)
            {
                szarr[cni].Node = nodes[i];
                szarr[cni].Code = (ushort)i;
                ++cni;
            }
        }
        return BuildSubtree(szarr, cni, 0, 0);
    }

    /// <summary>
    /// Recursively splits entries by the code bit below the current depth, reading codes from the
    /// most significant bit. A node becomes a leaf when an entry's length equals the depth and its
    /// code equals the accumulated prefix. For code 6 of length 3 the path is One, One, Zero, and
    /// the prefix reaches 6 at depth 3.
    /// </summary>
    private static HuffmanNode BuildSubtree(SymbolEntry[] entries, int count, int prefix, int depth)
    {
        SymbolEntry en;
        HuffmanNode newNode;
        int zerosnum = 0;
        int onesnum = 0;
        SymbolEntry[] arr0 = new SymbolEntry[count];
        SymbolEntry[] arr1 = new SymbolEntry[count];

        newNode = new HuffmanNode();
        newNode.IsLeaf = false;

        for(int i = 0; i < count; ++i)
        {
            // Each entry either ends at this node or goes to arr0 or arr1. The choice uses bit
            // (length - depth - 1), which is the next code bit after the prefix already consumed.
            en = entries[i];

            if(en.Node.Second == depth && en.Node.First == prefix)
            {
                newNode.IsLeaf = true;
                newNode.Symbol = en.Code;
            }
            else
            {
                // sort the code by its next bit
                if((en.Node.First >> en.Node.Second - depth - 1 & 1) == 0)
                {
                    arr0[zerosnum] = en;
                    ++zerosnum;
                }
                else
                {
                    arr1[onesnum] = en;
                    ++onesnum;
                }
            }
        }

        // Once a leaf is found, the entries sorted into arr0 and arr1 are dropped and no children
        // are built.
        if(newNode.IsLeaf)
        {
            return newNode;
        }
        if(zerosnum > 0)
        {
            newNode.Zero = BuildSubtree(arr0, zerosnum, prefix << 1, depth + 1);
        }
        if(onesnum > 0)
        {
            newNode.One = BuildSubtree(arr1, onesnum, prefix << 1 | 1, depth + 1);
        }
        return newNode;
    }

    /// <summary>
    /// code is a length symbol from 257 up, offset to index the tables.
    /// </summary>
    internal static void GetLengthInfo(int code, out int baseLength, out int extraBits)
    {
        baseLength = LengthBases[code - 257];
        extraBits = LengthExtraBits[code - 257];
    }

    /// <summary>
    /// Maps a match length to its length symbol, the count of extra bits and the value to write in
    /// them. Length is expected within 3 to 258, the range the table covers.
    /// </summary>
    internal static void GetLengthCode(int length, out int code, out int extraValue, out int extraBits)
    {
        // Binary search is used to retrieve the extra-bits for the given length
        int subtrahend = Array.BinarySearch(LengthBases, length);
        
        // Determine the actual value of the return parameter
        if(subtrahend < 0)
        {
            int diff = subtrahend;
            // A miss yields the complement of the insertion point, so one less is the largest base
            // below length. For length 20 the insertion point is 13 (base 23) and lower is 12
            // (base 19). This gives code 269, 2 extra bits and extra value 1.
            int lower = ~diff - 1;

            code = (lower) + 257;

            extraBits = LengthExtraBits[lower];
            extraValue = length - LengthBases[lower];
            return;
        }
        else
        {
            // An exact hit such as 258 gives index 28, code 285 and extra value 0.
            code = subtrahend + 257;
            extraBits = LengthExtraBits[subtrahend];
            extraValue = 0;
            return;
        }
    }

    /// <summary>
    /// Same search as GetLengthCode, but distance codes start at 0, so the index is the code
    /// itself.
    /// </summary>
    internal static void GetDistanceCode(int distance, out int code, out int extraValue, out int extraBits)
    {
        // Binary search is used to retrieve the extra-bits for the given distance
        int subtrahend = Array.BinarySearch(DistanceBases, distance);

        // Determine the actual value of the return parameter
        if(subtrahend < 0)
        {
            int diff = subtrahend;
            // For distance 100 the insertion point is 14 (base 129) and lower is 13 (base 97).
            // This gives code 13, 5 extra bits and extra value 3.
            int lower = ~diff - 1;

            code = lower;

            extraValue = distance - DistanceBases[lower];
            extraBits = DistanceExtraBits[lower];
            return;
        }
        else
        {
            code = subtrahend;
            extraValue = 0;
            extraBits = DistanceExtraBits[subtrahend];
            return;
        }
    }

    internal static int[] BuildLimitedCodeLengths(int[] frequencies, int maxBits)
    {
        return PackageMerge.ComputeCodeLengths(frequencies, maxBits);
    }

    internal static int[] BuildCodeLengths(int[] frequencies)
    {
        return PackageMerge.ComputeCodeLengths(frequencies, 15);
    }

    /// <summary>
    /// Extra bits after the repeat codes of the code-length alphabet: 2 for 16, 3 for 17, 7 for 18,
    /// none otherwise.
    /// </summary>
    internal static int GetCodeLengthExtraBits(int code)
    {
        switch(code)
        {
            case 16: return 2;
            case 17: return 3;
            case 18: return 7;
        }
        return 0;
    }

    /// <summary>
    /// Turns a slice of code lengths into code-length symbols. Each 16, 17 or 18 is followed in the
    /// list by its repeat count minus that code's minimum, so the output mixes symbols and those
    /// values.
    /// </summary>
    internal static int[] RunLengthEncode(int[] lengths, int offset, int count)
    {
        System.Collections.Generic.List<int> codes = new System.Collections.Generic.List<int>();

        for(int i = 0; i < count;)
        {
            int repcount;
            int lastCode = lengths[offset + i];
            // Counts the zero run starting at i, capped at 138. Runs of 1 or 2 are written as
            // plain zeros, 3 to 10 as 17 with count minus 3, and 11 to 138 as 18 with count minus
            // 11. A run of 20 becomes 18, 9.
            if(lastCode == 0)
            {
                /* Count repeating zeros */
                for(repcount = 1; repcount < 138; ++repcount)
                {
                    if(i + repcount < count)
                    {
                        if(lengths[offset + i + repcount] == 0)
                            continue;
                    }
                    break;
                }
                if(repcount < 3)
                {
                    codes.Add(0);
                    if(repcount >= 2)
                    {
                        codes.Add(0);
                    }
                }
                else if(repcount < 11)
                {
                    codes.Add(17);
                    codes.Add(repcount - 3);
                }
                else
                {
                    codes.Add(18);
                    codes.Add(repcount - 11);
                }
                i += repcount;
            }
            else
            {
                int n = lengths[offset + i++];
                codes.Add(n);
                // After writing the length itself, counts up to 6 following copies; 3 or more
                // become 16 with count minus 3, so 5, 5, 5, 5, 5 yields 5, 16, 1. Fewer copies are
                // left unconsumed for the next iterations.
                for(repcount = 0; i + repcount < count && (repcount < 6 && lengths[offset + i + repcount] == n);)
                {
                    ++repcount;
                }

                if(repcount >= 3)
                {
                    codes.Add(16);
                    i += repcount;
                    codes.Add(repcount - 3);
                }
            }
        }

        return codes.ToArray();
    }

    private struct SymbolEntry
    {
        internal IntPair Node;
        internal ushort Code;
    }

    private sealed class PackageMerge
    {

        /// <summary>
        /// Sorts a copy of the frequencies while carrying their original indices in order, drops
        /// the zeros, computes lengths for the rest and scatters them back by index. Zero-frequency
        /// symbols therefore get length 0, and a single used symbol gets length 1.
        /// </summary>
        internal static int[] ComputeCodeLengths(int[] frequencies, int maxBits)
        {
            int[] sorted = new int[frequencies.Length];
            int[] order = new int[frequencies.Length];

            // Populare the sorting indicies
            for(int j = 0; j < order.Length; j++)
            {
                order[j] = j;
            }

            Array.Copy(frequencies, sorted, frequencies.Length);
            Array.Sort(sorted, order);

            // Skip the zero frequencies
            int firstNonZeroIdx = 0;
            for(; firstNonZeroIdx < sorted.Length; ++firstNonZeroIdx)
            {
                if(sorted[firstNonZeroIdx] != 0)
                    break;
            }

            int[] subarr = new int[sorted.Length - firstNonZeroIdx];
            Array.Copy(sorted, firstNonZeroIdx, subarr, 0, subarr.Length);
            int[] lengths;
            if(subarr.Length == 0)
            {
                lengths = new int[0];
            }
            else if(subarr.Length == 1)
            {
                lengths = new int[] { 1 };
            }
            else
            {
                lengths = ComputeLimitedLengths(subarr, maxBits);
            }

            int[] result = new int[frequencies.Length];
            for(int l = 0; l < lengths.Length; l++)
            {
                // lengths[l] belongs to sorted position l plus the number of skipped zeros.
                result[order[l + firstNonZeroIdx]] = lengths[l];
            }

            return result;
        }

        /// <summary>
        /// Computes the code lengths of sorted frequencies, limited to the given number of bits.
        /// </summary>
        private static int[] ComputeLimitedLengths(int[] frequencies, int maxBits)
        {
            // Level 0 is the sorted frequencies. Each later level merges the pairwise sums of the
            // previous level with the frequencies again, giving maxBits levels. An odd last item
            // has no partner and is not packaged.
            int c0 = frequencies.Length;
            int[][] levels = new int[maxBits][];
            levels[0] = frequencies;
            int[] packages = new int[frequencies.Length / 2];
            for(int i = 0; i < packages.Length; i++)
            {
                packages[i] = frequencies[i * 2] + frequencies[i * 2 + 1];
            }

            for(int i = 1; i < maxBits; i++)
            {
                // merge the packages of the previous level with the original frequencies
                levels[i] = Merge(packages, frequencies);
                packages = new int[levels[i].Length / 2];

                for(int j = 0; j < packages.Length; j++)
                {
                    packages[j] = levels[i][j * 2] + levels[i][j * 2 + 1];
                }
            }

            int[] result = new int[c0];
            int active = c0 - 1;
            // Walks from the top level down, looking at the first 2 times active items, with
            // active starting at the symbol count minus one. Each item equal to the next unmatched
            // frequency, compared by value in ascending order, adds one bit to that symbol. The
            // remaining items are packages, and their count becomes active for the level below.
            for(int j = maxBits - 1; j >= 0; j--)
            {
                int[] level = levels[j]; 
                int packageCount = 0;
                for(int colind = 0, rowind = 0; colind < active * 2; ++colind)
                {
                    if(rowind < frequencies.Length && frequencies[rowind] == level[colind])
                    {
                        result[rowind]++;
                        ++rowind;
                    }
                    else
                    {
                        packageCount++;
                    }
                }
                
                active = packageCount;
            }

            return result;
        }

        /// <summary>
        /// Merges two ascending arrays into one ascending array. On equal values the element of
        /// second comes first, so frequencies precede packages of the same value.
        /// </summary>
        private static int[] Merge(int[] first, int[] second)
        {
            int[] sum = new int[first.Length + second.Length];
            int ci;
            int gi;
            int sumi;

            ci = 0;
            gi = 0;
            for(sumi = 0; ci < first.Length && gi < second.Length;)
            {
                if(first[ci] < second[gi])
                {
                    sum[sumi++] = first[ci++];
                }
                else
                {
                    sum[sumi++] = second[gi++];
                }
            }

            while(ci < first.Length)
                sum[sumi++] = first[ci++];
            while(gi < second.Length)
                sum[sumi++] = second[gi++];

            return sum;
        }
    }
}
