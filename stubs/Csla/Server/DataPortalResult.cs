// Stands in for CSLA .NET (assembly Csla), which is not served here: written from its callers in this repository.
using System;
using System.Runtime.Serialization;

namespace Csla.Server
{
    /// <summary>
    /// What a data portal operation gave back: the object, or the error it failed with.
    /// ISerializable for the reason given in WcfChannel's messages.
    /// </summary>
    [Serializable]
    public class DataPortalResult : ISerializable
    {
        public DataPortalResult(object returnObject, Exception error = null)
        {
            ReturnObject = returnObject;
            Error = error;
        }

        protected DataPortalResult(SerializationInfo info, StreamingContext context)
        {
            ReturnObject = info.GetValue(nameof(ReturnObject), typeof(object));
            Error = (Exception)info.GetValue(nameof(Error), typeof(Exception));
        }

        public object ReturnObject { get; }

        public Exception Error { get; }

        public void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            info.AddValue(nameof(ReturnObject), ReturnObject, typeof(object));
            info.AddValue(nameof(Error), Error, typeof(Exception));
        }
    }

    /// <summary>
    /// A data portal operation failed; InnerException is the original error.
    /// </summary>
    [Serializable]
    public class DataPortalException : Exception
    {
        public DataPortalException(string message, Exception ex, DataPortalResult result) : base(message, ex) => Result = result;

        protected DataPortalException(SerializationInfo info, StreamingContext context) : base(info, context) =>
            Result = (DataPortalResult)info.GetValue(nameof(Result), typeof(DataPortalResult));

        public DataPortalResult Result { get; }

        public override void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            base.GetObjectData(info, context);
            info.AddValue(nameof(Result), Result);
        }
    }
}
