using System;
using System.ComponentModel;

namespace RalleTra
{
    /// <summary>
    /// Runs code on the thread that owns the control. The call is synchronous (Invoke), so
    /// whatever the code assigns is set when the call returns.
    /// </summary>
    public static class SynchronizeInvokeExtensions
    {
        public static void InvokeIfRequired<T>(this T obj, Action<T> action) where T : ISynchronizeInvoke
        {
            if (obj.InvokeRequired)
            {
                obj.Invoke(action, new object[] { obj });
            }
            else
            {
                action(obj);
            }
        }

        public static TResult InvokeIfRequired<T, TResult>(this T obj, Func<T, TResult> func) where T : ISynchronizeInvoke
        {
            if (obj.InvokeRequired)
            {
                return (TResult)obj.Invoke(func, new object[] { obj });
            }
            return func(obj);
        }
    }
}
