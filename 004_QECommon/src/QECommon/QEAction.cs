/*
 * Provides thread-safe multicast callback lists, with and without one argument, which subscribers
 * join and leave through += and −=. Invoke calls every registered handler in the order added, and
 * LastInvoke calls only the most recently added one. All access locks on the instance, and the
 * finalizer checks that every handler was removed.
 */
namespace QECommon
{
    public class QEAction<T>
    {
        ~QEAction()
        {
            QEDebug.QE.Verify(m_Handlers.Count == 0);
        }

        private void AddHandler(Action<T> handler)
        {
            lock (this)
            {
                // Duplicates are allowed, so adding the same handler twice makes it run twice per
                // Invoke.
                m_Handlers.Add(handler);
            }
        }

        private void RemoveHandler(Action<T> handler)
        {
            lock (this)
            {
                // List.Remove drops only the first matching entry, so each −= undoes one +=.
                m_Handlers.Remove(handler);
            }
        }

        public void Invoke(T arg)
        {
            lock (this)
            {
                // Iterates a snapshot, so a handler that adds or removes handlers on the same
                // thread does not disturb this pass. Handlers run while the lock is held, so other
                // threads' += and −= wait until all have returned.
                Action<T>[] handlers = m_Handlers.ToArray();
                for (int i = 0; i < handlers.Length; ++i)
                {
                    handlers[i].Invoke(arg);
                }
            }
        }

        public void LastInvoke(T arg)
        {
            lock (this)
            {
                if(m_Handlers.Count > 0)
                {
                    // Runs only the most recently added handler still registered.
                    m_Handlers[m_Handlers.Count - 1].Invoke(arg);
                }
            }
        }

        /// <summary>
        /// Mutates and returns the same instance, so x += h keeps x pointing at the shared list
        /// instead of creating a copy.
        /// </summary>
        static public QEAction<T> operator +(QEAction<T> pSource, Action<T> handler)
        {
            QEDebug.QE.Verify(pSource != null);
            pSource.AddHandler(handler);
            return pSource;
        }

        static public QEAction<T> operator -(QEAction<T> pSource, Action<T> handler)
        {
            QEDebug.QE.Verify(pSource != null);
            pSource.RemoveHandler(handler);
            return pSource;
        }

        private readonly List<Action<T>> m_Handlers = new List<Action<T>>();
    }

    public class QEAction
    {
        ~QEAction()
        {
            QEDebug.QE.Verify(m_Handlers.Count == 0);
        }

        private void AddHandler(Action handler)
        {
            lock (this)
            {
                m_Handlers.Add(handler);
            }
        }

        private void RemoveHandler(Action handler)
        {
            lock (this)
            {
                m_Handlers.Remove(handler);
            }
        }

        public void Invoke()
        {
            lock (this)
            {
                Action[] handlers = m_Handlers.ToArray();
                for (int i = 0; i < handlers.Length; ++i)
                {
                    handlers[i].Invoke();
                }
            }
        }

        public void LastInvoke()
        {
            lock (this)
            {
                if (m_Handlers.Count > 0)
                {
                    m_Handlers[m_Handlers.Count - 1].Invoke();
                }
            }
        }

        static public QEAction operator +(QEAction pSource, Action handler)
        {
            QEDebug.QE.Verify(pSource != null);
            pSource.AddHandler(handler);
            return pSource;
        }

        static public QEAction operator -(QEAction pSource, Action handler)
        {
            QEDebug.QE.Verify(pSource != null);
            pSource.RemoveHandler(handler);
            return pSource;
        }

        private readonly List<Action> m_Handlers = new List<Action>();
    }
}
