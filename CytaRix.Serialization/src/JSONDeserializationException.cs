/*
 * Exception for failed JSON reads that can carry, besides its message, the list of individual
 * error messages collected during the read.
 */
using System;
using System.Collections.Generic;

namespace CytaRix.Serialization
{
    public class JSONDeserializationException : Exception
    {
        /// <summary>
        /// Stays null when the exception is built by a constructor that takes no error list.
        /// </summary>
        public List<string> DeserializationErrors { get; set; }
        public JSONDeserializationException() : base() { }
        public JSONDeserializationException(string message) : base(message) { }
        public JSONDeserializationException(string message, List<string> deserializationErrors) : base(message)
        {
            DeserializationErrors = deserializationErrors;
        }
        public JSONDeserializationException(string message, Exception inner) : base(message, inner) { }
        public JSONDeserializationException(string message, Exception inner,List<string> deserializationErrors) : base(message, inner)
        {
            DeserializationErrors = deserializationErrors;
        }
    }
}
