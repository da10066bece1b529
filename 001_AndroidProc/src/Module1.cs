using System;
using System.Diagnostics;
using System.Runtime.InteropServices;
using System.Security;

internal partial class Module1
{
	[SecurityCritical]
	[DebuggerStepThrough]
	[return: MarshalAs(UnmanagedType.U1)]
	internal static bool ReleaseExitLock()
	{
		bool result = false;
		if (crm())
		{
			crq();
			result = true;
		}
		return result;
	}

	[DebuggerStepThrough]
	[SecurityCritical]
	[return: MarshalAs(UnmanagedType.U1)]
	internal static bool InitializeExitLock()
	{
		crn();
		return crm();
	}

	[DebuggerStepThrough]
	[SecurityCritical]
	internal static void UninitializeExitLock()
	{
		cro();
	}

	[SecurityCritical]
	internal unsafe static int _atexit_helper(delegate*<void> func, uint* __pexit_list_size, delegate*<void>** __ponexitend_e, delegate*<void>** __ponexitbegin_e)
	{
		bool flag = true;
		delegate*<void> cs = null;
		if (func == null)
		{
			return -1;
		}
		// The lock is released in the finally block, so every path after this check must stay
		// inside the try.
		if (crr() == flag)
		{
			try
			{
				try
				{
					void* point = DecodePointer(*__ponexitbegin_e);
					void* point2 = DecodePointer(*__ponexitend_e);
					// The byte distance between begin and end; with 4-byte slots, num >> 2 is the
					// number of stored entries.
					int num = (int)((nint)point2 - (nint)point);
					// Grows only when the slot count is at least the capacity minus one.
					if (*__pexit_list_size - 1 < ((uint)num >> 2))
					{
						try
						{
							// The grow size is capped at 2048 bytes. With a capacity of 32 slots,
							// num2 is 128, so the new size is 256 bytes.
							uint num2 = *__pexit_list_size * 4;
							uint num3;
							if (num2 < 2048u)
							{
								num3 = num2;
							}
							else
							{
								num3 = 2048u;
							}
							IntPtr ptr = new IntPtr(point);
							IntPtr intPtr = Marshal.ReAllocHGlobal(ptr, new IntPtr((int)(num2 + num3)));
							// End is rebuilt from the byte offset because ReAllocHGlobal may move
							// the block.
							point2 = (void*)((nint)intPtr.ToPointer() + num);
							point = intPtr.ToPointer();
							uint num5 = *__pexit_list_size;
							uint num6;
							if (512u < num5)
							{
								num6 = 512u;
							}
							else
							{
								num6 = num5;
							}
							*__pexit_list_size = num5 + num6;
						}
						catch (OutOfMemoryException)
						{
							IntPtr ptr2 = new IntPtr(point);
							// After a failed grow, it retries with just room for a few more slots
							// before giving up.
							IntPtr intPtr2 = Marshal.ReAllocHGlobal(ptr2, new IntPtr((int)(*__pexit_list_size * 4 + 8)));
							point2 = (void*)((nint)intPtr2.ToPointer() - (nint)point + (nint)point2);
							point = intPtr2.ToPointer();
							*__pexit_list_size = *__pexit_list_size + 4;
						}
					}
					*(delegate*<void>*)point2 = func;
					// Each entry is assumed to take 4 bytes, matching the >> 2 and * 4 arithmetic
					// above.
					point2 = (void*)((nint)point2 + 4);
					cs = func;
					*__ponexitbegin_e = (delegate*<void>*)EncodePointer(point);
					*__ponexitend_e = (delegate*<void>*)EncodePointer(point2);
				}
				catch (OutOfMemoryException)
				{
				}
			}
			finally
			{
				ReleaseExitLock();
			}
		}
		return (cs != null) ? 0 : (-1);
	}

	[DebuggerStepThrough]
	[SecurityCritical]
	internal unsafe static int _initatexit_m()
	{
		bool flag = true;
		int result = 0;
		if (InitializeExitLock() == flag)
		{
			// 128 bytes give 32 slots of 4 bytes, which matches the size of 32 stored below.
			IntPtr intPtr = Marshal.AllocHGlobal(128);
			aic = (delegate*<void>*)EncodePointer(intPtr.ToPointer());
			// Begin equals end, so the list starts empty.
			aig = aic;
			aid = 32u;
			result = 1;
		}
		return result;
	}

	[DebuggerStepThrough]
	[SecurityCritical]
	internal unsafe static int _initatexit_app_domain()
	{
		bool flag = true;
		if (InitializeExitLock() == flag)
		{
			IntPtr intPtr = Marshal.AllocHGlobal(128);
			__onexitbegin_app_domain = (delegate*<void>*)EncodePointer(intPtr.ToPointer());
			__onexitend_app_domain = __onexitbegin_app_domain;
			__exit_list_size_app_domain = 32u;
		}
		// Returns 1 even when the lock could not be set up, unlike _initatexit_m.
		return 1;
	}

	[DebuggerStepThrough]
	internal static ModuleHandle GetThisModuleHandle()
	{
		return typeof(RuntimeSupport.ThisModule).Module.ModuleHandle;
	}

	[DebuggerStepThrough]
	[SecurityCritical]
	internal unsafe static delegate*<void*> ResolveFunctionPointer(delegate*<void*> methodToken)
	{
		// The pointer value is reinterpreted as a metadata token of this module.
		RuntimeMethodHandle runtimeMethodHandle = GetThisModuleHandle().ResolveMethodHandle((int)methodToken);
		IntPtr functionPointer = runtimeMethodHandle.GetFunctionPointer();
		return (delegate*<void*>)functionPointer.ToPointer();
	}
}
