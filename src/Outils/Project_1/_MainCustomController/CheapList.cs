/*
 * Stores items in an array of slots. Add reuses the last freed slot, or else takes the next one,
 * growing the array to twice its length plus one when full. Remove empties a slot only if it still
 * holds that item, then pushes the slot onto the free stack. GetNext walks the used list by a
 * counter, giving each live slot in the order it was added. The two extension classes let callers
 * use out parameters instead.
 */
using System.Collections.Generic;

// Slots that keep their index while others come and go: Add gives the slot, Remove frees it
public class CheapList<T> where T : class
{
    private T[] items;
    private readonly List<int> used;
    private readonly Stack<int> free = new Stack<int>();

    public CheapList(int capacity)
    {
        items = new T[capacity];
        used = new List<int>(capacity);
    }

    public int Count
    {
        get { return used.Count; }
    }

    public int Add(T item)
    {
        int index;
        if (free.Count > 0)
        {
            index = free.Pop();
        }
        else
        {
            // When no slot is free, the used slots are exactly 0 to Count-1, so Count is the next
            // unused slot.
            index = used.Count;
            if (index >= items.Length)
            {
                // Growing from a capacity of 0 gives 1, then 3, then 7.
                System.Array.Resize(ref items, items.Length * 2 + 1);
            }
        }
        items[index] = item;
        used.Add(index);
        return index;
    }

    public void Remove(int index, T item)
    {
        // A stale index whose slot now holds another item is ignored, so a slot freed and reused
        // is not cleared twice.
        if (index < 0 || index >= items.Length || items[index] != item)
        {
            return;
        }
        items[index] = null;
        used.Remove(index);
        free.Push(index);
    }

    public void Clear()
    {
        System.Array.Clear(items, 0, items.Length);
        used.Clear();
        free.Clear();
    }

    // counter: how many items were gone through; index: the slot of the item given
    public bool GetNext(ref int counter, ref int index, ref T item)
    {
        // A counter at or past Count ends the walk with a null item.
        if (counter < 0 || counter >= used.Count)
        {
            item = null;
            return false;
        }
        index = used[counter];
        item = items[index];
        counter++;
        return true;
    }
}

public static class CheapListOutItem
{
    public static bool GetNext<T>(this CheapList<T> list, ref int counter, ref int index, out T item) where T : class
    {
        item = null;
        return list.GetNext(ref counter, ref index, ref item);
    }
}

public static class CheapListOutIndex
{
    public static bool GetNext<T>(this CheapList<T> list, ref int counter, out int index, out T item) where T : class
    {
        index = -1;
        item = null;
        return list.GetNext(ref counter, ref index, ref item);
    }
}
