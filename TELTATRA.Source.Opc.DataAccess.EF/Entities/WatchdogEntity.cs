/*
 * Maps a watchdog under an indexed ParentId that watches an optional ItemId string, with active,
 * inactive and general descriptions and an indexed notification policy.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using TELTATRA.DataCore.EF;

namespace TELTATRA.Source.Opc.DataAccess.EF.Entities
{
    public class WatchdogEntity : Win911EntityBase
    {
        [Required, StringLength(4000)]
        public string Name { get; set; }

        [Index]
        public Guid ParentId { get; set; }

        [StringLength(4000)]
        public string ItemId { get; set; }

        /// <summary>
        /// Validation accepts 5 through 900 inclusive, so the int default of 0 fails unless a
        /// timeout is set; Severity below allows 0 through 1000.
        /// </summary>
        [Range(5, 900)]
        public int Timeout { get; set; }

        [Index]
        public Guid NotificationPolicyId { get; set; }

        [StringLength(4000)]
        public string ActiveDescription { get; set; }

        [StringLength(4000)]
        public string InactiveDescription { get; set; }

        [StringLength(4000)]
        public string Description { get; set; }

        [Range(0, 1000)]
        public int Severity { get; set; }
    }
}
