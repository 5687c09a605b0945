/// <summary>
/// Base for event blocks: a validity check, optional display text (null here) and a shallow copy.
/// </summary>
public abstract class KEventBlock {

    public abstract bool IsValid();

    public virtual string BlockText()
    {
        return null;
    }

    public KEventBlock Copy()
    {
        return (KEventBlock)MemberwiseClone();
    }
}
