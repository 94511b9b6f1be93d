/*
 * Exception type with the three standard constructors, each passing its arguments straight to
 * Exception.
 */
using System;

namespace NormeDor.Models
{
    public class TaskException : Exception
    {
        public TaskException() { }
        public TaskException(string message) : base(message) { }
        public TaskException(string message, Exception inner) : base(message, inner) { }
    }
}
