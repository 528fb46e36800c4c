/*
 * Debug logging hooks whose calls, argument evaluation included, are omitted unless DEBUG is
 * defined, plus an exception type that marks its message as a debug exception.
 */
using System;
using System.Diagnostics;

namespace Galrinia.Utilities
{
    public class AppDiagnostic
    {
        [Conditional("DEBUG")]
        public static void Log(String message)
        {
        }

        [Conditional("DEBUG")]
        public static void LogException(System.Exception e)
        {
        }

        [Conditional("DEBUG")]
        public static void LogUnhandledException(System.Exception e)
        {
        }

        /// <summary>
        /// This nested type hides System.Exception inside the class, so the methods above name
        /// System.Exception fully.
        /// </summary>
        public class Exception : System.Exception
        {
            const string _debugException = "[[DEBUG EXCEPTION]] ";

            public Exception(String message)
                : base(_debugException + message)
            {
            }
        }
    }
}
