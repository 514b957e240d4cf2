// Stands in for CSLA .NET (assembly Csla), which is not served here: written from its callers in this repository.
using System;
using System.Runtime.Serialization;

namespace Csla.Server.Hosts.WcfChannel
{
    // These carry values in object-typed members. Mono's NetDataContractSerializer can not read back a
    // value written for an object-typed field, but it can one written through ISerializable (any type,
    // boxed primitives included); so they are ISerializable.

    /// <summary>
    /// A create or delete request: the object's type (assembly-qualified name) and the criteria (null for none).
    /// </summary>
    [Serializable]
    public class CriteriaRequest : ISerializable
    {
        public CriteriaRequest(Type objectType, object criteria)
        {
            ObjectType = objectType.AssemblyQualifiedName;
            Criteria = criteria;
        }

        protected CriteriaRequest(SerializationInfo info, StreamingContext context)
        {
            ObjectType = info.GetString(nameof(ObjectType));
            Criteria = info.GetValue(nameof(Criteria), typeof(object));
        }

        public string ObjectType { get; }

        public object Criteria { get; }

        public void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            info.AddValue(nameof(ObjectType), ObjectType);
            info.AddValue(nameof(Criteria), Criteria, typeof(object));
        }
    }

    /// <summary>A fetch request.</summary>
    [Serializable]
    public class FetchRequest : CriteriaRequest
    {
        public FetchRequest(Type objectType, object criteria) : base(objectType, criteria) { }

        protected FetchRequest(SerializationInfo info, StreamingContext context) : base(info, context) { }
    }

    /// <summary>A save or execute request carrying the object itself.</summary>
    [Serializable]
    public class UpdateRequest : ISerializable
    {
        public UpdateRequest(object obj) => Object = obj;

        protected UpdateRequest(SerializationInfo info, StreamingContext context) => Object = info.GetValue(nameof(Object), typeof(object));

        public object Object { get; }

        public void GetObjectData(SerializationInfo info, StreamingContext context) => info.AddValue(nameof(Object), Object, typeof(object));
    }

    /// <summary>The answer of the WCF portal: a <see cref="DataPortalResult"/> (or an exception).</summary>
    [Serializable]
    public class WcfResponse : ISerializable
    {
        public WcfResponse(object result) => Result = result;

        protected WcfResponse(SerializationInfo info, StreamingContext context) => Result = info.GetValue(nameof(Result), typeof(object));

        public object Result { get; }

        public void GetObjectData(SerializationInfo info, StreamingContext context) => info.AddValue(nameof(Result), Result, typeof(object));
    }
}
