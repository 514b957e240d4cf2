/*
 * Maps a health alarm with description, enabled flag and severity, which validation limits to 0
 * through 1000; NotificationPolicyId and ParentId are indexed for lookups by those Guids.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using TELTATRA.DataCore.EF;

namespace TELTATRA.Source.Opc.DataAccess.EF.Entities
{
    public class HealthAlarmEntity : Win911EntityBase
    {
        [StringLength(4000)]
        public string Description { get; set; }

        [Index]
        public Guid NotificationPolicyId { get; set; }

        [Index]
        public Guid ParentId { get; set; }

        [Range(0, 1000)]
        public int Severity { get; set; }

        public bool IsEnabled { get; set; }
    }
}
