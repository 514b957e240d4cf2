/*
 * Carries one browsed item's identifier, name, data type and path as a data contract, so each of
 * the four properties is serialized across the service boundary.
 */
using System.Runtime.Serialization;

namespace TELTATRA.Source.Opc.Runtime.Services.Dto
{
    [DataContract]
    public class BrowseItemDto
    {
        [DataMember]
        public string ItemId { get; set; }

        [DataMember]
        public string Name { get; set; }

        [DataMember]
        public string DataType { get; set; }
        
        [DataMember]
        public string Path { get; set; }
    }
}
