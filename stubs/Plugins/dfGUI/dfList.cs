// Stand-in for dfGUI's dfList<T>: a List<T> that can be taken from and given back to a pool.
using System.Collections.Generic;

public class dfList<T> : List<T>, IPoolable
{
    static readonly Queue<dfList<T>> pool = new Queue<dfList<T>>();

    public void Release()
    {
        Clear();
        pool.Enqueue(this);
    }
}
