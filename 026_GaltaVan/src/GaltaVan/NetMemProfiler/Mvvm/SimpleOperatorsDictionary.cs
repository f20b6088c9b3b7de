/*
 * Breaks a filter criteria into simple per-property conditions so callers can look up the
 * condition on a given property, and edits that filter by adding or removing conditions. Create
 * keeps the criteria and parses either the criteria itself or, for a top-level And group, each of
 * its operands into a list that the indexer and GetSimpleOp search. RemoveSimpleOp and the Add
 * overloads rewrite only baseOp, cloning it before the first change. The lookup list therefore
 * keeps describing the criteria as it was at creation, while Filter returns the edited result.
 */
using System;
using System.Collections.Generic;

using DevExpress.Data.Filtering;

namespace GaltaVan.NetMemProfiler.Mvvm
{
    public class SimpleOperatorsDictionary
    {
        /// <summary>
        /// The current filter; it starts as the operator given to Create, is replaced or rebuilt by
        /// the edit methods, and becomes null when the last condition is removed.
        /// </summary>
        private CriteriaOperator baseOp;
        /// <summary>
        /// Set once baseOp has been cloned, so later edits change the copy without cloning again.
        /// </summary>
        private bool opCloned;
        private List<SimpleOperator> simpleOps;

        private SimpleOperatorsDictionary(CriteriaOperator baseOp, List<SimpleOperator> simpleOps)
        {
            this.baseOp = baseOp;
            this.simpleOps = simpleOps;
        }

        public static SimpleOperatorsDictionary Create(CriteriaOperator op)
        {
            var simpleOps = new List<SimpleOperator>();
            // The boolean result, which says whether every part was understood, is ignored: a
            // partly parsed filter still gives a usable lookup list.
            AppendSimpleCriteriaOps(op, true, simpleOps);

            return new SimpleOperatorsDictionary(op, simpleOps);
        }

        public CriteriaOperator Filter
        {
            get { return baseOp; }
        }

        public SimplePropertyOperator this[string propertyName]
        {
            // Null both when no condition tests the property and when the match is an OR of
            // conditions rather than a single comparison.
            get { return GetSimpleOp(new [] {propertyName }) as SimplePropertyOperator; }            
        }

        public SimpleOperator GetSimpleOp(string[] propertyNames)
        {
            if (propertyNames == null || propertyNames.Length == 0)
                return null;

            // The first matching entry wins, so if a property is tested twice in an And group,
            // e.g. A > 1 and A < 9, only A > 1 is found.
            for(int i = 0; i < simpleOps.Count; i++)
            {
                var simpleOp = simpleOps[i];
                if (simpleOp.ContainsProperties(propertyNames, true))
                    return simpleOp;
            }
            return null;
        }

        /// <summary>
        /// Adds the simple conditions found in op to the list and returns true only if op is fully
        /// represented. Group operands are visited with allowGroup false, so nested And groups are
        /// not flattened. Example: And(A &gt; 5, Or(B = 1, B = 2), Not(C)) adds A &gt; 5 and the OR
        /// entry, then returns false because of Not(C).
        /// </summary>
        private static bool AppendSimpleCriteriaOps(CriteriaOperator op, bool allowGroup, List<SimpleOperator> simpleOps)
        {
            var simpleOp = GetSimpleOperator(op, true);
            if (simpleOp != null)
            {
                simpleOps.Add(simpleOp);
                return true;
            }
            if (allowGroup)
            {
                var groupOp = op as GroupOperator;
                if (groupOp != null && groupOp.OperatorType == GroupOperatorType.And)
                {
                    // Note that we don't break from the loop if !isSimplePropertyOperator,
                    // even though we still return false, it's enough that the op is partially supported
                    bool isSimplePropertyOperator = true;
                    foreach (var operand in groupOp.Operands)
                    {
                        if (!AppendSimpleCriteriaOps(operand, false, simpleOps))
                            isSimplePropertyOperator = false;
                    }
                    return isSimplePropertyOperator;
                }
            }


            return false;
        }

