// ReSharper disable All

using System;

namespace TELTATRA.Source.Opc.UI.WPF.Annotations
{
    /// <summary>
    /// Specify how method invocation affects elements of annotated collection
    /// </summary>
    [Flags]
    public enum CollectionAccessType
    {
        /// <summary>
        /// Element values are never modified or accessed
        /// </summary>
        None = 0x0,

        /// <summary>
        /// Method only reads collection elements
        /// </summary>
        Read = 0x1,

        /// <summary>
        /// Method can change values of existing (non structural) collection elements 
        /// </summary>
        ModifyExistingContent = 0x2,

        /// <summary>
        /// Method can change values of existing (non structural) collection elements,
        /// and add/remove elements from collection 
        /// </summary>
        UpdatedContent = ModifyExistingContent | 0x4
    }
}
