// Stands in for CSLA .NET (assembly Csla), which is not served here: written from its callers in this repository.
using System.Collections.Generic;
using Csla.Core;

namespace Csla.Rules.CommonRules
{
    /// <summary>The property must have a value (a string must not be empty or blank).</summary>
    public class Required : BusinessRule
    {
        public Required(IPropertyInfo primaryProperty) : base(primaryProperty) { }

        protected internal override void Execute(RuleContext context)
        {
            if (context.Value == null || context.Value is string text && string.IsNullOrWhiteSpace(text))
                context.AddErrorResult($"{PrimaryProperty.FriendlyName} is required.");
        }
    }

    /// <summary>A string property must not be longer than a number of characters.</summary>
    public class MaxLength : BusinessRule
    {
        public MaxLength(IPropertyInfo primaryProperty, int max) : base(primaryProperty) => Max = max;

        public int Max { get; }

        protected internal override void Execute(RuleContext context)
        {
            if (context.Value is string text && text.Length > Max)
                context.AddErrorResult($"{PrimaryProperty.FriendlyName} can not be longer than {Max} characters.");
        }
    }

    /// <summary>The property must not be less than a minimum.</summary>
    public class MinValue<T> : BusinessRule
    {
        public MinValue(IPropertyInfo primaryProperty, T min) : base(primaryProperty) => Min = min;

        public T Min { get; }

        protected internal override void Execute(RuleContext context)
        {
            if (context.Value is T value && Comparer<T>.Default.Compare(value, Min) < 0)
                context.AddErrorResult($"{PrimaryProperty.FriendlyName} can not be less than {Min}.");
        }
    }

    /// <summary>The property must not be greater than a maximum.</summary>
    public class MaxValue<T> : BusinessRule
    {
        public MaxValue(IPropertyInfo primaryProperty, T max) : base(primaryProperty) => Max = max;

        public T Max { get; }

        protected internal override void Execute(RuleContext context)
        {
            if (context.Value is T value && Comparer<T>.Default.Compare(value, Max) > 0)
                context.AddErrorResult($"{PrimaryProperty.FriendlyName} can not be greater than {Max}.");
        }
    }
}
