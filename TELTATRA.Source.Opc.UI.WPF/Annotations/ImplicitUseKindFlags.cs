// ReSharper disable All

using System;

namespace TELTATRA.Source.Opc.UI.WPF.Annotations
{
    /// <summary>
    /// Gives hints to a value of <see cref="ImplicitUseTargetFlags"/>.
    /// <example><code>
    /// [UsedImplicitly(ImplicitUseKindFlags.Access | ImplicitUseKindFlags.InstantiatedWithFixedConstructorSignature)]
    /// public class ThingyController : IThingyController { ... }
    /// </code></example>
    /// </summary>
    [Flags]
    public enum ImplicitUseKindFlags
    {
        /// <summary>
        /// Default is Access | Assign | InstantiatedWithFixedConstructorSignature, 1 | 2 | 4 = 7.
        /// InstantiatedNoFixedConstructorSignature (8) is left out. Each member is a single bit, so
        /// members combine freely.
        /// </summary>
        Default = Access | Assign | InstantiatedWithFixedConstructorSignature,

        /// <summary>
        /// Only entity marked with attribute considered used.
        /// </summary>
        Access = 1,

        /// <summary>
        /// Indicates implicit assignment to a member.
        /// </summary>
        Assign = 2,

        /// <summary>
        /// Indicates implicit instantiation of a type with fixed constructor signature.
        /// That means any unused constructor parameters won't be reported as such.
        /// </summary>
        InstantiatedWithFixedConstructorSignature = 4,

        /// <summary>
        /// Indicates implicit instantiation of a type.
        /// </summary>
        InstantiatedNoFixedConstructorSignature = 8,
    }
}
