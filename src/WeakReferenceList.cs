/*
 * Keeps a list of objects through weak references, so being listed does not keep them alive, and
 * visits only the ones still alive. ForEach prunes collected entries as it goes, and the generic
 * subclass adds typed wrappers.
 */
using System;
using System.Collections.Generic;

public class WeakReferenceList
{
    public void Add(object target)
    {
        if (_weakReferences == null)
        {
            _weakReferences = new List<WeakReference>();
            _newWeakReferences = new List<WeakReference>();
        }

        _weakReferences.Add(new WeakReference(target));
    }

    public void ForEach(Action<object> action)
    {
        if (_weakReferences == null)
        {
            return;
        }

        // Live references are copied into the spare list, which is then swapped in, so dead
        // references drop out and both lists are reused instead of reallocated.
        _newWeakReferences.Clear();

        foreach (WeakReference weakReference in _weakReferences)
        {
            object target = weakReference.Target;
            if (target != null)
            {
                action(target);
                _newWeakReferences.Add(weakReference);
            }
        }

        // swap weakReferences and newWeakReferences
        List<WeakReference> temp = _weakReferences;
        _weakReferences = _newWeakReferences;
        _newWeakReferences = temp;
    }

    private List<WeakReference> _weakReferences;
    private List<WeakReference> _newWeakReferences;
}

public class WeakReferenceList<T> : WeakReferenceList
{
    public T Add(T target)
    {
        base.Add(target);
        return target;
    }

    public void ForEach(Action<T> action)
    {
        base.ForEach(target => action((T)target));
    }
}
