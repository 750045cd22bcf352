/*
 * Defines CalibrationException, an Exception subclass whose three constructors only forward to the
 * base.
 */
using System;

internal class CalibrationException : Exception
{
    public CalibrationException()
    {
    }

    public CalibrationException(string message)
        : base(message)
    {
    }

    public CalibrationException(string message, Exception inner)
        : base(message, inner)
    {
    }
}
