/*
 * Thrown by CalculateOnPaths when a whole pass over pending nodes fixes none.
 */
using System;

namespace ZalriTra.KzdLib.Foundation
{
    public class InfinityLoopException : Exception
    {
        public InfinityLoopException(string message = null, Exception innerException = null) : base(message, innerException)
        {

        }
    }
}
