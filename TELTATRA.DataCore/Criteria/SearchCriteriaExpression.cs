using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Linq.Expressions;
using System.Reflection;
using TELTATRA.BusinessCore.SearchCriteria;

namespace TELTATRA.DataCore.Criteria
{
    /// <summary>
    /// Turns search conditions on business-object properties into a filter on the stored records:
    /// each condition compares the record's property of the same name with the value.
    /// </summary>
    public static class SearchCriteriaExpression
    {
        private static readonly Dictionary<string, ExpressionType> Operators = new Dictionary<string, ExpressionType>
        {
            ["="] = ExpressionType.Equal,
            ["=="] = ExpressionType.Equal,
            ["!="] = ExpressionType.NotEqual,
            ["<>"] = ExpressionType.NotEqual,
            ["<"] = ExpressionType.LessThan,
            ["<="] = ExpressionType.LessThanOrEqual,
            [">"] = ExpressionType.GreaterThan,
            [">="] = ExpressionType.GreaterThanOrEqual
        };

        private static readonly MethodInfo CaptureMethod = typeof(SearchCriteriaExpression).GetMethod(nameof(Capture), BindingFlags.NonPublic | BindingFlags.Static);

        /// <summary>
        /// The records that meet every condition of the criteria (all records when there is none).
        /// </summary>
        public static Expression<Func<TEntity, bool>> ToExpression<TEntity>(BusinessCore.SearchCriteria.SearchCriteria criteria) =>
            Lambda<TEntity>(record => criteria.Criteria.Select(c => Compare(record, c.PropertyName, c.Operator, c.Value)));

        /// <summary>
        /// The records whose property of this name equals the value.
        /// </summary>
        public static Expression<Func<TEntity, bool>> PropertyEquals<TEntity>(string propertyName, object value) =>
            Lambda<TEntity>(record => new[] { Compare(record, propertyName, "=", value) });

        private static Expression<Func<TEntity, bool>> Lambda<TEntity>(Func<ParameterExpression, IEnumerable<Expression>> conditions)
        {
            var record = Expression.Parameter(typeof(TEntity), "record");
            var body = conditions(record).DefaultIfEmpty(Expression.Constant(true)).Aggregate(Expression.AndAlso);
            return Expression.Lambda<Func<TEntity, bool>>(body, record);
        }

        private static Expression Compare(ParameterExpression record, string propertyName, string op, object value)
        {
            if (!Operators.TryGetValue(op ?? string.Empty, out var comparison))
            {
                throw new NotSupportedException($"The search operator '{op}' is not supported.");
            }

            var property = Expression.Property(record, propertyName);
            var type = Nullable.GetUnderlyingType(property.Type) ?? property.Type;
            if (value != null && !type.IsInstanceOfType(value))
            {
                value = !type.IsEnum ? Convert.ChangeType(value, type, CultureInfo.InvariantCulture)
                        : value is string name ? Enum.Parse(type, name) : Enum.ToObject(type, value);
            }

            return Expression.MakeBinary(comparison, property, (Expression)CaptureMethod.MakeGenericMethod(property.Type).Invoke(null, new[] { value }));
        }

        /// <summary>
        /// The value as a captured variable, which EF sends as a query parameter.
        /// </summary>
        private static Expression Capture<T>(T value)
        {
            Expression<Func<T>> captured = () => value;
            return captured.Body;
        }
    }
}
