using System;

/// <summary>
/// This is a typed wrapper that casts each target back to T.
/// </summary>
public class WeakReferenceList<T> : WeakReferenceList
{
    public T Add(T target)
    {
        base.Add(target);
        return target;
    }

    public void ForEach(Action<T> action)
    {
        // The cast throws if the list holds a target that is not a T.
        base.ForEach(target => action((T)target));
    }
}
