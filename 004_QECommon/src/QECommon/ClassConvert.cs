using System;
using System.Runtime.InteropServices;

namespace QECommon
{
    /// <summary>
    /// Converts the context pointer that the native libraries hand back (a GCHandle) to its object.
    /// </summary>
    public static class ClassConvert
    {
        public static T IntPtrToClass<T>(this IntPtr context) where T : class
        {
            return (T)GCHandle.FromIntPtr(context).Target;
        }
    }
}
