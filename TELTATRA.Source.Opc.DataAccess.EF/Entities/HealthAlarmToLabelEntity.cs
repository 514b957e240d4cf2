/*
 * Link row pairing one health alarm Guid with one label Guid; both indexes are non-unique, so the
 * schema allows duplicate pairs.
 */
using System;
using System.ComponentModel.DataAnnotations.Schema;
using TELTATRA.DataCore.EF;

namespace TELTATRA.Source.Opc.DataAccess.EF.Entities
{
    public class HealthAlarmToLabelEntity : Win911EntityBase
    {
        [Index]
        public Guid HealthAlarmId { get; set; }

        [Index]
        public Guid LabelId { get; set; }
    }
}
