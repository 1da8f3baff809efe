/*
 * Suppresses the echo of changes this side made itself. SetValue runs an action and, if it
 * succeeds, records the value with a timestamp. OnValueChanged later drops records older than the
 * interval. If a matching record remains, it consumes that record and skips the notification
 * action; otherwise the action runs. The float and double subclasses compare values with an
 * absolute tolerance instead of exact equality.
 */
using System;
using System.Numerics;
using System.Runtime.CompilerServices;

namespace QECommon
{
    internal class Debounce<_ValueType>
    {
        private struct Item
        {
            public DateTime Timestamp;
            public _ValueType Value;
            public Item(DateTime time, _ValueType value)
            {
                Timestamp = time;
                Value = value;
            }
        }
        private List<Item> m_ValueSetList;
        private readonly TimeSpan TIME_THRESHOULD;

        public Debounce(UInt32 interval)
        {
            m_ValueSetList = new List<Item>();
            TIME_THRESHOULD = TimeSpan.FromMilliseconds(interval);
        }

        public bool SetValue(_ValueType value, Func<bool> action)
        {
            if (action())
            {
                lock (m_ValueSetList)
                {
                    // The timestamp is taken after the action returns, so the interval counts from
                    // the completed set.
                    m_ValueSetList.Add(new Item(DateTime.Now, value));
                }
                return true;
            }
            else
            {
                return false;
            }
        }

        public _ReturnValue SetValue<_ReturnValue>(_ValueType value, _ReturnValue sucessValue, Func<_ReturnValue> action)
        {
            var ret = action();

            // Records the value only when the action's result equals the given success value.
            if (Object.Equals(ret, sucessValue))
            {
                lock (m_ValueSetList)
                {
                    m_ValueSetList.Add(new Item(DateTime.Now, value));
                }
            }
 
            return ret;
        }

        public void OnValueChanged(_ValueType value, Action action)
        {
            lock (m_ValueSetList)
            {
                var timeNow = DateTime.Now;
                // With a 500 ms interval: a set at t=0 followed by a notification at t=200 is
                // suppressed, but a notification at t=600 finds no record and runs the action.
                m_ValueSetList.RemoveAll((Item item) => { return timeNow - item.Timestamp > TIME_THRESHOULD; });
                var index = m_ValueSetList.FindIndex((p) => { return Equals(p.Value, value); });
                if (index >= 0)
                {
                    // Each record absorbs one notification. Two sets of 5 suppress two
                    // notifications of 5, and a third one runs the action.
                    m_ValueSetList.RemoveAt(index);
                    return;
                }
            }
 
            // Runs outside the lock, so the action may call SetValue without blocking.
            action();
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        virtual protected bool Equals(_ValueType x, _ValueType y)
        {
            return Object.Equals(x, y);
        }
    }

    internal class NumberDebounce<_ValueType> : Debounce<_ValueType> where _ValueType: INumber<_ValueType>
    {
        public NumberDebounce(UInt32 interval) : base(interval)
        {
        }
    }

    internal class FloatDebounce : NumberDebounce<float>
    {
        public FloatDebounce(UInt32 interval) : base(interval)
        {
        }

        override protected bool Equals(float x, float y)
        {
            // Values less than 1e-6 apart count as the same value.
            return Math.Abs(x - y) < FLOAT_EPSILON;
        }

        private const float FLOAT_EPSILON = 1e-6F;
    }

    internal class DoubleDebounce : NumberDebounce<double>
    {
        public DoubleDebounce(UInt32 interval) : base(interval)
        {
        }
        override protected bool Equals(double x, double y)
        {
            return Math.Abs(x - y) < DOUBLE_EPSILON;
        }

        private const double DOUBLE_EPSILON = 1e-9;
    }
}
