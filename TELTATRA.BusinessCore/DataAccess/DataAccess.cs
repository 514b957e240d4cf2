using System;
using System.Collections.Generic;
using System.Configuration;
using System.Linq;

namespace TELTATRA.BusinessCore.DataAccess
{
    /// <summary>
    /// Finds the DAL of a business type: the type named &lt;BusinessType&gt;Dal in the assembly of the
    /// module's DAL factory.
    /// </summary>
    public abstract class DalFactoryBase
    {
        /// <summary>
        /// The assembly-qualified name of the module's DAL factory, from the appSetting
        /// DalFactoryType unless set.
        /// </summary>
        public static string DalFactoryType { get; set; } = ConfigurationManager.AppSettings["DalFactoryType"];

        public static object GetDal(Type businessType, string dalFactoryType = null) => GetDal(businessType.Name, dalFactoryType);

        public static object GetDal(string businessTypeName, string dalFactoryType = null)
        {
            var factory = Type.GetType(dalFactoryType ?? DalFactoryType, true);
            var dal = factory.Assembly.GetTypes().FirstOrDefault(t => t.Name == businessTypeName + "Dal" && !t.IsAbstract)
                      ?? throw new InvalidOperationException($"No DAL for {businessTypeName} in {factory.Assembly.GetName().Name}.");
            return Activator.CreateInstance(dal);
        }
    }

    /// <summary>
    /// The base of a module's DAL factory.
    /// </summary>
    public abstract class DalFactoryBase<T> : DalFactoryBase where T : DalFactoryBase<T>, new()
    {
    }

    /// <summary>
    /// The DAL of one business object. Fetch answers the stored record, whose properties load the
    /// object's properties of the same name; Insert and Update store the object and load back its
    /// Id, dates and Version.
    /// </summary>
    public interface IEditDal<in T>
    {
        object Fetch(Guid id);

        void Insert(T obj);

        void Update(T obj);

        void Delete(Guid id);
    }

    /// <summary>
    /// The DAL of a list: its records, all, by id, by criteria or by parent, and their count.
    /// </summary>
    public interface IListDal
    {
        IEnumerable<object> FetchAll();

        IEnumerable<object> Search(IEnumerable<Guid> ids);

        IEnumerable<object> Search(SearchCriteria.SearchCriteria criteria);

        IEnumerable<object> FetchChildren(Guid parentId);

        int RecordCount();
    }

    /// <summary>
    /// Clears the data of a module.
    /// </summary>
    public interface IDataLayerProxy
    {
        bool SoftClear();

        void UndoClear();

        bool Clear();
    }

    /// <summary>
    /// The managed property values of a business object by name, through which DALs map it.
    /// </summary>
    public interface IManagedValues
    {
        IEnumerable<string> PropertyNames { get; }

        object GetValue(string name);

        /// <summary>
        /// Sets a value as stored: the object does not become dirty.
        /// </summary>
        void LoadValue(string name, object value);
    }
}
