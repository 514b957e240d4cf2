/*
 * A CSLA command that counts the records behind a list type. ExecuteAsync puts the type name and
 * the DAL factory name on a new command and sends it through the data portal. DataPortal_Execute,
 * run where the portal executes, looks up the DAL by those two names and stores its record count,
 * which callers read from TotalRecordCount of the returned command.
 */
using System;
using System.Threading.Tasks;
using Csla;
using TELTATRA.BusinessCore.Business;
using TELTATRA.BusinessCore.DataAccess;
using TELTATRA.BusinessCore.MessageData;

namespace TELTATRA.BusinessCore.Commands
{
    /// <summary>
    /// Counts the stored records of a list type through its DAL.
    /// </summary>
    [Serializable]
    public class GetBusinessObjectTotalCountCommand : CommandBase<GetBusinessObjectTotalCountCommand>
    {
        public static readonly PropertyInfo<string> TypeNameProperty = RegisterProperty<string>(c => c.TypeName);
        public static readonly PropertyInfo<string> DalFactoryTypeProperty = RegisterProperty<string>(c => c.DalFactoryType);
        public static readonly PropertyInfo<int> TotalRecordCountProperty = RegisterProperty<int>(c => c.TotalRecordCount);

        public string TypeName => ReadProperty(TypeNameProperty);

        public string DalFactoryType => ReadProperty(DalFactoryTypeProperty);

        public int TotalRecordCount => ReadProperty(TotalRecordCountProperty);

        /// <summary>
        /// Counts the records of the list type named typeName, with the DAL factory named, in the
        /// given system.
        /// </summary>
        public static Task<GenericResult<GetBusinessObjectTotalCountCommand>> ExecuteAsync(string typeName, string dalFactoryType, bool runInBackground, string systemName)
        {
            var command = new GetBusinessObjectTotalCountCommand();
            command.LoadProperty(TypeNameProperty, typeName);
            command.LoadProperty(DalFactoryTypeProperty, dalFactoryType);
            // With a remote portal the command comes back as a new instance, so the count is on
            // the returned object and not on the local command.
            return Portal.TryAsync(() => DataPortal.ExecuteAsync(command));
        }

        protected void DataPortal_Execute()
        {
            // GetDal's result must implement IListDal; otherwise the cast throws
            // InvalidCastException and the command fails.
            LoadProperty(TotalRecordCountProperty, ((IListDal)DalFactoryBase.GetDal(TypeName, DalFactoryType)).RecordCount());
        }
    }
}
