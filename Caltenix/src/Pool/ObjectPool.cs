/*
 * Hands out pooled objects under a single lock on m_Free. Get takes a free object, creates a new
 * one while fewer than m_MaxSize exist, or else waits. FreeObject releases an object, pushes it
 * back and wakes one waiter. Callers get and return the GetInnerObject() value, and m_Busy maps it
 * back to the pooled object, so a value Get never handed out is ignored on return.
 */
using System;
using System.Collections.Generic;
using System.Threading;

namespace Caltenix.Pool
{
    /// <summary>
    /// 线程安全的对象池：创建时建立createSize个对象，最多maxSize个；池满时Get等待对象归还
    /// </summary>
    public class ObjectPool<T> where T : IDynamicObject<T>, new()
    {
        private object m_Param;
        private int m_MaxSize;
        /// <summary>
        /// Counts live objects, both free and busy. It drops when an invalid object is discarded,
        /// which makes room to create a replacement.
        /// </summary>
        private int m_Count;
        private Stack<T> m_Free = new Stack<T>();
        private Dictionary<T, T> m_Busy = new Dictionary<T, T>();

        public ObjectPool(object param, int createSize, int maxSize)
        {
            m_Param = param;
            m_MaxSize = maxSize;
            lock (m_Free)
            {
                // Creation stops at maxSize, so createSize 10 with maxSize 4 builds 4 objects.
                for (int i = 0; i < createSize && m_Count < m_MaxSize; i++)
                {
                    m_Free.Push(CreateObject());
                }
            }
        }

        private T CreateObject()
        {
            T obj = new T();
            obj.Create(m_Param);
            m_Count++;
            return obj;
        }

        /// <summary>
        /// 取得一个可用对象
        /// </summary>
        public T Get()
        {
            lock (m_Free)
            {
                while (true)
                {
                    T obj;
                    if (m_Free.Count > 0)
                    {
                        obj = m_Free.Pop();
                        if (!obj.IsValidate())
                        {
                            m_Count--;
                            continue;
                        }
                    }
                    else if (m_Count < m_MaxSize)
                    {
                        obj = CreateObject();
                    }
                    else
                    {
                        // Wait gives up the lock until a FreeObject pulse arrives, then the loop
                        // checks the free stack again.
                        Monitor.Wait(m_Free);
                        continue;
                    }
                    T inner = obj.GetInnerObject();
                    m_Busy[inner] = obj;
                    return inner;
                }
            }
        }

        /// <summary>
        /// 将对象归还到池中
        /// </summary>
        public void FreeObject(T inner)
        {
            lock (m_Free)
            {
                T obj;
                if (!m_Busy.TryGetValue(inner, out obj))
                    return;
                m_Busy.Remove(inner);
                try
                {
                    obj.Release();
                }
                finally
                {
                    // Pushing and pulsing sit in finally, so the object goes back and a waiter
                    // wakes even if Release throws.
                    m_Free.Push(obj);
                    Monitor.Pulse(m_Free);
                }
            }
        }
    }
}
