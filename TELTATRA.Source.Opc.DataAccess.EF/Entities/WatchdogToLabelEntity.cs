/*
 * Link row pairing a watchdog Guid with a label Guid, both indexed without uniqueness, so
 * duplicate pairs are possible.
 */
using System;
using System.ComponentModel.DataAnnotations.Schema;
using TELTATRA.DataCore.EF;

namespace TELTATRA.Source.Opc.DataAccess.EF.Entities
{
    public class WatchdogToLabelEntity : Win911EntityBase
    {
        [Index]
        public Guid WatchdogId { get; set; }

        [Index]
        public Guid LabelId { get; set; }
    }
}
