using UnityEngine;
using System;

/// <summary>
/// One side of an event condition: either a literal string or a live Object.Behavior.Expression
/// reference resolved by name.
/// </summary>
public class KEventBoolExpValue
{
    public KObject watchedObject;
    public string behaviorName;
    public string expressionName;
	public string value;

    public KEventBoolExpValue()
    {

    }

    /// <summary>
    /// Only one-part and three-part dotted strings are recognised; any other count leaves all
    /// fields unchanged, so "1.5" is not read as a literal.
    /// </summary>
    public void Parse(string propertyDesc)
    {
        string [] splitType = propertyDesc.Split('.');
        if (splitType.Length == 1)
        {
            value = splitType[0];
        }
        else if (splitType.Length == 3)
        {
            // Resolved once at parse time; an unknown name leaves watchedObject null and the value
            // falls back to the literal, which is also null here.
            watchedObject = KBaseEnviromentManager.GetInstance().GetObject(splitType[0]);
            behaviorName = splitType[1];
            expressionName = splitType[2];
        }
    }

    public override string ToString()
    {
        // All three parts must be set to print the reference form; otherwise the literal is
        // returned.
        if (watchedObject != null && behaviorName != null && expressionName != null)
        {
			return watchedObject.Name + "." + behaviorName + "." + expressionName;
        }
        return value;
    }

    public object GetValue()
    {
        if (watchedObject != null && behaviorName != null && expressionName != null)
        {
			// Throws if the watched object no longer has a behaviour with this name, since the
			// result is used without a null check.
			KBehavior  behavior = watchedObject.GetBehaviorByName(behaviorName);
            object value = behavior.InvokeMethod(expressionName, null);
            return value;
        }
        return value;
    }

    /// <summary>
    /// The left operand's runtime type picks the comparison; a string right operand is parsed into
    /// that type, so a bad literal throws. Any other left type, including null, yields -1, which
    /// reads as "less than".
    /// </summary>
    static int Compare(object l, object r)
    {
        // Ordinal-style string CompareTo can return values other than -1, 0 or 1, and the
        // operators below test for exactly -1 or 1.
        if (l is string)
        {
            string lValue = l.ToString();
            string rValue = r.ToString();

            return lValue.CompareTo(rValue);
        }
        else if (l is bool)
        {
            bool lValue = (bool)l;
            bool rValue;
            if (r.GetType() == typeof(string))
            {
                rValue = bool.Parse(r.ToString());
            }
            else
            {
                rValue = (bool)r;
            }
            return lValue.CompareTo(rValue);
        }
        else if (l is int)
        {
            int lValue = (int)l;
            int rValue;
            if (r.GetType() == typeof(string))
            {
                rValue = int.Parse(r.ToString());
            }
            else
            {
                rValue = (int)r;
            }
            return lValue.CompareTo(rValue);
        }
        else if (l is float)
        {
            float lValue = (float)l;
            float rValue;
            if (r.GetType() == typeof(string))
            {
                rValue = float.Parse(r.ToString());
            }
            else
            {
                rValue = (float)r;
            }
            return lValue.CompareTo(rValue);
        }
        else if (l is Vector3)
        {
            Vector3 lValue = (Vector3)l;
            Vector3 rValue;
            if (r.GetType() == typeof(string))
            {
                rValue = KUtils.ParseVector3(r.ToString());
            }
            else
            {
                rValue = (Vector3)r;
            }

            // Vectors only support equality; any mismatch reports 1, so < is always false and > is
            // true whenever they differ.
            if (lValue.Equals(rValue))
            {
                return 0;
            }
            return 1;
        }

        return -1;
    }

    /// <summary>
    /// A null operand throws here, because GetValue is called on it directly.
    /// </summary>
    public static bool operator ==(KEventBoolExpValue l, KEventBoolExpValue r)
    {
        return 0 == Compare(l.GetValue(), r.GetValue());
    }

    public static bool operator !=(KEventBoolExpValue l, KEventBoolExpValue r)
    {
        return !(0 == Compare(l.GetValue(), r.GetValue()));
    }

    public static bool operator <(KEventBoolExpValue l, KEventBoolExpValue r)
    {
        return -1 == Compare(l.GetValue(), r.GetValue());
    }

    public static bool operator <=(KEventBoolExpValue l, KEventBoolExpValue r)
    {
        int comp = Compare(l.GetValue(), r.GetValue());
        return comp == 0 || -1 == comp;
    }

    public static bool operator >(KEventBoolExpValue l, KEventBoolExpValue r)
    {
        int comp = Compare(l.GetValue(), r.GetValue());
        return 1 == comp;
    }

    public static bool operator >=(KEventBoolExpValue l, KEventBoolExpValue r)
    {
        int comp = Compare(l.GetValue(), r.GetValue());
        return comp == 0 || 1 == comp;
    }

    public override bool Equals(object obj)
    {
        // Throws on a null argument instead of returning false.
        if (obj.GetType() != typeof(KEventBoolExpValue))
        {
            return false;
        }

        return this == (KEventBoolExpValue)obj;
    }

    public override int GetHashCode()
    {
        if (watchedObject != null && behaviorName != null && expressionName != null)
        {
            // Combines all three parts so the reference form hashes differently from the literal
            // form.
            return expressionName.GetHashCode() + behaviorName.GetHashCode() * watchedObject.GetHashCode();
        }
        return value.GetHashCode();
    }
}