        /// <summary>
        /// Recognises three shapes: a property compared to a value, a two-operand function call on
        /// a property and a value, and, when allowGroup is set, an OR group whose operands are all
        /// such single conditions. Anything else, including reversed operands like 5 &lt; A, gives
        /// null.
        /// </summary>
        private static SimpleOperator GetSimpleOperator(CriteriaOperator op, bool allowGroup)
        {
            var binaryOp = op as BinaryOperator;

            if (binaryOp != null)
            {
                // Only property-on-the-left, constant-on-the-right comparisons qualify; a binary
                // operator that fails this or uses an unmapped type such as NotEqual returns null
                // without trying the other shapes.
                if (binaryOp.LeftOperand is OperandProperty && binaryOp.RightOperand is OperandValue)
                {
                    var leftOp = (OperandProperty)binaryOp.LeftOperand;
                    var rightOp = (OperandValue)binaryOp.RightOperand;
                    string m_propertyName = leftOp.PropertyName;
                    SimpleOperatorType? simpleOpType = GetSimpleOperatorType(binaryOp.OperatorType);
                    if (simpleOpType.HasValue)
                        return new SimplePropertyOperator { PropertyName = m_propertyName, Type = simpleOpType.Value, Value = rightOp.Value };
                }
                return null;
            }
            var funcOp = op as FunctionOperator;

            if (funcOp != null && funcOp.Operands.Count == 2)
            {
                var leftOp = funcOp.Operands[0] as OperandProperty;
                var rightOp = funcOp.Operands[1] as OperandValue;
                if(leftOp != null && rightOp != null)
                {
                    var m_propertyName = leftOp.PropertyName;
                    SimpleOperatorType? simpleOpType = GetSimpleOperatorType(funcOp.OperatorType);
                    if (simpleOpType.HasValue)
                        return new SimplePropertyOperator { PropertyName = m_propertyName, Type = simpleOpType.Value, Value = rightOp.Value };
                }
            }
            if (allowGroup)
            {
                var groupOp = op as GroupOperator;
                if (groupOp != null && groupOp.OperatorType == GroupOperatorType.Or)
                {
                    var orOps = new List<SimplePropertyOperator>();

                    foreach (var operand in groupOp.Operands)
                    {
                        // OR operands are parsed with allowGroup false, so a nested OR makes the
                        // whole group unrecognised, as does any operand that is not a plain
                        // condition.
                        var orOp = GetSimpleOperator(operand, false) as SimplePropertyOperator;
                        if (orOp != null)
                        {
                            orOps.Add(orOp);
                        }
                        else
                        {
                            return null;
                        }
                    }
                    return new SimpleOrOperator { OrOperands = orOps.ToArray() };
                }
            }
            return null;
        }


        /// <summary>
        /// Maps only the five ordering and equality comparisons; NotEqual and every other binary
        /// type return null.
        /// </summary>
        private static SimpleOperatorType? GetSimpleOperatorType(BinaryOperatorType opType)
        {
            switch (opType)
            {
                case BinaryOperatorType.Greater:
                    return SimpleOperatorType.Greater;
                case BinaryOperatorType.GreaterOrEqual:
                    return SimpleOperatorType.GreaterOrEqual;
                case BinaryOperatorType.Less:
                    return SimpleOperatorType.Less;
                case BinaryOperatorType.LessOrEqual:
                    return SimpleOperatorType.LessOrEqual;
                case BinaryOperatorType.Equal:
                    return SimpleOperatorType.Equal;
                default:
                    return null;
            }
        }
        
        private static SimpleOperatorType? GetSimpleOperatorType(FunctionOperatorType opType)
        {
            switch (opType)
            {
                case FunctionOperatorType.StartsWith:
                    return SimpleOperatorType.StartsWith;
                case FunctionOperatorType.Contains:
                    return SimpleOperatorType.Contains;
                default:
                    return null;
            }
        }

