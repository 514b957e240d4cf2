// Stands in for CSLA .NET (assembly Csla), which is not served here: written from its callers in this repository.
using System;
using System.Linq;
using System.Reflection;
using System.Runtime.ExceptionServices;
using System.Threading.Tasks;
using Csla.Core;
using Csla.DataPortalClient;
using Csla.Server;

namespace Csla
{
    /// <summary>
    /// Creates, fetches, saves, deletes and executes business objects through a proxy: in-process
    /// (<see cref="LocalProxy"/>) unless <see cref="ProxyFactory"/> names another one, such as a remote proxy.
    /// A null criteria calls the parameterless DataPortal_XYZ method. A failure is thrown as a
    /// <see cref="DataPortalException"/> whose InnerException is the original error.
    /// </summary>
    public static class DataPortal
    {
        /// <summary>Makes the proxy for each call; null means the local data portal.</summary>
        public static Func<IDataPortalProxy> ProxyFactory { get; set; }

        #region Root objects

        public static Task<T> CreateAsync<T>(object criteria = null) => Call<T>(proxy => proxy.Create(typeof(T), criteria));

        public static Task<T> FetchAsync<T>(object criteria = null) => Call<T>(proxy => proxy.Fetch(typeof(T), criteria));

        /// <summary>Inserts, updates or deletes the object as its state says; returns the saved object.</summary>
        public static Task<T> UpdateAsync<T>(T obj) => Call<T>(proxy => proxy.Update(obj));

        public static Task DeleteAsync<T>(object criteria) => Call<object>(proxy => proxy.Delete(typeof(T), criteria));

        public static Task<T> ExecuteAsync<T>(T command) => UpdateAsync(command);

        public static T Create<T>(object criteria = null) => Wait(() => CreateAsync<T>(criteria));

        public static T Fetch<T>(object criteria = null) => Wait(() => FetchAsync<T>(criteria));

        public static T Update<T>(T obj) => Wait(() => UpdateAsync(obj));

        public static void Delete<T>(object criteria) => Wait(() => Call<object>(proxy => proxy.Delete(typeof(T), criteria)));

        public static T Execute<T>(T command) => Update(command);

        private static async Task<T> Call<T>(Func<IDataPortalProxy, Task<DataPortalResult>> call)
        {
            var result = await call(ProxyFactory?.Invoke() ?? new LocalProxy()).ConfigureAwait(false);
            if (result.Error != null) throw new DataPortalException(result.Error.Message, result.Error, result);
            return (T)result.ReturnObject;
        }

        // Off the caller's thread, so that async DataPortal_XYZ methods can not deadlock on a UI context.
        private static T Wait<T>(Func<Task<T>> call) => Task.Run(call).GetAwaiter().GetResult();

        #endregion Root objects

        #region Child objects

        /// <summary>Creates a child object or list through its Child_Create(parameters), if it has one.</summary>
        public static T CreateChild<T>(params object[] parameters)
        {
            var child = NewChild<T>();
            Invoke(child, "Child_Create", parameters, parameters.Length == 0);
            (child as BusinessBase)?.BusinessRules.CheckRules();
            return child;
        }

        /// <summary>Creates a child object or list and loads it through its Child_Fetch(parameters).</summary>
        public static T FetchChild<T>(params object[] parameters)
        {
            var child = NewChild<T>();
            Invoke(child, "Child_Fetch", parameters);
            (child as BusinessBase)?.MarkOld();
            return child;
        }

        /// <summary>
        /// Saves a child: Child_DeleteSelf when deleted (and saved before), Child_Insert when new,
        /// Child_Update when dirty; a list saves its items. The parameters go to those methods.
        /// </summary>
        public static void UpdateChild(object child, params object[] parameters)
        {
            switch (child)
            {
                case BusinessBase item when item.IsDeleted:
                    if (!item.IsNew) Invoke(item, "Child_DeleteSelf", parameters);
                    item.MarkNew();
                    break;
                case BusinessBase item when item.IsNew || item.IsDirty:
                    Invoke(item, item.IsNew ? "Child_Insert" : "Child_Update", parameters);
                    item.MarkOld();
                    break;
                case IEditableCollection list when list.IsDirty:
                    list.UpdateChildren(parameters);
                    break;
            }
        }

        private static T NewChild<T>()
        {
            var child = (T)Activator.CreateInstance(typeof(T), true);
            (child as BusinessBase)?.MarkAsChild();
            (child as IEditableCollection)?.MarkAsChild();
            return child;
        }

        private static void Invoke(object target, string method, object[] parameters, bool optional = false) =>
            (MethodCaller.Call(target, method, parameters, optional) as Task)?.GetAwaiter().GetResult();

        #endregion Child objects
    }

    /// <summary>
    /// Finds a DataPortal_XYZ or Child_XYZ method of any accessibility on the object's type or its bases,
    /// whose parameters take the given arguments.
    /// </summary>
    internal static class MethodCaller
    {
        /// <summary>Calls the method and returns what it returns (a Task for async methods).</summary>
        public static object Call(object target, string name, object[] args, bool optional = false)
        {
            const BindingFlags flags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;
            for (var type = target.GetType(); type != null; type = type.BaseType)
            {
                var method = type.GetMethods(flags).FirstOrDefault(m => m.Name == name && Accepts(m.GetParameters(), args));
                if (method == null) continue;
                try
                {
                    return method.Invoke(target, args);
                }
                catch (TargetInvocationException ex)
                {
                    ExceptionDispatchInfo.Capture(ex.InnerException).Throw();
                    throw;
                }
            }

            if (optional) return null;
            throw new NotSupportedException($"{target.GetType().Name}.{name}({string.Join(", ", args.Select(a => a?.GetType().Name ?? "null"))}) is not implemented.");
        }

        /// <summary>Calls the method and waits for it when it is async.</summary>
        public static async Task CallAsync(object target, string name, object[] args, bool optional = false)
        {
            if (Call(target, name, args, optional) is Task task) await task.ConfigureAwait(false);
        }

        private static bool Accepts(ParameterInfo[] parameters, object[] args) =>
            parameters.Length == args.Length && parameters.Zip(args, (p, a) => a == null
                ? !p.ParameterType.IsValueType || Nullable.GetUnderlyingType(p.ParameterType) != null
                : p.ParameterType.IsInstanceOfType(a)).All(ok => ok);
    }
}
