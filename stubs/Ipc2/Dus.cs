// Replaces the maker's IPC runtime (Ixvera.Proglibs.Dus): not to be had, so this small working
// replacement has only the members the interface code calls.
using System;

namespace Ixvera.Proglibs.Dus
{
    /// <summary>
    /// Diagnostics: a failed assertion or a fatal error throws with the message it was given.
    /// </summary>
    public static class Dus
    {
        public static void Assert(bool condition, string message)
        {
            if (!condition)
            {
                throw new InvalidOperationException(message);
            }
        }

        /// <summary>
        /// The category, file, line and function only say where the call stands in the source.
        /// </summary>
        public static void Assert(bool condition, string message, string category, string file, int line, string function)
        {
            Assert(condition, message);
        }

        public static void Fatal(string message)
        {
            throw new InvalidOperationException(message);
        }

        public static void Fatal(string message, string category, string file, int line, string function)
        {
            Fatal(message);
        }
    }
}