        /// <summary>
        /// Removes the condition on propertyName. If the whole filter is that condition, the filter
        /// becomes null; inside a top-level And group, only the first operand testing the property
        /// is removed. Filters of any other shape are left as they are.
        /// </summary>
        internal void RemoveSimpleOp(string propertyName)
        {
            CriteriaOperator op = baseOp;

            if (op == null)
                return;

            // Cloning before the change keeps the operator passed to Create from being edited in
            // place.
            if (!opCloned)
            {
                baseOp = CriteriaOperator.Clone(baseOp);
                opCloned = true;
            }
            op = baseOp;

            var simpleOp = GetSimpleOperator(op, true);
            if (simpleOp != null && simpleOp.ContainsProperty(propertyName, false))
            {
                baseOp = null;
                return;
            }
            var grpOp = op as GroupOperator;
            if(grpOp != null && grpOp.OperatorType == GroupOperatorType.And)
            {
                for(int i = 0; i < grpOp.Operands.Count; i++)
                {
                    simpleOp = GetSimpleOperator(grpOp.Operands[i], true);
                    if(simpleOp != null && simpleOp.ContainsProperty(propertyName, false))
                    {
                        grpOp.Operands.RemoveAt(i);
                        break;
                    }
                }
                // An emptied group becomes a null filter; a group left with one operand stays a
                // group.
                if (grpOp.Operands.Count == 0)
                    baseOp = null;
            }
        }

        /// <summary>
        /// Appends a comparison to the filter: a null filter becomes the new condition alone, a
        /// top-level And group receives it as another operand, and any other filter is wrapped in a
        /// new And group together with it. Example: with filter A &gt; 1, Add("B", Equal, 2) gives
        /// And(A &gt; 1, B = 2).
        /// </summary>
        internal void Add(string propertyName, SimpleOperatorType opType, object value)
        {
            // Contains and StartsWith throw here, so only comparisons can be added.
            var newOp = CreateOp(propertyName, opType, value);           

            if (baseOp == null)
            {
                // No clone is needed because newOp was just created; opCloned stays false, so the
                // next edit clones it first.
                baseOp = newOp;
            }
            else
            {
                if (!opCloned)
                {
                    baseOp = CriteriaOperator.Clone(baseOp);
                    opCloned = true;
                }
                GroupOperator grpOp = baseOp as GroupOperator;
                if (grpOp == null || grpOp.OperatorType != GroupOperatorType.And)
                {
                    grpOp = new GroupOperator();
                    grpOp.OperatorType = GroupOperatorType.And;
                    grpOp.Operands.Add(baseOp);
                    baseOp = grpOp;
                }

                grpOp.Operands.Add(newOp);
            }
        }

        /// <summary>
        /// Follows the same merging rules as the other Add overload, but for an already built
        /// group; when the filter is null, the given group object itself becomes the filter.
        /// </summary>
        internal void Add(GroupOperator newOp)
        {

            if (baseOp == null)
            {
                baseOp = newOp;
                return;
            }

            if (!opCloned)
            {
                baseOp = CriteriaOperator.Clone(baseOp);
                opCloned = true;
            }
            GroupOperator grpOp = baseOp as GroupOperator;
            if (grpOp == null || grpOp.OperatorType != GroupOperatorType.And)
            {
                grpOp = new GroupOperator();
                grpOp.OperatorType = GroupOperatorType.And;
                grpOp.Operands.Add(baseOp);
                baseOp = grpOp;
            }

            grpOp.Operands.Add(newOp);
        }

        /// <summary>
        /// Builds a binary comparison from the property name and value, then sets its operator
        /// type; NotEqual can be created here even though parsing does not recognise it back.
        /// </summary>
        private CriteriaOperator CreateOp(string propertyName, SimpleOperatorType opType, object value)
        {
            switch (opType)
            {
                case SimpleOperatorType.Equal:
                    return new BinaryOperator(propertyName, value) { OperatorType = BinaryOperatorType.Equal };
                case SimpleOperatorType.NotEqual:
                    return new BinaryOperator(propertyName, value) { OperatorType = BinaryOperatorType.NotEqual };
                case SimpleOperatorType.Greater:
                    return new BinaryOperator(propertyName, value) { OperatorType = BinaryOperatorType.Greater };
                case SimpleOperatorType.GreaterOrEqual:
                    return new BinaryOperator(propertyName, value) { OperatorType = BinaryOperatorType.GreaterOrEqual };
                case SimpleOperatorType.Less:
                    return new BinaryOperator(propertyName, value) { OperatorType = BinaryOperatorType.Less };
                case SimpleOperatorType.LessOrEqual:
                    return new BinaryOperator(propertyName, value) { OperatorType = BinaryOperatorType.LessOrEqual };
                case SimpleOperatorType.Contains:
                case SimpleOperatorType.StartsWith:
                    throw new NotSupportedException();
                default:
                    throw new ArgumentException("Unexpected opType", "opType");
            }
        }
    }
}
