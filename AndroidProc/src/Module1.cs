/*
 * Holds the interop helpers and adb plumbing that the other classes call. An exit lock guards two
 * growable native lists of function pointers; _initatexit_m or _initatexit_app_domain allocates
 * them and _atexit_helper appends to them. AdbRun starts adb and maps its exit code and messages
 * to AdbSdkError. StartListenAndroidDevice polls "adb devices" through ListenAndroidDevice, which
 * compares each listing with the last one and sends every change as JSON to the callback.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Runtime.InteropServices;
using System.Security;
using System.Text.Json;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;
using AndroidProc;

internal partial class Module1
{
	/// <summary>
	/// Leaves the monitor only if the lock object exists and reports whether it did; Monitor.Exit
	/// still throws when this thread does not hold the lock.
	/// </summary>
	[SecurityCritical]
	[DebuggerStepThrough]
	[return: MarshalAs(UnmanagedType.U1)]
	internal static bool ReleaseExitLock()
	{
		bool result = false;
		if (ExitLockExists())
		{
			LeaveExitLock();
			result = true;
		}
		return result;
	}

	/// <summary>
	/// Each call makes a new lock object, so after both init methods run, the later one's object is
	/// in use.
	/// </summary>
	[DebuggerStepThrough]
	[SecurityCritical]
	[return: MarshalAs(UnmanagedType.U1)]
	internal static bool InitializeExitLock()
	{
		CreateExitLock();
		return ExitLockExists();
	}

	[DebuggerStepThrough]
	[SecurityCritical]
	internal static void UninitializeExitLock()
	{
		DestroyExitLock();
	}

	/// <summary>
	/// The lock that guards the exit lists; null until CreateExitLock creates it.
	/// </summary>
	private static object s_exitLock;

	internal static void CreateExitLock()
	{
		s_exitLock = new object();
	}

	[return: MarshalAs(UnmanagedType.U1)]
	internal static bool ExitLockExists()
	{
		return s_exitLock != null;
	}

	/// <summary>
	/// Blocks until the lock is held; with s_exitLock null, Monitor.Enter throws, so an init method
	/// must run first.
	/// </summary>
	[return: MarshalAs(UnmanagedType.U1)]
	internal static bool EnterExitLock()
	{
		Monitor.Enter(s_exitLock);
		return true;
	}

	internal static void LeaveExitLock()
	{
		Monitor.Exit(s_exitLock);
	}

	internal static void DestroyExitLock()
	{
		s_exitLock = null;
	}

	/// <summary>
	/// Windows' pointer encoding has no counterpart here, so the pointer is returned unchanged.
	/// </summary>
	internal unsafe static void* EncodePointer(void* ptr)
	{
		return ptr;
	}

	/// <summary>
	/// Returns the pointer unchanged, as EncodePointer leaves it.
	/// </summary>
	internal unsafe static void* DecodePointer(void* ptr)
	{
		return ptr;
	}

	/// <summary>
	/// Appends func to the list bounded by begin and end, whose capacity in slots is
	/// *__pexit_list_size, and grows the native block when the list is full. Returns 0 when func is
	/// stored, and -1 for a null func or when memory runs out. Begin and end are written back only
	/// after the store, so a failed grow leaves the list unchanged.
	/// </summary>
	[SecurityCritical]
	internal unsafe static int _atexit_helper(delegate*<void> func, uint* __pexit_list_size, delegate*<void>** __ponexitend_e, delegate*<void>** __ponexitbegin_e)
	{
		delegate*<void> stored = null;
		if (func == null)
		{
			return -1;
		}
		if (EnterExitLock())
		{
			try
			{
				try
				{
					void* begin = DecodePointer(*__ponexitbegin_e);
					void* end = DecodePointer(*__ponexitend_e);
					// The byte distance between begin and end; with 4-byte slots, usedBytes >> 2 is the
					// number of stored entries.
					int usedBytes = (int)((nint)end - (nint)begin);
					// Grows once the stored count reaches the capacity: capacity 32 with 31
					// entries gives 31 < 31, false; with 32 entries it gives 31 < 32, true.
					if (*__pexit_list_size - 1 < ((uint)usedBytes >> 2))
					{
						try
						{
							// The grow size is capped at 2048 bytes. With a capacity of 32 slots,
							// sizeBytes is 128, so the new size is 256 bytes.
							uint sizeBytes = *__pexit_list_size * 4;
							uint growBytes;
							if (sizeBytes < 2048u)
							{
								growBytes = sizeBytes;
							}
							else
							{
								growBytes = 2048u;
							}
							IntPtr block = Marshal.ReAllocHGlobal(new IntPtr(begin), new IntPtr((int)(sizeBytes + growBytes)));
							end = (void*)((nint)block.ToPointer() + usedBytes);
							begin = block.ToPointer();
							// The slot count grows by the capacity, at most 512, matching the byte
							// growth: 32 slots become 64, and 1024 slots become 1536.
							uint size = *__pexit_list_size;
							uint growSlots;
							if (512u < size)
							{
								growSlots = 512u;
							}
							else
							{
								growSlots = size;
							}
							*__pexit_list_size = size + growSlots;
						}
						catch (OutOfMemoryException)
						{
							// Fallback after a failed grow adds 16 bytes, which is four slots; if
							// this also fails, the outer catch leaves stored null.
							IntPtr block = Marshal.ReAllocHGlobal(new IntPtr(begin), new IntPtr((int)(*__pexit_list_size * 4 + 16)));
							end = (void*)((nint)block.ToPointer() - (nint)begin + (nint)end);
							begin = block.ToPointer();
							*__pexit_list_size = *__pexit_list_size + 4;
						}
					}
					*(delegate*<void>*)end = func;
					end = (void*)((nint)end + 4);
					stored = func;
					*__ponexitbegin_e = (delegate*<void>*)EncodePointer(begin);
					*__ponexitend_e = (delegate*<void>*)EncodePointer(end);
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
		return (stored != null) ? 0 : (-1);
	}

	internal unsafe static delegate*<void>* __onexitbegin_m;

	internal unsafe static delegate*<void>* __onexitend_m;

	internal static uint __exit_list_size;

	internal unsafe static delegate*<void>* __onexitbegin_app_domain;

	internal unsafe static delegate*<void>* __onexitend_app_domain;

	internal static uint __exit_list_size_app_domain;

	[DebuggerStepThrough]
	[SecurityCritical]
	internal unsafe static int _initatexit_m()
	{
		int result = 0;
		if (InitializeExitLock())
		{
			// 128 bytes is 32 slots of 4 bytes, and begin equal to end means the list is empty.
			// Returns 0 when no lock was created.
			IntPtr intPtr = Marshal.AllocHGlobal(128);
			__onexitbegin_m = (delegate*<void>*)EncodePointer(intPtr.ToPointer());
			__onexitend_m = __onexitbegin_m;
			__exit_list_size = 32u;
			result = 1;
		}
		return result;
	}

	[DebuggerStepThrough]
	[SecurityCritical]
	internal unsafe static int _initatexit_app_domain()
	{
		if (InitializeExitLock())
		{
			IntPtr intPtr = Marshal.AllocHGlobal(128);
			__onexitbegin_app_domain = (delegate*<void>*)EncodePointer(intPtr.ToPointer());
			__onexitend_app_domain = __onexitbegin_app_domain;
			__exit_list_size_app_domain = 32u;
		}
		return 1;
	}

	[DebuggerStepThrough]
	internal static ModuleHandle GetThisModuleHandle()
	{
		return typeof(RuntimeSupport.ThisModule).Module.ModuleHandle;
	}

	/// <summary>
	/// The argument is a method metadata token, not a pointer; it is resolved in this module, and
	/// the method's native entry point is returned. A token that names no method here makes
	/// ResolveMethodHandle throw.
	/// </summary>
	[DebuggerStepThrough]
	[SecurityCritical]
	internal unsafe static delegate*<void*> ResolveFunctionPointer(delegate*<void*> methodToken)
	{
		RuntimeMethodHandle runtimeMethodHandle = GetThisModuleHandle().ResolveMethodHandle((int)methodToken);
		IntPtr functionPointer = runtimeMethodHandle.GetFunctionPointer();
		return (delegate*<void*>)functionPointer.ToPointer();
	}

	/// <summary>
	/// Byte-for-byte copy of the 24-byte value.
	/// </summary>
	internal unsafe static void JsonValueCopy(Json.Value* dest, Json.Value* src)
	{
		*dest = *src;
	}

	internal unsafe static void JsonValueDestroy(Json.Value* value)
	{
		*value = default(Json.Value);
	}

	internal unsafe static void __ExceptionPtrCopy(std.exception_ptr* dest, std.exception_ptr* src)
	{
		*dest = *src;
	}

	internal unsafe static void __ExceptionPtrDestroy(std.exception_ptr* value)
	{
		*value = default(std.exception_ptr);
	}

	/// <summary>
	/// Native memory of the given number of bytes.
	/// </summary>
	internal unsafe static void* @new(uint size)
	{
		// The memory is not initialized; callers set its contents.
		return NativeMemory.Alloc(size);
	}

	/// <summary>
	/// Runs adb from PATH with the given arguments and waits at most timeout milliseconds (0: until
	/// adb ends). adb is killed when the time runs out or when *isStop is set (isStop may be null).
	/// output is what adb wrote to stdout; adb's messages on stdout and stderr give the error code.
	/// </summary>
	internal unsafe static AdbSdkError AdbRun(string arguments, uint timeout, bool* isStop, out string output)
	{
		output = "";
		// A stop that is already set fails the call before adb starts, with output left empty.
		if (isStop != null && *isStop)
		{
			return AdbSdkError.ERROR_STATUS_FAILURE;
		}
		ProcessStartInfo startInfo = new ProcessStartInfo("adb", arguments);
		startInfo.UseShellExecute = false;
		startInfo.RedirectStandardOutput = true;
		startInfo.RedirectStandardError = true;
		Process process;
		try
		{
			// Any start failure, such as adb not being found, returns ERROR_PROCESS_CREATE.
			process = Process.Start(startInfo);
		}
		catch (Exception)
		{
			return AdbSdkError.ERROR_PROCESS_CREATE;
		}
		using (process)
		{
			// Both streams are read from the start, so adb cannot block on a full pipe while this
			// loop waits.
			Task<string> stdout = process.StandardOutput.ReadToEndAsync();
			Task<string> stderr = process.StandardError.ReadToEndAsync();
			Stopwatch watch = Stopwatch.StartNew();
			// Polls every 20 ms, and a stop wins over a timeout. Example: timeout 10000 kills adb
			// at the first poll after 10 s and returns ERROR_STATUS_TIMEOUT with output empty.
			while (!process.WaitForExit(20))
			{
				AdbSdkError result = AdbSdkError.ERROR_STATUS_SUCCESS;
				if (isStop != null && *isStop)
				{
					result = AdbSdkError.ERROR_STATUS_FAILURE;
				}
				else if (timeout != 0 && watch.ElapsedMilliseconds >= timeout)
				{
					result = AdbSdkError.ERROR_STATUS_TIMEOUT;
				}
				if (result != AdbSdkError.ERROR_STATUS_SUCCESS)
				{
					// Kill(true) also ends adb's child processes, and the wait lets the process
					// finish before disposal.
					process.Kill(true);
					process.WaitForExit();
					return result;
				}
			}
			output = stdout.Result;
			string messages = output + stderr.Result;
			// Exit code 0 is success whatever the text says. For other codes, the patterns are
			// tried in order and the first match wins, e.g. "error: device 'x' not found" gives
			// ERROR_DEVICE_NOT_EXIST.
			if (process.ExitCode == 0)
			{
				return AdbSdkError.ERROR_STATUS_SUCCESS;
			}
			if (Regex.IsMatch(messages, "device '.*' not found|no devices/emulators found"))
			{
				return AdbSdkError.ERROR_DEVICE_NOT_EXIST;
			}
			if (Regex.IsMatch(messages, "remote object '.*' does not exist"))
			{
				return AdbSdkError.ERROR_FILE_NONEXIST;
			}
			if (messages.Contains("cannot create file/directory"))
			{
				return AdbSdkError.ERROR_PATH_NOT_EXIST;
			}
			if (messages.Contains("unknown command"))
			{
				return AdbSdkError.ERROR_UNKNOW_COMMAND;
			}
			return AdbSdkError.ERROR_STATUS_FAILURE;
		}
	}

	internal unsafe static AdbSdkError AdbKillDaemon(int timeout)
	{
		// The int is cast to uint: 0 waits until adb ends, and -1 becomes 4294967295 ms.
		return AdbRun("kill-server", (uint)timeout, null, out _);
	}

	private static Thread s_listenThread;

	/// <summary>
	/// Set to end the polling thread; s_listenThread is null while nothing polls.
	/// </summary>
	private static ManualResetEvent s_listenStop;

	/// <summary>
	/// Looks at adb's device list at once, returning the failure of that first look, then about
	/// once a second on a background thread until StopListenAndroidDevice.
	/// </summary>
	internal static AdbSdkError StartListenAndroidDevice(DeviceCallbackChangedEventHandler callback)
	{
		Dictionary<string, string> states = new Dictionary<string, string>();
		AdbSdkError result = ListenAndroidDevice(callback, states);
		if (result != AdbSdkError.ERROR_STATUS_SUCCESS)
		{
			return result;
		}
		// The thread keeps the states dictionary from the first look, so it reports only later
		// changes; failed looks are ignored and polling goes on.
		ManualResetEvent stop = new ManualResetEvent(false);
		s_listenStop = stop;
		s_listenThread = new Thread(() =>
		{
			while (!stop.WaitOne(1000))
			{
				ListenAndroidDevice(callback, states);
			}
		});
		s_listenThread.IsBackground = true;
		s_listenThread.Start();
		return result;
	}

	internal static void StopListenAndroidDevice()
	{
		if (s_listenThread != null)
		{
			s_listenStop.Set();
			// Join waits for a look in progress, which can take 10 s for the listing plus 10 s for
			// each getprop.
			s_listenThread.Join();
			s_listenThread = null;
		}
	}

	/// <summary>
	/// Reports every serial whose status changed since the last look, as DeviceListenerMessage
	/// JSON, and keeps the new statuses in states.
	/// </summary>
	private unsafe static AdbSdkError ListenAndroidDevice(DeviceCallbackChangedEventHandler callback, Dictionary<string, string> states)
	{
		AdbSdkError result = AdbRun("devices", 10000u, null, out string output);
		if (result != AdbSdkError.ERROR_STATUS_SUCCESS)
		{
			return result;
		}
		Dictionary<string, string> current = new Dictionary<string, string>();
		foreach (string line in output.Split('\n'))
		{
			// Trim drops the \r of CRLF output. "List of devices attached" and blank lines have
			// one field and are skipped, while "ABC123\tdevice" maps to AuthoredConnect.
			string[] fields = line.Trim().Split('\t');
			if (fields.Length == 2)
			{
				current[fields[0]] = DeviceStatusName(fields[1]);
			}
		}
		// The union covers serials that vanished as well as new ones; ToList takes a snapshot
		// because states changes inside the loop. Example: ABC123, unauthorized before and device
		// now, sends Old UnauthoredConnect and New AuthoredConnect with three getprop values.
		foreach (string serial in states.Keys.Union(current.Keys).ToList())
		{
			string oldStatus;
			string newStatus;
			if (!states.TryGetValue(serial, out oldStatus))
			{
				oldStatus = nameof(DeviceStatus.NotConnect);
			}
			if (!current.TryGetValue(serial, out newStatus))
			{
				newStatus = nameof(DeviceStatus.NotConnect);
			}
			if (oldStatus == newStatus)
			{
				continue;
			}
			DeviceListenerMessage msg = new DeviceListenerMessage();
			msg.ActualSerial = serial;
			msg.KeySerial = serial;
			msg.OldStatus = oldStatus;
			msg.NewStatus = newStatus;
			if (newStatus == nameof(DeviceStatus.AuthoredConnect))
			{
				msg.Manufacturer = GetDeviceProp(serial, "ro.product.manufacturer");
				msg.Model = GetDeviceProp(serial, "ro.product.model");
				msg.OSVersion = GetDeviceProp(serial, "ro.build.version.release");
			}
			// A vanished serial is forgotten, so its return is reported as a new change.
			if (newStatus == nameof(DeviceStatus.NotConnect))
			{
				states.Remove(serial);
			}
			else
			{
				states[serial] = newStatus;
			}
			callback(JsonSerializer.Serialize(msg));
		}
		return result;
	}

	private static string DeviceStatusName(string adbState)
	{
		switch (adbState)
		{
		case "device":
			return nameof(DeviceStatus.AuthoredConnect);
		case "unauthorized":
			return nameof(DeviceStatus.UnauthoredConnect);
		case "offline":
			return nameof(DeviceStatus.OfflineConnect);
		// Any other adb state, such as recovery, counts as AdbConnect.
		default:
			return nameof(DeviceStatus.AdbConnect);
		}
	}

	private unsafe static string GetDeviceProp(string serial, string name)
	{
		// The result is ignored; the value is stdout trimmed of its newline, or empty when adb is
		// killed.
		AdbRun("-s " + serial + " shell getprop " + name, 10000u, null, out string value);
		return value.Trim();
	}
}
