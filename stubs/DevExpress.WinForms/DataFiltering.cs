// Stand-in for DevExpress Data filtering: filter criteria as a tree of operators (property, value, binary comparison, and/or groups, functions), cloneable.
using System;
using System.Collections.Generic;

namespace DevExpress.Data.Filtering
{
    public enum BinaryOperatorType { Equal, NotEqual, Greater, Less, LessOrEqual, GreaterOrEqual, BitwiseAnd, BitwiseOr, BitwiseXor, Divide, Modulo, Multiply, Plus, Minus }

    public abstract class CriteriaOperator
    {
        /// <summary>A deep copy of the criteria tree (null stays null).</summary>
        public static CriteriaOperator Clone(CriteriaOperator op)
        {
            return ReferenceEquals(op, null) ? null : op.CloneCore();
        }

        protected abstract CriteriaOperator CloneCore();
    }

    public class OperandProperty : CriteriaOperator
    {
        public OperandProperty() { }

        public OperandProperty(string propertyName)
        {
            PropertyName = propertyName;
        }

        public string PropertyName { get; set; }

        protected override CriteriaOperator CloneCore()
        {
            return new OperandProperty(PropertyName);
        }
    }

    public class OperandValue : CriteriaOperator
    {
        public OperandValue() { }

        public OperandValue(object value)
        {
            Value = value;
        }

        public virtual object Value { get; set; }

        protected override CriteriaOperator CloneCore()
        {
            return new OperandValue(Value);
        }
    }

    /// <summary>A value given by name, filled in when the criteria is evaluated.</summary>
    public class OperandParameter : OperandValue
    {
        public OperandParameter() { }

        public OperandParameter(string parameterName, object value)
            : base(value)
        {
            ParameterName = parameterName;
        }

        public string ParameterName { get; set; }

        protected override CriteriaOperator CloneCore()
        {
            return new OperandParameter(ParameterName, Value);
        }
    }

    /// <summary>A fixed value written in the criteria.</summary>
    public class ConstantValue : OperandValue
    {
        public ConstantValue() { }

        public ConstantValue(object value)
            : base(value)
        {
        }

        protected override CriteriaOperator CloneCore()
        {
            return new ConstantValue(Value);
        }
    }

    /// <summary>
    /// This enum has no members here; DevExpress defines unary operators such as Not and IsNull.
    /// </summary>
    public enum UnaryOperatorType { }

    /// <summary>
    /// This enum has no members here; DevExpress defines aggregates such as Count, Exists and Sum.
    /// </summary>
    public enum Aggregate { }

    public class BinaryOperator : CriteriaOperator
    {
        public BinaryOperator() { }

        public BinaryOperator(CriteriaOperator leftOperand, CriteriaOperator rightOperand, BinaryOperatorType type)
        {
            LeftOperand = leftOperand;
            RightOperand = rightOperand;
            OperatorType = type;
        }

        public BinaryOperator(string propertyName, object value, BinaryOperatorType type)
            : this(new OperandProperty(propertyName), new OperandValue(value), type)
        {
        }

        public BinaryOperator(string propertyName, object value)
            : this(propertyName, value, BinaryOperatorType.Equal)
        {
        }

        public CriteriaOperator LeftOperand { get; set; }
        public CriteriaOperator RightOperand { get; set; }
        public BinaryOperatorType OperatorType { get; set; }

        protected override CriteriaOperator CloneCore()
        {
            return new BinaryOperator(Clone(LeftOperand), Clone(RightOperand), OperatorType);
        }
    }

    public enum GroupOperatorType { And, Or }

    /// <summary>
    /// Only two functions exist in this stub; DevExpress defines many more function types.
    /// </summary>
    public enum FunctionOperatorType { StartsWith, Contains }

    public class CriteriaOperatorCollection : List<CriteriaOperator>
    {
    }

    public class GroupOperator : CriteriaOperator
    {
        public GroupOperatorType OperatorType { get; set; }

        public CriteriaOperatorCollection Operands { get; } = new CriteriaOperatorCollection();

        protected override CriteriaOperator CloneCore()
        {
            var copy = new GroupOperator { OperatorType = OperatorType };
            foreach (CriteriaOperator operand in Operands)
            {
                copy.Operands.Add(Clone(operand));
            }
            return copy;
        }
    }

    public class FunctionOperator : CriteriaOperator
    {
        public FunctionOperatorType OperatorType { get; set; }

        public CriteriaOperatorCollection Operands { get; } = new CriteriaOperatorCollection();

        protected override CriteriaOperator CloneCore()
        {
            var copy = new FunctionOperator { OperatorType = OperatorType };
            foreach (CriteriaOperator operand in Operands)
            {
                copy.Operands.Add(Clone(operand));
            }
            return copy;
        }
    }
}
