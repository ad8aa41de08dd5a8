using System;

namespace HTTP
{
    /// <summary>
    /// Exception raised for HTTP errors.
    /// </summary>
    public class HTTPException : Exception
    {
        /// <summary>
        /// Carries only a message, with no status code or response attached.
        /// </summary>
        public HTTPException(string message) : base(message) { }
    }
}
