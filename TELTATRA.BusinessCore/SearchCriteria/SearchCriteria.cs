using System;
using System.Collections.Generic;
using Csla.Core;

namespace TELTATRA.BusinessCore.SearchCriteria
{
    /// <summary>
    /// One condition of a search: a property compared with a value by an operator such as "=".
    /// </summary>
    [Serializable]
    public class SearchCriterion
    {
        public SearchCriterion(IPropertyInfo property, object value, string op)
        {
            PropertyName = property.Name;
            Value = value;
            Operator = op;
        }

        public string PropertyName { get; }

        public object Value { get; }

        public string Operator { get; }
    }

    /// <summary>
    /// The conditions of a search, all of which a record meets.
    /// </summary>
    [Serializable]
    public class SearchCriteria
    {
        public SearchCriteria(params SearchCriterion[] criteria)
        {
            Criteria = new List<SearchCriterion>(criteria);
        }

        public List<SearchCriterion> Criteria { get; }
    }

    /// <summary>
    /// The conditions of a search for business objects of type T.
    /// </summary>
    [Serializable]
    public class SearchCriteria<T> : SearchCriteria
    {
        public SearchCriteria(params SearchCriterion[] criteria) : base(criteria)
        {
        }
    }
}
