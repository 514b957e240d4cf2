// Stands in for CSLA .NET (assembly Csla), which is not served here: written from its callers in this repository.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using Csla.Core;

namespace Csla
{
    /// <summary>
    /// Describes one managed property of a business object; registered once per type in a static field.
    /// </summary>
    [Serializable]
    public class PropertyInfo<T> : IPropertyInfo, IFieldLoader
    {
        public PropertyInfo(string name, string friendlyName = null, T defaultValue = default)
        {
            Name = name;
            FriendlyName = friendlyName ?? name;
            // An unset string reads as an empty string, as the callers expect.
            DefaultValue = defaultValue == null && typeof(T) == typeof(string) ? (T)(object)string.Empty : defaultValue;
        }

        public string Name { get; }

        /// <summary>The name used in broken-rule descriptions.</summary>
        public string FriendlyName { get; }

        public Type Type => typeof(T);

        /// <summary>The value read while the property has never been loaded.</summary>
        public T DefaultValue { get; }

        object IPropertyInfo.DefaultValue => DefaultValue;

        /// <summary>Loads a value of this property's type, converting a value of another type (an enum's number, a widened number).</summary>
        void IFieldLoader.Load(FieldDataManager fields, object value)
        {
            var type = Nullable.GetUnderlyingType(typeof(T)) ?? typeof(T);
            fields.Load(this, value == null ? default : value is T typed ? typed
                : (T)(type.IsEnum ? Enum.ToObject(type, value) : Convert.ChangeType(value, type)));
        }
    }
}

namespace Csla.Core
{
    /// <summary>
    /// The untyped view of a <see cref="PropertyInfo{T}"/>.
    /// </summary>
    public interface IPropertyInfo
    {
        string Name { get; }
        string FriendlyName { get; }
        Type Type { get; }
        object DefaultValue { get; }
    }

    internal interface IFieldLoader
    {
        void Load(FieldDataManager fields, object value);
    }

    /// <summary>
    /// The managed properties registered by each business type.
    /// </summary>
    public static class PropertyInfoManager
    {
        private static readonly ConcurrentDictionary<Type, List<IPropertyInfo>> Registered = new ConcurrentDictionary<Type, List<IPropertyInfo>>();

        internal static PropertyInfo<P> Register<P>(Type owner, PropertyInfo<P> property)
        {
            var list = Registered.GetOrAdd(owner, _ => new List<IPropertyInfo>());
            lock (list)
                list.Add(property);
            return property;
        }

        /// <summary>The properties that the type registered, its base types' included.</summary>
        public static IReadOnlyList<IPropertyInfo> GetRegisteredProperties(Type type)
        {
            var types = new List<Type>();
            for (var t = type; t != null; t = t.BaseType)
                types.Add(t);
            // A generic base registers its properties under the derived type when its own statics run.
            types.ForEach(t => RuntimeHelpers.RunClassConstructor(t.TypeHandle));
            var result = new List<IPropertyInfo>();
            foreach (var t in types)
                if (Registered.TryGetValue(t, out var list))
                    lock (list)
                        result.AddRange(list.Where(p => result.All(r => r.Name != p.Name)));
            return result;
        }
    }
}
