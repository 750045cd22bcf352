/*
 * Turns a result object into its text description.
 */
using System;

static class ResultFormatter {
    public static string DescribeResult(object result) {
        // Only RalleTra.Result instances are accepted; anything else, including null, throws
        // NotImplementedException.
        if (result is RalleTra.Result) return ((RalleTra.Result)result).Describe();
        throw new NotImplementedException(@"Called DescribeResult with unsupported (non-derived class) object.");
    }
}
