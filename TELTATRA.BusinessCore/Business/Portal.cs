using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Csla.Core;
using TELTATRA.BusinessCore.DataAccess;
using TELTATRA.BusinessCore.Helpers;
using TELTATRA.BusinessCore.MessageData;

namespace TELTATRA.BusinessCore.Business
{
    /// <summary>
    /// Runs data-portal calls for the business bases and maps stored records to business objects.
    /// </summary>
    internal static class Portal
    {
        /// <summary>
        /// The call's result, or its failure with the innermost message.
        /// </summary>
        public static async Task<GenericResult<T>> TryAsync<T>(Func<Task<T>> call)
        {
            try
            {
                return new GenericResult<T>(await call());
            }
            catch (Exception ex)
            {
                var inner = ex;
                while (inner.InnerException != null)
                {
                    inner = inner.InnerException;
                }

                Logger.LogException(ex, LogType.Warning, message: inner.Message);
                return new GenericResult<T>(inner);
            }
        }

        public static TDal Dal<TDal>(Type businessType) => (TDal)DalFactoryBase.GetDal(businessType);

        /// <summary>
        /// Loads every property of the object whose name a public property of the record shares.
        /// </summary>
        public static void Load(IManagedValues target, object record)
        {
            var names = new HashSet<string>(target.PropertyNames);
            foreach (var property in record.GetType().GetProperties().Where(p => names.Contains(p.Name) && p.GetIndexParameters().Length == 0))
            {
                target.LoadValue(property.Name, property.GetValue(record));
            }
        }

        public static IEnumerable<string> Names(Type type) => PropertyInfoManager.GetRegisteredProperties(type).Select(p => p.Name);

        public static IPropertyInfo Find(Type type, string name) =>
            PropertyInfoManager.GetRegisteredProperties(type).FirstOrDefault(p => p.Name == name) ?? throw new ArgumentException($"{type.Name} has no property {name}.");
    }
}
