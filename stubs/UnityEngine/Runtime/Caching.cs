// Stand-in for Unity's Caching, StackTraceUtility and UnityException (UnityEngine): the cache is always ready and holds nothing.
using System;

namespace UnityEngine
{
    public static class Caching
    {
        public static bool ready
        {
            get { return true; }
        }
    }

    public static class StackTraceUtility
    {
        public static string ExtractStackTrace()
        {
            return Environment.StackTrace;
        }
    }

    public class UnityException : Exception
    {
        public UnityException() : base("A Unity Runtime error occurred!")
        {
        }

        public UnityException(string message) : base(message)
        {
        }
    }
}
