using System;
using System.Runtime.Serialization;

#region ObfuscationFailureException

    /// <summary> Exception class thrown when an operation fails.</summary>
    [Serializable]
    class ObfuscationFailureException : Exception
    {
        /// <summary> Constructor for a new ObfuscationFailureException Exception.</summary>
        /// <param name="message">The message the Exception.</param>
        /// <param name="innerException">The inner exception of this Exception.</param>
        public ObfuscationFailureException(string message, Exception innerException)
            : base(message, innerException)
        {
        }

        /// <summary> Constructor for a new ObfuscationFailureException Exception.</summary>
        /// <param name="message">The message the Exception.</param>
        public ObfuscationFailureException(string message)
            : base(message)
        {
        }

        /// <summary> Contructor for serializing this Exception.</summary>
        /// <param name="info">Holds the serialized data.</param>
        /// <param name="context">Describes the source and destination of the serialized streams.</param>
        protected ObfuscationFailureException(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
        }
    }

#endregion ObfuscationFailureException
