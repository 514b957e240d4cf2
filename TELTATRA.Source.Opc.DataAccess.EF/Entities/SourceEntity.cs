/*
 * Maps an OPC server connection: name and description, required server address, authentication and
 * credentials, endpoint selection, machine, UA and local flags, heartbeat settings, write
 * interval, and the message-security and quality options in the ConnectInfo region.
 */
using System.ComponentModel;
using System.ComponentModel.DataAnnotations;
using TELTATRA.DataCore.EF;
using TELTATRA.Source.Opc.Business.Enumerations;

namespace TELTATRA.Source.Opc.DataAccess.EF.Entities
{
    public class SourceEntity : Win911EntityBase
    {
        [StringLength(4000)]
        public string Name { get; set; }

        [StringLength(4000)]
        public string Description { get; set; }

        /// <summary>
        /// Required with StringLength makes this a non-null column, and validation rejects null or
        /// empty strings.
        /// </summary>
        [Required, StringLength(4000)]
        public string ServerAddress { get; set; }

        /// <summary>
        /// Enum properties such as this and EndpointSelectionPolicy are stored as their underlying
        /// integers, so renumbering enum members changes the meaning of stored rows.
        /// </summary>
        public AuthenticationTypes Authentication { get; set; }

        [StringLength(4000)]
        public string Username { get; set; }

        [StringLength(4000)]
        public string Password { get; set; }

        [StringLength(4000)]
        public string FileName { get; set; }

        public EndpointSelectionPolicyTypes EndpointSelectionPolicy { get; set; }

        [StringLength(4000)]
        public string Machine { get; set; }

        public bool IsUAServer { get; set; }

        public bool IsLocalServer { get; set; }

        public bool EnableHeartbeat { get; set; }

        [StringLength(4000)]
        public string HeartbeatItemName { get; set; }

        /// <summary>
        /// As with any DefaultValue attribute, 1 is metadata only; a new instance still starts with
        /// WriteInterval 0 unless it is set.
        /// </summary>
        [DefaultValue(1)]
        public int WriteInterval { get; set; }

        
        #region ConnectInfo

        // === Message security settings ===

        public bool MessageSecurityPreference { get; set; }

        /// <summary>
        /// Odrzucaj przestarzałe protokoły bezpieczeństwa.
        /// </summary>
        public bool RejectObsoleteSecurityPolicies { get; set; }

        /// <summary>
        /// Wymagaj uwierzytelnienia.
        /// </summary>
        public bool RequireAuthentication { get; set; }

        /// <summary>
        /// Wymagaj poufności.
        /// </summary>
        public bool RequireConfidentiality { get; set; }

        /// <summary>
        /// Wymagaj integralności.
        /// </summary>
        public bool RequireIntegrity { get; set; }
        public bool OnlyGoodQuality { get; set; }


        #endregion


    }
}
