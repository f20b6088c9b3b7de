/*
 * Converts DevExpress criteria operator trees into display text in a profiler-specific style, and
 * adds an OR group type made of property operators. SimpleOrOperator answers whether a list of
 * property names all appear among its operands. The processor can only be built through its static
 * ToString, which runs Process over the tree. Property nodes become double-quoted, escaped names,
 * optionally renamed by a caller function, and two-operand StartsWith and Contains calls become
 * infix phrases. Value nodes go through ValueToString, which formats each .NET value by its
 * TypeCode, and all other nodes use the base processor's text.
 */
using DevExpress.Data.Filtering;
using DevExpress.Data.Filtering.Helpers;
using System;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using System.Runtime.Remoting.Messaging;
using System.Security;

namespace GaltaVan.NetMemProfiler.Mvvm
{
    public class SimpleOrOperator : SimpleOperator
    {
        /// <summary>
        /// Each operand contributes its PropertyName; if this is null, ContainsProperties returns
        /// false.
        /// </summary>
        public SimplePropertyOperator[] OrOperands;
        public SimpleOrOperator()
        {

        }


        /// <summary>
        /// Returns true when every requested name matches some operand's PropertyName, and with
        /// matchAll the two counts must also be equal. With operands A and B, [A] gives true, but
        /// false under matchAll because 1 differs from 2. An empty list without matchAll gives
        /// true, and under matchAll [A,A] passes, because only lengths and membership are checked.
        /// </summary>
        public override bool ContainsProperties(string[] properties, bool matchAll)
        {
            if (properties != null && OrOperands != null)
            {
                if (matchAll && properties.Length != OrOperands.Length)
                    return false;

                for (int index = 0; index < properties.Length; ++index)
                {
                    // Linear search per name using ordinal string equality, so matching is
                    // case-sensitive.
                    if (Array.FindIndex(OrOperands, op => op.PropertyName == properties[index]) < 0)
                        return false;
                }
                return true;
            }
            return false;
        }
    }

    class CriteriaToProfilerStyleParameterlessProcessor : CriteriaToBasicStyleParameterlessProcessor
    {
        const string nullString = "null";
        /// <summary>
        /// Maps a raw property name to the name shown in the output; when null, names are used
        /// unchanged.
        /// </summary>
        private System.Func<string, string> propertyNameFunc;

        private CriteriaToProfilerStyleParameterlessProcessor(System.Func<string, string> propertyNameFunc)
        {
            this.propertyNameFunc = propertyNameFunc;
        }

        /// <summary>
        /// Values and parameters share the static formatting path in non-legacy mode.
        /// </summary>
        public override CriteriaToStringVisitResult Visit(OperandValue operand)
        {
            return ValueToCriteriaToStringVisitResult(operand);
        }

        public override CriteriaToStringVisitResult Visit(FunctionOperator operand)
        {
            string result = null;
            // Only StartsWith and Contains with exactly two operands are rewritten:
            // StartsWith([Name], 'Sys') yields "Name" starts with 'Sys', each side rendered by
            // Process.
            switch (operand.OperatorType)
            {
                case FunctionOperatorType.StartsWith:
                    if (operand.Operands.Count == 2)
                    {
                        string props1 = Process(operand.Operands[0]).Result;
                        string props2 = Process(operand.Operands[1]).Result;
                        result = props1 + " starts with " + props2;
                    }
                    break;
                case FunctionOperatorType.Contains:
                    if (operand.Operands.Count == 2)
                    {
                        string props1 = Process(operand.Operands[0]).Result;
                        string props2 = Process(operand.Operands[1]).Result;
                        result = props1 + " contains " + props2;
                    }
                    break;
            }
            // Any other function, another operand count, or an empty result falls through to the
            // base rendering.
            if (!string.IsNullOrEmpty(result))
                return new CriteriaToStringVisitResult(result);
            return base.Visit(operand);
        }

        public override CriteriaToStringVisitResult Visit(OperandProperty operand)
        {
            string str = operand.PropertyName;
            if (str == null) str = String.Empty;
            string name = this.propertyNameFunc != null ? this.propertyNameFunc(str) : str;
            // Backslashes are doubled before the other escapes are added, so the backslashes those
            // escapes introduce are not doubled again; a name a\b becomes "a\\b".
            str = "\"" + name.Replace("\\", "\\\\").Replace("\n", "\\n").Replace("\r", "\\r").Replace("\t", "\\t") + "\"";
            return new CriteriaToStringVisitResult(str);
        }
        /// <summary>
        /// These overrides only forward to the base class, keeping its operator and function texts.
        /// </summary>
        protected override string GetOperatorString(Aggregate operandType)
        {
            return base.GetOperatorString(operandType);
        }

        public override string GetOperatorString(BinaryOperatorType opType)
        {
            return base.GetOperatorString(opType);
        }

        public override string GetOperatorString(GroupOperatorType opType)
        {
            return base.GetOperatorString(opType);
        }

        public override string GetOperatorString(UnaryOperatorType opType)
        {
            return base.GetOperatorString(opType);
        }

        protected override string GetFunctionText(FunctionOperatorType operandType)
        {
            return base.GetFunctionText(operandType);
        }


        /// <summary>
        /// A new processor per call keeps each caller's rename function separate.
        /// </summary>
        public static string ToString(CriteriaOperator criteriaOp, System.Func<string, string> propertyNameFunc)
        {
            CriteriaToProfilerStyleParameterlessProcessor instance = new CriteriaToProfilerStyleParameterlessProcessor(propertyNameFunc);
            return instance.Process(criteriaOp).Result;
        }

