class LevelResult : RalleTra.Result
{
    public uint Index;
    public double Level;

    public override string Describe()
    {
        return string.Format("ValueUInt={0}   ValueBool={1}", Index, Level);
    }
}
