// Stands in for CSLA .NET (assembly Csla), which is not served here: written from its callers in this repository.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace Csla.Rules
{
    public enum RuleSeverity
    {
        Error,
        Warning,
        Information
    }

    /// <summary>
    /// One rule that an object's current values break.
    /// </summary>
    [Serializable]
    public class BrokenRule
    {
        internal BrokenRule(BusinessRule rule, string description, RuleSeverity severity)
        {
            RuleName = rule.RuleName;
            Description = description;
            Property = rule.PrimaryProperty?.Name;
            OriginProperty = Property;
            Severity = severity;
        }

        public string RuleName { get; }

        public string Description { get; }

        /// <summary>The property the rule is attached to (null for an object rule).</summary>
        public string Property { get; }

        /// <summary>The property whose check produced this result.</summary>
        public string OriginProperty { get; }

        public RuleSeverity Severity { get; }

        public override string ToString() => Description;
    }

    /// <summary>
    /// The broken rules of one object.
    /// </summary>
    [Serializable]
    public class BrokenRulesCollection : IEnumerable<BrokenRule>
    {
        private readonly List<BrokenRule> _list = new List<BrokenRule>();

        public int Count => _list.Count;

        public int ErrorCount => _list.Count(r => r.Severity == RuleSeverity.Error);

        internal void Add(IEnumerable<BrokenRule> rules) => _list.AddRange(rules);

        internal void Clear(string property = null) => _list.RemoveAll(r => property == null || r.Property == property);

        public IEnumerator<BrokenRule> GetEnumerator() => _list.GetEnumerator();

        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }
}