        /// <summary>
        /// A parameter renders as ?Name, and a null value that is not a ConstantValue renders as a
        /// bare ?. A null ConstantValue falls through to ValueToString and renders as null.
        /// </summary>
        public static string OperandValueOrParameterToString(OperandValue val, bool isLegacy)
        {
            if (ReferenceEquals(val, null))
            {
                throw new ArgumentNullException("val");
            }
            OperandParameter operandParameter = val as OperandParameter;
            if (!ReferenceEquals(operandParameter, null))
            {
                return "?" + operandParameter.ParameterName;
            }
            if (val.Value == null && !(val is ConstantValue))
            {
                return "?";
            }

            return ValueToString(val.Value, isLegacy); 
        }

        static string FixNonFixedText(string toFix, bool isLegacy, TypeCode tc)
        {
            // Appends .0 when the text lacks a point or exponent, so 3 becomes 3.0 while 1E+20 or
            // 2.5 stay as they are.
            if (toFix.IndexOfAny(new char[] { '.', 'e', 'E' }) < 0)
            {
                toFix += ".0";
            }
            if (!isLegacy)
            {
                toFix += GetSuffix(tc);
            }
            return toFix;
        }

        public static string ValueToString(object value, bool isLegacy)
        {
            if (value == null)
            {
                return nullString;
            }
            // Enums report their underlying integer TypeCode, so they reach the integer branch and
            // are separated there.
            TypeCode typeCode = Type.GetTypeCode(value.GetType());
            switch (typeCode)
            {
                case TypeCode.Empty:
                case TypeCode.DBNull:
                    {
                        return nullString;
                    }
                case TypeCode.Boolean:
                    {
                        return ((bool)value) ? "True" : "False";
                    }
                case TypeCode.Char:
                    {
                        return "'" + ((char)value).ToString() + ((isLegacy) ? "'" : "'c");
                    }
                case TypeCode.DateTime:
                    {
                        DateTime dateTimeValue = (DateTime)value;
                        string format;
                        // A value at midnight prints only the date, and whole seconds print
                        // without a fraction. Otherwise five fraction digits are printed, so a
                        // time with .25 seconds shows .25000.
                        if (dateTimeValue.TimeOfDay == TimeSpan.Zero)
                            format = "yyyy-MM-dd";
                        else if (dateTimeValue.Millisecond == 0)
                            format = "yyyy-MM-dd HH:mm:ss";
                        else
                            format = "yyyy-MM-dd HH:mm:ss.fffff";
                        // The value is wrapped in # delimiters, and any # inside it is doubled.
                        return "#" + ((DateTime)value).ToString(format, CultureInfo.InvariantCulture).Replace("#", "##") + "#";
                    }
                case TypeCode.String:
                    {
                        // Embedded quotes are doubled, so it's becomes 'it''s'.
                        return "'" + ((string)value).Replace("'", "''") + "'";
                    }
                case TypeCode.Decimal:
                    {
                        return FixNonFixedText(((decimal)value).ToString(CultureInfo.InvariantCulture), isLegacy, typeCode);
                    }
                case TypeCode.Double:
                    {
                        // The "r" format yields text that parses back to the same double or float.
                        return FixNonFixedText(((double)value).ToString("r", CultureInfo.InvariantCulture), isLegacy, typeCode);
                    }
                case TypeCode.Single:
                    {
                        return FixNonFixedText(((float)value).ToString("r", CultureInfo.InvariantCulture), isLegacy, typeCode);
                    }
                case TypeCode.SByte:
                case TypeCode.Byte:
                case TypeCode.Int16:
                case TypeCode.UInt16:
                case TypeCode.Int32:
                case TypeCode.UInt32:
                case TypeCode.Int64:
                case TypeCode.UInt64:
                    {
                        // Enum values print as their quoted name, not their number.
                        if ((value is Enum))
                        {
                            return UserTypeToString(value, isLegacy);
                        }
                        if (isLegacy)
                            return value.ToString();
                        return value.ToString() + GetSuffix(typeCode);
                    }
                default:
                    {
                        // Guids are wrapped in braces, TimeSpans use the same # delimiters as
                        // dates, and any other type is quoted text from ToString.
                        if (value is Guid)
                            return "{" + value.ToString() + "}";
                        if (value is TimeSpan)
                            return "#" + value.ToString().Replace("#", "##") + "#";
                        return UserTypeToString(value, isLegacy);
                    }
            }
        }

        static string UserTypeToString(object value, bool isLegacy)
        {
            // isLegacy has no effect here, and a null ToString result renders as ''.
            return "'" + (value.ToString() ?? string.Empty).Replace("'", "''") + "'";
        }

        /// <summary>
        /// Always empty, so legacy and non-legacy output differ only for char values, where
        /// non-legacy adds a trailing c.
        /// </summary>
        static string GetSuffix(TypeCode tc)
        {
            return string.Empty;
        }
        /// <summary>
        /// Wraps the formatted value or parameter in a visit result using non-legacy formatting.
        /// </summary>
        public static CriteriaToStringVisitResult ValueToCriteriaToStringVisitResult(OperandValue operand)
        {
            return new CriteriaToStringVisitResult(OperandValueOrParameterToString(operand, false));
        }

    }
}
