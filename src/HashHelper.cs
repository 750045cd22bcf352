internal sealed class HashHelper
{
    private static readonly int FnvOffsetBasis = (-2128831035);
    internal static uint Fnv1a(string c)
    {
        uint a = default;
        if (c != null)
        {
            a = (uint)FnvOffsetBasis;
            for (int i = 0; i < c.Length; i++)
            {
                a = (c[i] ^ a) * 16777619u;
            }
        }
        return a;
    }
}
