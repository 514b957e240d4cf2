// Stands in for CSLA .NET (assembly Csla), which is not served here: written from its callers in this repository.
using System.Collections.Generic;
using Csla.Core;

namespace Csla.Rules
{
    /// <summary>
    /// A rule of a business object type, attached to a property (or, with none, to the whole object).
    /// </summary>
    public abstract class BusinessRule
    {
        protected BusinessRule(IPropertyInfo primaryProperty)
        {
            PrimaryProperty = primaryProperty;
            RuleName = $"rule://{GetType().Name}/{primaryProperty?.Name}";
        }

        public IPropertyInfo PrimaryProperty { get; }

        public string RuleName { get; }

        /// <summary>Checks the target and adds a result to the context for each broken condition.</summary>
        protected internal abstract void Execute(RuleContext context);
    }

    /// <summary>
    /// What a rule sees (the object and its primary property's value) and where it puts its results.
    /// </summary>
    public class RuleContext
    {
        private readonly BusinessRule _rule;

        internal RuleContext(BusinessRule rule, object target, object value)
        {
            _rule = rule;
            Target = target;
            Value = value;
        }

        public object Target { get; }

        /// <summary>The value of the rule's primary property.</summary>
        public object Value { get; }

        internal List<BrokenRule> Results { get; } = new List<BrokenRule>();

        public void AddErrorResult(string description) => Results.Add(new BrokenRule(_rule, description, RuleSeverity.Error));

        public void AddWarningResult(string description) => Results.Add(new BrokenRule(_rule, description, RuleSeverity.Warning));

        public void AddInformationResult(string description) => Results.Add(new BrokenRule(_rule, description, RuleSeverity.Information));
    }
}
