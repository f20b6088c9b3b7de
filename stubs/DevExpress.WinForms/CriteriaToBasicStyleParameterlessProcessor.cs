// Stand-in for DevExpress criteria-to-text processing: renders a filter criteria tree as readable text ([Property] = 'value', And/Or groups, functions); derived processors override how each part is shown.
using System;
using System.Collections.Generic;
using System.Globalization;

namespace DevExpress.Data.Filtering.Helpers
{
    /// <summary>The text of one visited part of a criteria tree.</summary>
    public class CriteriaToStringVisitResult
    {
        public CriteriaToStringVisitResult(string result)
        {
            Result = result;
        }

        public string Result { get; }
    }

    public class CriteriaToBasicStyleParameterlessProcessor
    {
        protected CriteriaToBasicStyleParameterlessProcessor()
        {
        }

        /// <summary>The text of a criteria tree; an empty text for null.</summary>
        public CriteriaToStringVisitResult Process(CriteriaOperator criteria)
        {
            // Only these five operator kinds are handled; any other kind throws here, while
            // DevExpress renders every criteria operator kind.
            switch (criteria)
            {
                case null:
                    return new CriteriaToStringVisitResult(string.Empty);
                case OperandProperty property:
                    return Visit(property);
                case OperandValue value:
                    return Visit(value);
                case BinaryOperator binary:
                    return Visit(binary);
                case GroupOperator group:
                    return Visit(group);
                case FunctionOperator function:
                    return Visit(function);
                default:
                    throw new NotSupportedException("Unknown criteria operator: " + criteria.GetType().Name);
            }
        }

        public virtual CriteriaToStringVisitResult Visit(OperandProperty operand)
        {
            return new CriteriaToStringVisitResult("[" + operand.PropertyName + "]");
        }

        public virtual CriteriaToStringVisitResult Visit(OperandValue operand)
        {
            if (operand is OperandParameter parameter)
            {
                return new CriteriaToStringVisitResult("?" + parameter.ParameterName);
            }
            object value = operand.Value;
            string text = value == null ? "null"
                : value is string s ? "'" + s.Replace("'", "''") + "'"
                : Convert.ToString(value, CultureInfo.InvariantCulture);
            return new CriteriaToStringVisitResult(text);
        }

        public virtual CriteriaToStringVisitResult Visit(BinaryOperator operand)
        {
            return new CriteriaToStringVisitResult(Process(operand.LeftOperand).Result + " " + GetOperatorString(operand.OperatorType) + " " + Process(operand.RightOperand).Result);
        }

        /// <summary>A group of several operands is put in parentheses; a single operand is not.</summary>
        public virtual CriteriaToStringVisitResult Visit(GroupOperator operand)
        {
            var parts = new List<string>();
            foreach (CriteriaOperator op in operand.Operands)
            {
                parts.Add(Process(op).Result);
            }
            string text = string.Join(" " + GetOperatorString(operand.OperatorType) + " ", parts);
            return new CriteriaToStringVisitResult(parts.Count > 1 ? "(" + text + ")" : text);
        }

        public virtual CriteriaToStringVisitResult Visit(FunctionOperator operand)
        {
            var parts = new List<string>();
            foreach (CriteriaOperator op in operand.Operands)
            {
                parts.Add(Process(op).Result);
            }
            return new CriteriaToStringVisitResult(GetFunctionText(operand.OperatorType) + "(" + string.Join(", ", parts) + ")");
        }

        public virtual string GetOperatorString(BinaryOperatorType opType)
        {
            switch (opType)
            {
                case BinaryOperatorType.Equal: return "=";
                case BinaryOperatorType.NotEqual: return "<>";
                case BinaryOperatorType.Greater: return ">";
                case BinaryOperatorType.Less: return "<";
                case BinaryOperatorType.LessOrEqual: return "<=";
                case BinaryOperatorType.GreaterOrEqual: return ">=";
                case BinaryOperatorType.BitwiseAnd: return "&";
                case BinaryOperatorType.BitwiseOr: return "|";
                case BinaryOperatorType.BitwiseXor: return "^";
                case BinaryOperatorType.Divide: return "/";
                case BinaryOperatorType.Modulo: return "%";
                case BinaryOperatorType.Multiply: return "*";
                case BinaryOperatorType.Plus: return "+";
                case BinaryOperatorType.Minus: return "-";
                default: return opType.ToString();
            }
        }

        public virtual string GetOperatorString(GroupOperatorType opType)
        {
            return opType.ToString();
        }

        public virtual string GetOperatorString(UnaryOperatorType opType)
        {
            return opType.ToString();
        }

        protected virtual string GetOperatorString(Aggregate operandType)
        {
            return operandType.ToString();
        }

        protected virtual string GetFunctionText(FunctionOperatorType operandType)
        {
            return operandType.ToString();
        }
    }
}
