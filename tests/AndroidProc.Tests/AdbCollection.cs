using System;
using System.Diagnostics;
using System.IO;
using System.Threading;
using Xunit;

namespace AndroidProc.Tests
{
	/// <summary>
	/// Tests that use the one adb server run one after another.
	/// </summary>
	[CollectionDefinition("adb", DisableParallelization = true)]
	public class AdbCollection
	{
		/// <summary>
		/// A new folder for a stand-in device: its build.prop and the file sdcard/data.bin.
		/// </summary>
		public static string NewDeviceFolder()
		{
			string folder = Path.Combine(Path.GetTempPath(), "standin-" + Guid.NewGuid().ToString("N"));
			Directory.CreateDirectory(Path.Combine(folder, "system"));
			Directory.CreateDirectory(Path.Combine(folder, "sdcard"));
			File.WriteAllText(Path.Combine(folder, "system", "build.prop"), "ro.product.manufacturer=Acme\nro.product.model=Stand In\nro.build.version.release=13\n");
			byte[] data = new byte[300 * 1024];
			new Random(7).NextBytes(data);
			File.WriteAllBytes(Path.Combine(folder, "sdcard", "data.bin"), data);
			return folder;
		}

		public static bool WaitFor(Func<bool> condition, int milliseconds)
		{
			Stopwatch watch = Stopwatch.StartNew();
			while (!condition())
			{
				if (watch.ElapsedMilliseconds > milliseconds)
				{
					return false;
				}
				Thread.Sleep(50);
			}
			return true;
		}
	}
}
