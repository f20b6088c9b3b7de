using System;
using DevExpress.Data.Filtering;
using GaltaVan.NetMemProfiler.Mvvm;
using Xunit;

namespace GaltaVan.Tests.Presenters
{
    // The real-time grid's filter text (RealTimeGridPresenter.UpdateFilter): the grid filter is split
    // into simple conditions that the presenter describes and removes one by one; what is left is
    // printed with the column captions.
    public class GridFilterTests
    {
        /// <summary>
        /// Builds a group of the given kind whose operands keep the order they are passed in.
        /// </summary>
        private static GroupOperator Group(GroupOperatorType type, params CriteriaOperator[] operands)
        {
            var group = new GroupOperator { OperatorType = type };
            group.Operands.AddRange(operands);
            return group;
        }

        /// <summary>
        /// Property first, then value: the operand order of a two-argument function such as
        /// StartsWith or Contains.
        /// </summary>
        private static FunctionOperator Function(FunctionOperatorType type, string propertyName, object value)
        {
            var function = new FunctionOperator { OperatorType = type };
            function.Operands.Add(new OperandProperty(propertyName));
            function.Operands.Add(new OperandValue(value));
            return function;
        }

        [Fact]
        public void Create_FindsTheSimpleConditionsOfATopLevelAnd()
        {
            // One filter mixes what Create keeps as conditions (Greater, StartsWith, an OR of
            // simple terms) with what it does not (NotEqual).
            var filter = Group(GroupOperatorType.And,
                new BinaryOperator("LiveInstances", 5, BinaryOperatorType.Greater),
                Group(GroupOperatorType.Or, new BinaryOperator("A", 1), new BinaryOperator("B", 2)),
                new BinaryOperator("LiveBytes", 0, BinaryOperatorType.NotEqual),
                Function(FunctionOperatorType.StartsWith, "NamespaceOrSystem", "Sys"));

            var operators = SimpleOperatorsDictionary.Create(filter);

            Assert.Equal(SimpleOperatorType.Greater, operators["LiveInstances"].Type);
            Assert.Equal(5, operators["LiveInstances"].Value);
            Assert.Equal(SimpleOperatorType.StartsWith, operators["NamespaceOrSystem"].Type);
            // The names are passed in the reverse of the group's order and the OR is still found.
            Assert.IsType<SimpleOrOperator>(operators.GetSimpleOp(new[] { "B", "A" }));
            // A member of an OR is no condition of its own, and NotEqual is not a simple condition.
            Assert.Null(operators["A"]);
            Assert.Null(operators["LiveBytes"]);
        }

        [Fact]
        public void RemoveSimpleOp_WorksOnACopy_AndClearsTheFilterWhenNothingIsLeft()
        {
            GroupOperator filter = Group(GroupOperatorType.And, new BinaryOperator("A", 1), new BinaryOperator("B", 2));
            var operators = SimpleOperatorsDictionary.Create(filter);

            operators.RemoveSimpleOp("A");

            // The filter passed to Create still has both operands, so RemoveSimpleOp changed a
            // copy held in operators.Filter.
            Assert.Equal(2, filter.Operands.Count);
            var rest = Assert.IsType<GroupOperator>(operators.Filter);
            Assert.Equal("B", ((OperandProperty)((BinaryOperator)Assert.Single(rest.Operands)).LeftOperand).PropertyName);

            operators.RemoveSimpleOp("B");

            // Removing the last condition leaves a null filter rather than an empty AND group.
            Assert.Null(operators.Filter);
        }

        [Fact]
        public void Add_JoinsANonAndFilterWithTheNewConditionInAnAnd()
        {
            var operators = SimpleOperatorsDictionary.Create(Group(GroupOperatorType.Or, new BinaryOperator("A", 1), new BinaryOperator("B", 2)));

            // An OR filter is not extended in place: it becomes one operand of a new AND beside
            // the added condition, which gives two operands.
            operators.Add("LiveBytes", SimpleOperatorType.Less, 3);

            var and = Assert.IsType<GroupOperator>(operators.Filter);
            Assert.Equal(GroupOperatorType.And, and.OperatorType);
            Assert.Equal(2, and.Operands.Count);
            // Contains is not accepted by Add, although Create does recognise StartsWith.
            Assert.Throws<NotSupportedException>(() => operators.Add("Name", SimpleOperatorType.Contains, "x"));
        }

        [Fact]
        public void Add_WorksOnACopyOfAnAndFilter()
        {
            GroupOperator filter = Group(GroupOperatorType.And, new BinaryOperator("A", 1), new BinaryOperator("B", 2));
            var operators = SimpleOperatorsDictionary.Create(filter);

            operators.Add("LiveBytes", SimpleOperatorType.Less, 3);

            // The source group keeps its two operands while the result has three, so the new
            // condition went into a copy.
            Assert.Equal(2, filter.Operands.Count);
            Assert.Equal(3, Assert.IsType<GroupOperator>(operators.Filter).Operands.Count);
        }

        [Fact]
        public void RemainingFilter_ShowsCaptionsAndInvariantValues()
        {
            string text = CriteriaToProfilerStyleParameterlessProcessor.ToString(
                Function(FunctionOperatorType.Contains, "TypeOrResourceName", "It's"),
                propertyName => propertyName == "TypeOrResourceName" ? "Name" : propertyName);

            // The property name goes through the caption callback and is double-quoted; a string
            // value is single-quoted with its inner quote doubled.
            Assert.Equal("\"Name\" contains 'It''s'", text);
            // Values print in invariant form: a double keeps its ".0", a char gets a trailing c
            // after its quotes, and a midnight DateTime prints as its date between # signs.
            Assert.Equal("3.0", CriteriaToProfilerStyleParameterlessProcessor.ValueToString(3.0, false));
            Assert.Equal("'c'c", CriteriaToProfilerStyleParameterlessProcessor.ValueToString('c', false));
            Assert.Equal("#2020-01-02#", CriteriaToProfilerStyleParameterlessProcessor.ValueToString(new DateTime(2020, 1, 2), false));
            // A null OperandValue prints as the "?" placeholder, while a null ConstantValue prints
            // as null; an OperandParameter prints "?" followed by its name.
            Assert.Equal("?", CriteriaToProfilerStyleParameterlessProcessor.OperandValueOrParameterToString(new OperandValue(null), false));
            Assert.Equal("null", CriteriaToProfilerStyleParameterlessProcessor.OperandValueOrParameterToString(new ConstantValue(null), false));
            Assert.Equal("?p", CriteriaToProfilerStyleParameterlessProcessor.OperandValueOrParameterToString(new OperandParameter("p", 1), false));
        }
    }
}
