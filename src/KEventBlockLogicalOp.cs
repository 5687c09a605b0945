/*
 * A logic block: And and Or combine the two truth values on top of KEventManager's stack, while
 * Else ends the sentence when the top value is true. It converts to and from JSON tagged with Type
 * "LogicBlock".
 */
using WyrmTale;

using System;
using UnityEngine;

public class KEventBlockLogicalOp : KEventBlock {

    public enum LogicalOperator
    {
        And,
        Or,
        Else
    }

    public LogicalOperator logicalOperator;

    public KEventBlockLogicalOp()
    {
    }

    /// <summary>
    /// Anything other than And, Else included, gives the OR of both inputs.
    /// </summary>
    public bool CalculateLogicalOperation(bool b1, bool b2)
    {
        if (logicalOperator == LogicalOperator.And)
        {
            return b1 && b2;
        }
        return b1 || b2;
    }

    /// <summary>
    /// Matching is exact and case-sensitive; any other string, null included, becomes Else.
    /// </summary>
    public void Parse(string s)
    {
        if(s == "And")
            logicalOperator = KEventBlockLogicalOp.LogicalOperator.And;
		else if(s == "Or")
            logicalOperator = KEventBlockLogicalOp.LogicalOperator.Or;
        else
            logicalOperator = KEventBlockLogicalOp.LogicalOperator.Else;
    }

    public override string BlockText()
    {
        return logicalOperator.ToString();
    }

	public static implicit operator JSON (KEventBlockLogicalOp value) {
		return new JSON () {
			{ "Type", "LogicBlock" },
			{ "Logical Operator", value.logicalOperator.ToString() }
		};
	}

	/// <summary>
	/// Enum.Parse throws when the stored name is not an operator name.
	/// </summary>
	public static explicit operator KEventBlockLogicalOp (JSON value) {
		return new KEventBlockLogicalOp () {
			logicalOperator = (KEventBlockLogicalOp.LogicalOperator)Enum.Parse(typeof(KEventBlockLogicalOp.LogicalOperator),value.ToString("Logical Operator"))
		};
	}

    public override bool IsValid()
    {
        return true;
    }
}
