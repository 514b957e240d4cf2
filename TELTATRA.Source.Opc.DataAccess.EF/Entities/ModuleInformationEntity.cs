/*
 * Stores a module's descriptive strings, system, subsystem, type, version, group type and friendly
 * name, each with its own length limit, e.g. ModuleVersion at most 15 characters and
 * ModuleFriendlyName at most 512.
 */
using System.ComponentModel.DataAnnotations;
using TELTATRA.DataCore.EF;

namespace TELTATRA.Source.Opc.DataAccess.EF.Entities
{
    public class ModuleInformationEntity : Win911EntityBase
    {
        [StringLength(20)]
        public string System { get; set; }

        [StringLength(100)]
        public string SubSystem { get; set; }

        [StringLength(50)]
        public string Type { get; set; }

        [StringLength(15)]
        public string ModuleVersion { get; set; }

        [StringLength(100)]
        public string ModuleGroupType { get; set; }

        [StringLength(512)]
        public string ModuleFriendlyName { get; set; }
    }
}
