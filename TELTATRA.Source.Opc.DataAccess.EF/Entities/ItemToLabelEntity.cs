/*
 * Link row pairing an item Guid with a label Guid; both columns carry non-unique indexes for
 * lookups from either side.
 */
using System;
using System.ComponentModel.DataAnnotations.Schema;
using TELTATRA.DataCore.EF;

namespace TELTATRA.Source.Opc.DataAccess.EF.Entities
{
    public class ItemToLabelEntity : Win911EntityBase
    {
        [Index]
        public Guid ItemId { get; set; }

        [Index]
        public Guid LabelId { get; set; }
    }
}
