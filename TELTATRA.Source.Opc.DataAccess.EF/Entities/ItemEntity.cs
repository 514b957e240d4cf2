/*
 * Maps a monitored item as a child entity: display name, required indexed ItemId string, alarm
 * type, bit-pick settings, notification policy, units, alarm delay and deadband.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using TELTATRA.DataCore.EF;
using TELTATRA.Source.Opc.Business.Enumerations;

namespace TELTATRA.Source.Opc.DataAccess.EF.Entities
{
    public class ItemEntity : Win911ChildEntityBase
    {
        [Required, StringLength(4000)]
        public string Name { get; set; }

        /// <summary>
        /// This ItemId is a string, while ItemToLabelEntity.ItemId is a Guid, so the two same-named
        /// columns hold different values.
        /// </summary>
        [Required, Index, StringLength(4000)]
        public string ItemId { get; set; }

        public AlarmType Type { get; set; }

        public BitPickOption BitPick { get; set; }

        public int BitIndex { get; set; }

        public Guid NotificationPolicyId { get; set; }

        [StringLength(4000)]
        public string Description { get; set; }

        [StringLength(4000)]
        public string Units { get; set; }

        public TimeSpan AlarmDelay { get; set; }

        public double DeadbandValue { get; set; }

        public DeadbandOption DeadbandOption { get; set; }
    }
}
