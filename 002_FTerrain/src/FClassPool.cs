using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Object Class pool. Be sure to define an object reset.
/// </summary>
public class FClassPool<T> : Queue<T> where T : new()
{
    #region Singleton
    private static FClassPool<T> m_sharedPool = null;
    #endregion

    private int m_Allocated = 0;

    public bool isFixed;
    public bool throwExceptionWhenEmpty;

    #region ctor
    private FClassPool() : base()
    {
    }

    public FClassPool(int capacity) : base(capacity)
    {
    }
    #endregion

    // Singleton instance
    public static FClassPool<T> sharedPool
    {
        get
        {
            if (m_sharedPool == null)
            {
                m_sharedPool = new FClassPool<T>();
            }

            return m_sharedPool;
        }
    }

    public int Allocated
    {
        get { return m_Allocated; }
    }

    #region API
    public void PreAllocate(int count, Delegate initializer = null)
    {
        if (count > 0)
        {
            bool doInit = (initializer != null);

            GC.Collect(0);

            for (int i = 0; i < count; ++i)
            {
                T instance = new T();

                if (doInit)
                {
                    initializer(instance);
                }

                Enqueue(instance);
            }
        }
    }

    public new void Clear()
    {
        if (Count > 0)
        {
            base.Clear();
        }
    }
    #endregion

    private new T Dequeue()
    {
        return base.Dequeue();
    }

    private new void Enqueue(T item)
    {
        base.Enqueue(item);
    }

    public T Alloc()
    {
        if (Count == 0)
        {
            if (isFixed)
            {
                if (throwExceptionWhenEmpty)
                {
                    throw new InvalidOperationException("Class Pool for type " + typeof(T).FullName + " is empty");
                }
                else
                {
                    return default(T);
                }
            }
            else
            {
                m_Allocated++;
                return new T();
            }
        }
        else
        {
            m_Allocated++;
            return Dequeue();
        }
    }

    public void Release(T item)
    {
        if (item != null)
        {
#if UNITY_EDITOR
            if (Contains(item))
            {
                Debug.LogError("Object <" + item.ToString() + "> already freed.");
            }
#endif
            --m_Allocated;
            Enqueue(item);
        }
    }

    public delegate void Delegate(T item);
}
