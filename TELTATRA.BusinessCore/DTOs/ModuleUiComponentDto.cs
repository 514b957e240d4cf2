using System;
using System.Runtime.Serialization;

namespace TELTATRA.BusinessCore.DTOs
{
    /// <summary>
    /// Tells the configuration shell where a module's user interface comes from.
    /// </summary>
    [DataContract]
    public class ModuleUiComponentDto
    {
        [DataMember] public string Type { get; set; }
        [DataMember] public string RelativePath { get; set; }
        [DataMember] public Version Version { get; set; }
        [DataMember] public bool UseGuiService { get; set; }
        [DataMember] public string FileName { get; set; }
    }
}
