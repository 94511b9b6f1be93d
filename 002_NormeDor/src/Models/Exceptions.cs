/*
 * Two exception types that add nothing beyond the three standard Exception constructors, giving
 * callers distinct types to catch for REST failures and for portal session failures.
 */
using System;

namespace NormeDor.Models
{
    public class RESTException : Exception
    {
        public RESTException()
            : base() { }

        public RESTException(string message)
            : base(message) { }

        public RESTException(string message, Exception inner)
            : base(message, inner) { }
    }

    public class PortalSessionException : Exception
    {
        public PortalSessionException()
            : base() { }

        public PortalSessionException(string message)
            : base(message) { }

        public PortalSessionException(string message, Exception inner)
            : base(message, inner) { }
    }
}
