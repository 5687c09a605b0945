/*
 * Compares two expression values with one relational operator; KEventManager.Update evaluates
 * valid instances and pushes the result onto its truth stack.
 */
using WyrmTale;

using UnityEngine;

public class KEventBlockBoolExp : KEventBlock {

    public enum RelationalOperation
    {
        Equal,
        NotEqual,
        GreaterThanOrEqual,
        LessThanOrEqual,
        GreaterThan,
        LessThan
    }

    public KEventBoolExpValue leftExpVal;
    public KEventBoolExpValue rightExpVal;
    public RelationalOperation relationalOperation;

    public KEventBlockBoolExp()
    {
    }

    /// <summary>
    /// Uses the comparison operators defined on KEventBoolExpValue; an operator value outside the
    /// enum falls through and yields false.
    /// </summary>
    public bool CalculateBoolExpression()
    {
        switch (relationalOperation)
        {
            case RelationalOperation.Equal:
                return leftExpVal == rightExpVal;
            case RelationalOperation.NotEqual:
                return leftExpVal != rightExpVal;
            case RelationalOperation.GreaterThanOrEqual:
                return leftExpVal >= rightExpVal;
            case RelationalOperation.LessThanOrEqual:
                return leftExpVal <= rightExpVal;
            case RelationalOperation.GreaterThan:
                return leftExpVal > rightExpVal;
            case RelationalOperation.LessThan:
                return leftExpVal < rightExpVal;
        }
        return false;
    }

    /// <summary>
    /// Both values are dereferenced, so IsValid must hold before this is called; the operator
    /// prints as its enum name, such as GreaterThan.
    /// </summary>
    public override string BlockText()
    {
        return "if " + leftExpVal.ToString() + " " + relationalOperation + " " + rightExpVal.ToString();
    }

    public override bool IsValid()
    {
        // Compared as objects: the value type's own == and != read both sides' values.
        return (object)leftExpVal != null && (object)rightExpVal != null;
    }
}
