using System;
using System.Runtime.InteropServices;

namespace StreamLib.Effects
{
    public static class ArrayExtensions
    {
        /// <summary>
        /// Both fields share one reference slot, so the byte array can be read as a float array
        /// without copying.
        /// </summary>
        [StructLayout(LayoutKind.Explicit)]
        private struct ByteFloatView
        {
            [FieldOffset(0)] public byte[] Bytes;
            [FieldOffset(0)] public float[] Floats;
        }

        /// <summary>
        /// Hands over a float view of the same memory: what is written through it lands in the
        /// byte array. Its Length is still the byte count, so only the first Length / 4 floats
        /// are the array's.
        /// </summary>
        public static void AsFloatArray(this byte[] array, Action<float[]> use)
        {
            var view = new ByteFloatView { Bytes = array };
            use(view.Floats);
        }
    }
}
