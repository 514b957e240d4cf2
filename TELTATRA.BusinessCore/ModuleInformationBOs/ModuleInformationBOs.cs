/*
 * CSLA business objects for registered modules and their service endpoints. Each class only
 * registers its properties. Fetching, saving and loading by id or by record come from the Win911
 * bases, and the collections add nothing to their list bases. ModuleInformationView offers a
 * read-only subset of the edit class's values, without SubSystem or ModuleGroupType.
 */
using System;
using Csla;
using TELTATRA.BusinessCore.Business;

namespace TELTATRA.BusinessCore.ModuleInformationBOs
{
    /// <summary>
    /// A module registered in the module's database.
    /// </summary>
    [Serializable]
    public class ModuleInformationEdit : Win911BusinessBase<ModuleInformationEdit>
    {
        /// <summary>
        /// Properties are registered once per type as static fields. CSLA keys every instance's
        /// values by these PropertyInfo objects, and the lambda gives each one its name.
        /// </summary>
        public static readonly PropertyInfo<string> SystemProperty = RegisterProperty<string>(c => c.System);
        public static readonly PropertyInfo<string> SubSystemProperty = RegisterProperty<string>(c => c.SubSystem);
        public static readonly PropertyInfo<string> TypeProperty = RegisterProperty<string>(c => c.Type);
        public static readonly PropertyInfo<string> ModuleVersionProperty = RegisterProperty<string>(c => c.ModuleVersion);
        public static readonly PropertyInfo<string> ModuleGroupTypeProperty = RegisterProperty<string>(c => c.ModuleGroupType);
        public static readonly PropertyInfo<string> ModuleFriendlyNameProperty = RegisterProperty<string>(c => c.ModuleFriendlyName);

        /// <summary>
        /// GetProperty and SetProperty go through CSLA, so a set checks authorization, runs the
        /// property's rules and marks the object dirty for the next save.
        /// </summary>
        public string System { get => GetProperty(SystemProperty); set => SetProperty(SystemProperty, value); }
        public string SubSystem { get => GetProperty(SubSystemProperty); set => SetProperty(SubSystemProperty, value); }
        public string Type { get => GetProperty(TypeProperty); set => SetProperty(TypeProperty, value); }
        public string ModuleVersion { get => GetProperty(ModuleVersionProperty); set => SetProperty(ModuleVersionProperty, value); }
        public string ModuleGroupType { get => GetProperty(ModuleGroupTypeProperty); set => SetProperty(ModuleGroupTypeProperty, value); }
        public string ModuleFriendlyName { get => GetProperty(ModuleFriendlyNameProperty); set => SetProperty(ModuleFriendlyNameProperty, value); }
    }

    /// <summary>
    /// This list gets fetching of all items, by ids, by criteria or by parent, and saving, from
    /// Win911BusinessListBase.
    /// </summary>
    [Serializable]
    public class ModuleInformationEditCollection : Win911BusinessListBase<ModuleInformationEditCollection, ModuleInformationEdit>
    {
    }

    /// <summary>
    /// A module registered in the module's database, read only.
    /// </summary>
    [Serializable]
    public class ModuleInformationView : Win911ReadOnlyBase<ModuleInformationView>
    {
        /// <summary>
        /// These fields are registered separately from the edit class's fields. They belong to
        /// ModuleInformationView and are only read through GetProperty.
        /// </summary>
        public static readonly PropertyInfo<string> SystemProperty = RegisterProperty<string>(c => c.System);
        public static readonly PropertyInfo<string> TypeProperty = RegisterProperty<string>(c => c.Type);
        public static readonly PropertyInfo<string> ModuleVersionProperty = RegisterProperty<string>(c => c.ModuleVersion);
        public static readonly PropertyInfo<string> ModuleFriendlyNameProperty = RegisterProperty<string>(c => c.ModuleFriendlyName);

        public string System => GetProperty(SystemProperty);
        public string Type => GetProperty(TypeProperty);
        public string ModuleVersion => GetProperty(ModuleVersionProperty);
        public string ModuleFriendlyName => GetProperty(ModuleFriendlyNameProperty);
    }

    /// <summary>
    /// The read-only counterpart of ModuleInformationEditCollection, fetched all at once or by ids.
    /// </summary>
    [Serializable]
    public class ModuleInformationViewCollection : Win911ReadOnlyListBase<ModuleInformationViewCollection, ModuleInformationView>
    {
    }

    /// <summary>
    /// A service endpoint of a registered module.
    /// </summary>
    [Serializable]
    public class ServiceInformationEdit : Win911BusinessBase<ServiceInformationEdit>
    {
        /// <summary>
        /// ServiceInformationEditCollection.FetchChildrenAsync(parentId) asks the list DAL for the
        /// records of the parent with that id.
        /// </summary>
        public static readonly PropertyInfo<Guid> ParentIdProperty = RegisterProperty<Guid>(c => c.ParentId);
        public static readonly PropertyInfo<string> ContractNameProperty = RegisterProperty<string>(c => c.ContractName);
        public static readonly PropertyInfo<string> LocationProperty = RegisterProperty<string>(c => c.Location);

        public Guid ParentId { get => GetProperty(ParentIdProperty); set => SetProperty(ParentIdProperty, value); }
        public string ContractName { get => GetProperty(ContractNameProperty); set => SetProperty(ContractNameProperty, value); }
        public string Location { get => GetProperty(LocationProperty); set => SetProperty(LocationProperty, value); }
    }

    /// <summary>
    /// When it is fetched by parent the list comes back marked as a child, and it is then saved
    /// through its parent.
    /// </summary>
    [Serializable]
    public class ServiceInformationEditCollection : Win911BusinessListBase<ServiceInformationEditCollection, ServiceInformationEdit>
    {
    }
}
