/*
 * Exception types: one wraps a failure with a message, the other records a failing element's
 * index.
 */
using System;

namespace EulaFalseSon
{
    public class FieldException : Exception
    {
        public FieldException(string message, Exception innerException) : base(message, innerException) { }
    }

    public class ElementException : Exception
    {
        public int Index { get; }

        public ElementException(int index, string message) : base(message)
        {
            Index = index;
        }
    }
}
