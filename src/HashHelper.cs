/// <summary>
/// Computes 32-bit FNV-1a over the string's UTF-16 chars, XOR then multiply with wraparound; null
/// returns 0.
/// </summary>
internal sealed class HashHelper
{
    private static readonly int FnvOffsetBasis = (-2128831035);
    internal static uint Fnv1a(string text)
    {
        uint hash = default;
        if (text != null)
        {
            hash = (uint)FnvOffsetBasis;
            for (int i = 0; i < text.Length; i++)
            {
                hash = (text[i] ^ hash) * 16777619u;
            }
        }
        return hash;
    }
}
