class FlagResult : RalleTra.Result
{
    public uint Value;
    public bool Flag;

    public override string Describe()
    {
        return string.Format("ValueUInt={0}   ValueBool={1}", Value, Flag);
    }
}
