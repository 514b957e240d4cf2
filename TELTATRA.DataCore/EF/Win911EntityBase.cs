using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace TELTATRA.DataCore.EF
{
    /// <summary>
    /// The columns every stored record has: its id, given by the business object (never by the
    /// database), the dates it was created and last changed, and its version, counted up on every update.
    /// </summary>
    public abstract class Win911EntityBase
    {
        [Key, DatabaseGenerated(DatabaseGeneratedOption.None)]
        public Guid Id { get; set; }

        public DateTime CreatedDate { get; set; }

        public DateTime LastModifiedDate { get; set; }

        public int Version { get; set; }
    }

    /// <summary>
    /// A record that belongs to another one: ParentId is the id of its parent record.
    /// </summary>
    public abstract class Win911ChildEntityBase : Win911EntityBase
    {
        [Index]
        public Guid ParentId { get; set; }
    }
}
