// ReSharper disable All

using System;

namespace TELTATRA.Source.Opc.UI.WPF.Annotations
{
    /// <summary>
    /// Specify what is considered to be used implicitly when marked with <see cref="ImplicitUseKindFlags"/>.
    /// </summary>
    [Flags]
    public enum ImplicitUseTargetFlags
    {
        /// <summary>
        /// Default equals Itself, value 1. WithMembers is 1 | 2 = 3, and WithInheritors (4) is in
        /// neither.
        /// </summary>
        Default = Itself,
        Itself = 1,

        /// <summary>
        /// Members of entity marked with attribute are considered used.
        /// </summary>
        Members = 2,

        /// <summary> Inherited entities are considered used. </summary>
        WithInheritors = 4,

        /// <summary>Entity marked with attribute and all its members considered used.</summary>
        WithMembers = Itself | Members
    }
}
