// ReSharper disable All


namespace TELTATRA.Source.Opc.UI.WPF.Annotations
{
    /// <summary>
    /// Condition that an asserted parameter is expected to meet
    /// </summary>
    public enum AssertionConditionType
    {
        /// <summary>
        /// Indicates that annotated parameter should get a <c>true</c> value
        /// </summary>
        IS_TRUE = 0,

        /// <summary>
        /// Indicates that annotated parameter should get a <c>false</c> value
        /// </summary>
        IS_FALSE = 1,

        /// <summary>
        /// Indicates that annotated nullable parameter should get a <c>null</c> value
        /// </summary>
        IS_NULL = 2,

        /// <summary>
        /// Indicates that annotated nullable parameter should get a not <c>null</c> value
        /// </summary>
        IS_NOT_NULL = 3,
    }
}
