class IntPairResult : RalleTra.Result
{
    public uint Index;
    public int Offset;

    public override string Describe()
    {
        return string.Format("ValueUInt={0}   ValueBool={1}", Index, Offset);
    }
}
