/*
 * Maps one child alarm-details row: its type, comparison operator and condition value, active and
 * inactive texts, severity, and optional acknowledgement-sync and value-substitution settings,
 * with strings capped at 4000 characters.
 */
using System.ComponentModel;
using System.ComponentModel.DataAnnotations;
using TELTATRA.DataCore.EF;
using TELTATRA.Source.Opc.Business.Enumerations;

namespace TELTATRA.Source.Opc.DataAccess.EF.Entities
{
    public class AlarmDetailsEntity : Win911ChildEntityBase
    {
        /// <summary>
        /// Search in ItemAlarmLightViewCollectionDal treats OnHoldState and OffHoldState rows as
        /// boolean item alarms and every other type as an analog alarm.
        /// </summary>
        public AlarmDetailsType Type { get; set; }

        public bool EnableAlarm { get; set; }

        [StringLength(4000)]
        public string AlarmConditionValue { get; set; }

        public ComparisionOperator Operator { get; set; }

        [StringLength(4000)]
        public string ActiveDescription { get; set; }

        [StringLength(4000)]
        public string InactiveDescription { get; set; }

        /// <summary>
        /// DefaultValue only records 500 as metadata; an int property still starts at 0 when the
        /// entity is created in code.
        /// </summary>
        [DefaultValue(500)]
        public int Severity { get; set; }

        public bool EnableAckSync { get; set; }

        [StringLength(4000)]
        public string AckSyncReadItemId { get; set; }
        [StringLength(4000)]
        public string AckSyncWriteItemId { get; set; }
        [StringLength(4000)]
        public string AckSyncWriteAckedValue { get; set; }
        [StringLength(4000)]
        public string AckSyncReadAckedValue { get; set; }

        public bool EnableValueSubstitution { get; set; }
        [StringLength(4000)]
        public string ValueSubstitutionItemId { get; set; }
    }
}
