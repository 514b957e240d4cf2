/*
 * Holds a read value as text, its runtime type and an exception type name.
 */
using System;

namespace TELTATRA.Source.Opc.Runtime.OpcUaClient
{
    public class ItemValueReadResult
    {
        public string Value { get; }
        public Type ValueType { get; }
        /// <summary>
        /// The parameterless constructor leaves Value and ValueType null.
        /// </summary>
        public string ExceptionType { get; set; }

        public ItemValueReadResult()
        {
        }
        public ItemValueReadResult(string value, Type valueType, string exceptionType = "")
        {
            Value = value;
            ValueType = valueType;
            ExceptionType = exceptionType;
        }
    }
}
