class CounterResult : RalleTra.Result
{
    public uint Value;

    public override string Describe()
    {
        return string.Format( "ValueUInt={0}", Value);
    }
}
