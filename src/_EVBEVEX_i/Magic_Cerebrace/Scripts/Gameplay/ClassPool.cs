/*
 * Pools plain class instances. GetNextAvailable takes from the end of the available list, or makes
 * a new instance when the list is empty. The put-back methods return items to that list. With
 * trackUsed, handed-out items are also kept in used, so PutUsedAvailable can return them all at
 * once.
 */
using System.Collections.Generic;

// Reuses instances of a plain class instead of allocating new ones
public class ClassPool<T> where T : class, new()
{
    public List<T> available = new List<T>();
    public List<T> used = new List<T>();
    private bool trackUsed;

    public ClassPool(int size = 0, bool trackUsed = false)
    {
        this.trackUsed = trackUsed;
        for (int i = 0; i < size; i++)
        {
            available.Add(new T());
        }
    }

    public T GetNextAvailable()
    {
        T item;
        if (available.Count > 0)
        {
            item = available[available.Count - 1];
            available.RemoveAt(available.Count - 1);
        }
        else
        {
            item = new T();
        }
        if (trackUsed)
        {
            used.Add(item);
        }
        return item;
    }

    public void PutBackAvailable(T item)
    {
        if (item == null)
        {
            return;
        }
        if (trackUsed)
        {
            used.Remove(item);
        }
        // The Contains scan stops an item given back twice from being handed out twice, at the
        // cost of a pass over the list.
        if (!available.Contains(item))
        {
            available.Add(item);
        }
    }

    // Without the check for an item already given back
    public void PutBackAvailableSimple(T item)
    {
        if (trackUsed)
        {
            used.Remove(item);
        }
        available.Add(item);
    }

    public void PutUsedAvailable()
    {
        available.AddRange(used);
        used.Clear();
    }
}
