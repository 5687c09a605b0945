/*
 * Holds one operand of an event condition, either literal text or a live reference to an
 * expression on an object's behavior, and compares two operands by the values they give at the
 * moment of comparison. Parse fills it from text, GetValue reads it, and each comparison operator
 * passes both values to Compare, which picks a typed comparison from the left value's type.
 * ToString writes a reference back in the form Parse reads.
 */
using UnityEngine;
using System;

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
    /// A three-part dotted string is a reference; any other string, such as "1.5", is a literal.
    /// </summary>
    public void Parse(string propertyDesc)
    {
        string [] splitType = propertyDesc.Split('.');
        if (splitType.Length != 3)
        {
            // Anything else is kept as text, such as "1.5" or "a.b.c.d"; the reference fields are
            // left as they were.
            value = propertyDesc;
        }
        else if (splitType.Length == 3)
        {
            // The first part is looked up as an object name once, here; the other two parts stay
            // text and are resolved on each GetValue.
            watchedObject = KBaseEnviromentManager.GetInstance().GetObject(splitType[0]);
            behaviorName = splitType[1];
            expressionName = splitType[2];
        }
    }

    public override string ToString()
    {
        // References print in the dotted form Parse reads, using the object's current Name;
        // literals print their text.
        if (watchedObject != null && behaviorName != null && expressionName != null)
        {
			return watchedObject.Name + "." + behaviorName + "." + expressionName;
        }
        return value;
    }

    public object GetValue()
    {
        // Reads the expression again on every call by invoking the named method on the named
        // behavior with no arguments, so comparisons see live values.
        if (watchedObject != null && behaviorName != null && expressionName != null)
        {
			KBehavior  behavior = watchedObject.GetBehaviorByName(behaviorName);
            return behavior.InvokeMethod(expressionName, null);
        }
        return value;
    }

    /// <summary>
    /// A string on the right is parsed into the left value's type: int 5 against literal "3" parses
    /// 3 and gives a positive result. A literal on the left stays a string, so "10" against int 9
    /// compares the text "10" with "9" and comes out below.
    /// </summary>
    static int Compare(object l, object r)
    {
        // String CompareTo can return values other than -1, 0 or 1, so the operators below test
        // only the sign.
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

            // Vectors have no order here: equal gives 0 and anything else 1, so < is never true
            // and > only means unequal.
            if (lValue.Equals(rValue))
            {
                return 0;
            }
            return 1;
        }

        // Any other left type, null included, gives -1, so == is false while < and <= are true.
        return -1;
    }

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
        return Compare(l.GetValue(), r.GetValue()) < 0;
    }

    public static bool operator <=(KEventBoolExpValue l, KEventBoolExpValue r)
    {
        return Compare(l.GetValue(), r.GetValue()) <= 0;
    }

    public static bool operator >(KEventBoolExpValue l, KEventBoolExpValue r)
    {
        return Compare(l.GetValue(), r.GetValue()) > 0;
    }

    public static bool operator >=(KEventBoolExpValue l, KEventBoolExpValue r)
    {
        return Compare(l.GetValue(), r.GetValue()) >= 0;
    }

    public override bool Equals(object obj)
    {
        if (obj.GetType() != typeof(KEventBoolExpValue))
        {
            return false;
        }

        // Only another KEventBoolExpValue can be equal, and then by the current values through ==,
        // not by its fields.
        return this == (KEventBoolExpValue)obj;
    }

    public override int GetHashCode()
    {
        if (watchedObject != null && behaviorName != null && expressionName != null)
        {
            // Hashes the value read, as text, like a literal of it, since Equals compares values.
            object current = GetValue();
            return current == null ? 0 : current.ToString().GetHashCode();
        }
        return value == null ? 0 : value.GetHashCode();
    }
}
