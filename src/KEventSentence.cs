using WyrmTale;

using System.Collections.Generic;

/// <summary>
/// A rule: condition blocks in postfix order followed by action blocks.
/// </summary>
public class KEventSentence {

	public string name;

	List<KEventBlock> conditions;
	List<KEventBlock> actions;

    public KEventSentence()
    {
		conditions = new List<KEventBlock>();
		actions = new List<KEventBlock> ();
    }

    public List<KEventBlock> Conditions
    {
        get { return conditions; }
    }

    public List<KEventBlock> Actions
    {
        get { return actions; }
    }

    public void AddCondition(KEventBlock e)
    {
        conditions.Add(e);
    }

    public void AddAction(KEventBlock e)
    {
        actions.Add(e);
    }

    public void RemoveCondition(KEventBlock e)
    {
        conditions.Remove(e);
    }

    public void RemoveAction(KEventBlock e)
    {
        actions.Remove(e);
    }

    /// <summary>
    /// Returns a new list with conditions first, then actions, which is the order Update evaluates
    /// them in.
    /// </summary>
    public List<KEventBlock> GetBlocks()
    {
        List<KEventBlock> l = new List<KEventBlock>(conditions);
        l.AddRange(actions);
        return l;
    }

    /// <summary>
    /// Deep enough copy that editing the copy's block lists or blocks does not touch the original;
    /// block fields are still shallow copied.
    /// </summary>
    public KEventSentence Copy()
    {
        var e = (KEventSentence)MemberwiseClone();

        e.conditions = new List<KEventBlock>();
        e.actions = new List<KEventBlock>();

        foreach (var c in conditions)
        {
            e.AddCondition(c.Copy());
        }

        foreach (var a in actions)
        {
            e.AddAction(a.Copy());
        }

        return e;
    }

	/// <summary>
	/// Returns null for the whole sentence if any block is a type other than phrase or logical op,
	/// such as a bool expression.
	/// </summary>
	public static implicit operator JSON (KEventSentence value) {

		List<JSON> conditions = new List<JSON> ();
		foreach (var c in value.Conditions) {
			JSON json;
			if (c.GetType () == typeof(KEventBlockPhrase)) {
				json = (KEventBlockPhrase)c;
			} else if (c.GetType () == typeof(KEventBlockLogicalOp)) {
				json = (KEventBlockLogicalOp)c;
			} else {
				//Not supported
				return null;
			}

			if (json != null) {
				conditions.Add (json);
			}
		}

		List<JSON> actions = new List<JSON> ();
		foreach (var a in value.Actions) {
			JSON json;
			if (a.GetType () == typeof(KEventBlockPhrase)) {
				json = (KEventBlockPhrase)a;
			} else if (a.GetType () == typeof(KEventBlockLogicalOp)) {
				json = (KEventBlockLogicalOp)a;
			} else {
				//Not supported
				return null;
			}

			if (json != null) {
				actions.Add (json);
			}
		}


		return new JSON () {
			{ "name", value.name },
			{ "Conditions", conditions.ToArray () },
			{ "Actions", actions.ToArray () }
		};
	}

	/// <summary>
	/// Any unknown block type makes the whole result null. Null entries are skipped.
	/// </summary>
	public static explicit operator KEventSentence (JSON value) {

		KEventSentence e = new KEventSentence ();
		foreach (JSON c in value.ToArray<JSON>("Conditions")) {
			if(c == null) continue;
			KEventBlock block;
			if (c.ToString ("Type") == "ActionBlock") {
				block = (KEventBlockPhrase)c;
			} else if (c.ToString ("Type") == "LogicBlock") {
				block = (KEventBlockLogicalOp)c;
			} else {
				//Not supported
				return null;
			}
			e.AddCondition (block);
		}

		foreach (JSON a in value.ToArray<JSON>("Actions")) {
			if(a == null) continue;
			KEventBlock block;
			if (a.ToString ("Type") == "ActionBlock") {
				block = (KEventBlockPhrase)a;
			} else if (a.ToString ("Type") == "LogicBlock") {
				block = (KEventBlockLogicalOp)a;
			} else {
				//Not supported
				return null;
			}
			e.AddAction (block);
		}

		e.name = value.ToString ("name");

		return e;
	}

    /// <summary>
    /// A single invalid block disables the whole sentence, so Update skips it.
    /// </summary>
    public bool IsValid()
    {
		var blocks = GetBlocks ();
		foreach (var block in blocks) {
			if (!block.IsValid ())
				return false;
		}
        return true;
    }
}
