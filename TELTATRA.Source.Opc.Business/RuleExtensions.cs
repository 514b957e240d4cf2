using Csla.Core;
using Csla.Rules;
using Csla.Rules.CommonRules;

namespace TELTATRA.Source.Opc.Business
{
    /// <summary>
    /// The entities' validation attributes as business rules: StringLength as MaxLength and Range
    /// as MinValue and MaxValue.
    /// </summary>
    internal static class RuleExtensions
    {
        /// <summary>
        /// The entities' string columns hold at most 4000 characters.
        /// </summary>
        public const int StringLength = 4000;

        public static void AddMaxLength(this BusinessRules rules, params IPropertyInfo[] properties)
        {
            foreach (var property in properties)
            {
                rules.AddRule(new MaxLength(property, StringLength));
            }
        }

        public static void AddRange(this BusinessRules rules, IPropertyInfo property, int min, int max)
        {
            rules.AddRule(new MinValue<int>(property, min));
            rules.AddRule(new MaxValue<int>(property, max));
        }
    }
}
