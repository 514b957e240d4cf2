// Stands in for CSLA .NET (assembly Csla), which is not served here: written from its callers in this repository.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using Csla.Core;

namespace Csla.Rules
{
    /// <summary>
    /// The rules of one object: the type's rules (added once per type by AddBusinessRules) and the
    /// object's broken rules, which travel with it.
    /// </summary>
    [Serializable]
    public class BusinessRules
    {
        private static readonly ConcurrentDictionary<Type, List<BusinessRule>> TypeRules = new ConcurrentDictionary<Type, List<BusinessRule>>();

        private readonly BrokenRulesCollection _brokenRules = new BrokenRulesCollection();
        [NonSerialized] private BusinessBase _target;
        [NonSerialized] private List<BusinessRule> _adding;

        internal BrokenRulesCollection BrokenRules => _brokenRules;

        internal BusinessRules For(BusinessBase target)
        {
            _target = target;
            return this;
        }

        /// <summary>Adds a rule to the object's type; only from AddBusinessRules.</summary>
        public void AddRule(BusinessRule rule) =>
            (_adding ?? throw new InvalidOperationException("Rules are added in AddBusinessRules.")).Add(rule);

        /// <summary>Runs every rule of the object.</summary>
        public void CheckRules()
        {
            _brokenRules.Clear();
            foreach (var rule in Rules) Run(rule);
        }

        /// <summary>Runs the rules of one property.</summary>
        public void CheckRules(IPropertyInfo property)
        {
            _brokenRules.Clear(property.Name);
            foreach (var rule in Rules)
                if (rule.PrimaryProperty?.Name == property.Name) Run(rule);
        }

        private List<BusinessRule> Rules => TypeRules.GetOrAdd(_target.GetType(), _ =>
        {
            _adding = new List<BusinessRule>();
            try
            {
                _target.AddBusinessRulesOnce();
                return _adding;
            }
            finally
            {
                _adding = null;
            }
        });

        private void Run(BusinessRule rule)
        {
            var context = new RuleContext(rule, _target, rule.PrimaryProperty == null ? null : _target.ReadProperty(rule.PrimaryProperty));
            rule.Execute(context);
            _brokenRules.Add(context.Results);
        }
    }
}
