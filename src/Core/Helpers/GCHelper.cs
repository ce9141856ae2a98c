using System;

namespace LansaLin.Core.Helpers
{
    public static class GCHelper
    {
        /// <summary>
        /// Disposes the object the field holds, if any, and clears the field.
        /// </summary>
        public static void DisposeIfNotNull<T>(ref T obj) where T : class, IDisposable
        {
            if (obj == null)
                return;

            obj.Dispose();
            obj = null;
        }
    }
}
