using System;
using System.Runtime.InteropServices;

namespace UnsafeMemAllocator
{
	/// <summary>
	/// Hands out blocks of native memory for sample data, zeroed, and takes them back.
	/// Thread-safe; also called from finalizers.
	/// </summary>
	public static unsafe class Allocator
	{
		public static void* getMemory(int floats) {
			int bytes = floats * sizeof(float);
			IntPtr p = Marshal.AllocHGlobal(bytes);
			byte* b = (byte*) p;
			// AllocHGlobal does not clear the block, so it is zeroed byte by byte before it is
			// handed out.
			for (int i = 0; i < bytes; i++) b[i] = 0;
			return (void*) p;
		}

		public static void retMemory(void* p, int floats) {
			// A null pointer is ignored.
			if (p != null) Marshal.FreeHGlobal((IntPtr) p);
		}
	}
}
