using System;
using System.Runtime.Serialization;

namespace TELTATRA.BusinessCore.MessageData
{
    /// <summary>
    /// The outcome of an operation: whether it succeeded and, when it failed, why.
    /// </summary>
    [DataContract]
    public class GenericResult
    {
        public GenericResult()
        {
        }

        public GenericResult(bool succeeded)
        {
            Succeeded = succeeded;
        }

        /// <summary>
        /// A failed result that carries the error text.
        /// </summary>
        public GenericResult(string error)
        {
            Error = error;
        }

        /// <summary>
        /// A failed result that carries the exception's message.
        /// </summary>
        public GenericResult(Exception exception) : this(exception?.Message)
        {
        }

        [DataMember]
        public bool Succeeded { get; set; }

        [DataMember]
        public string Error { get; set; }
    }

    /// <summary>
    /// A result that carries a value when it succeeded.
    /// </summary>
    [DataContract]
    public class GenericResult<T> : GenericResult
    {
        public GenericResult()
        {
        }

        public GenericResult(T result) : base(true)
        {
            Result = result;
        }

        public GenericResult(bool succeeded, string error) : base(succeeded)
        {
            Error = error;
        }

        public GenericResult(Exception exception) : base(exception)
        {
        }

        /// <summary>
        /// Copies the status and error of another result.
        /// </summary>
        public GenericResult(GenericResult other) : this(other.Succeeded, other.Error)
        {
        }

        [DataMember]
        public T Result { get; set; }

        /// <summary>
        /// The result when the operation succeeded, otherwise the default.
        /// </summary>
        public T ValidResult => Succeeded ? Result : default;
    }
}
