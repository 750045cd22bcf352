/*
 * Base result whose Describe returns an error text unless a subclass overrides it.
 */
namespace RalleTra
{
    internal class Result
    {
        public virtual string Describe() { return "Error: no Describe() method defined."; }
    }
}
