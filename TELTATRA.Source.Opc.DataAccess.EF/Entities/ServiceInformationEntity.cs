/*
 * Maps a service entry under an indexed ParentId Guid, storing a contract name of up to 100
 * characters and a location of up to 500.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using TELTATRA.DataCore.EF;

namespace TELTATRA.Source.Opc.DataAccess.EF.Entities
{
    public class ServiceInformationEntity : Win911EntityBase
    {
        [Index]
        public Guid ParentId { get; set; }

        [StringLength(100)]
        public string ContractName { get; set; }

        [StringLength(500)]
        public string Location { get; set; }
    }
}
