/*
 * Waits up to 30 seconds for the device manager to report a current device once the connection
 * service is listening, then pulls the remote file named by the first argument to the local path
 * in the second and prints the result. The event handlers print each connect, disconnect and
 * change of current device. The process exits with 0 only on a successful download, with 1
 * otherwise and with 2 on wrong usage.
 */
using System;
using System.Diagnostics;
using System.Threading;
using AndroidProc;

namespace AndroidProc.Example
{
	/// <summary>
	/// Finds a device through adb, downloads one file from it, then stops listening and the adb
	/// server.
	/// </summary>
	public static class Program
	{
		public static int Main(string[] args)
		{
			if (args.Length != 2)
			{
				Console.Error.WriteLine("usage: dotnet run --project example -- <remote file> <local file>");
				return 2;
			}
			DeviceManager manager = new DeviceManager();
			manager.DeviceConnectedEvent += (sender, e) => Print("connected", e);
			manager.DeviceDisconnectedEvent += (sender, e) => Print("disconnected", e);
			manager.ActiveDeviceChangedEvent += (sender, e) => Print("current device", e);
			ConnectionService service = new ConnectionService(manager);
			service.Start();
			Stopwatch watch = Stopwatch.StartNew();
			// Polls every 100 ms, because CurrentDevice is read here while the service is what
			// reports devices to the manager.
			while (manager.CurrentDevice == null && watch.ElapsedMilliseconds < 30000)
			{
				Thread.Sleep(100);
			}
			// The AdbService is built even when no device was found, so that AdbKillService below
			// still has an instance to call.
			AdbService adb = new AdbService(manager.CurrentDevice);
			// Starting from ERROR_DEVICE_NOT_EXIST makes the no-device path end with exit code 1.
			AdbSdkError result = AdbSdkError.ERROR_DEVICE_NOT_EXIST;
			if (manager.CurrentDevice == null)
			{
				Console.WriteLine("no device found");
			}
			else
			{
				result = adb.AdbDownloadFileFromDevice(args[0], args[1]);
				Console.WriteLine("download " + args[0] + " to " + args[1] + ": " + result);
			}
			// Listening stops before the adb server is killed, and the service is disposed last.
			service.Stop();
			adb.AdbKillService();
			service.Dispose();
			return result == AdbSdkError.ERROR_STATUS_SUCCESS ? 0 : 1;
		}

		private static void Print(string what, DeviceBaseInfoEventArgs e)
		{
			DeviceBaseInfo info = e.Info;
			Console.WriteLine(what + ": " + info.Serial + ", " + info.Manufacture + " " + info.Model + ", Android " + info.OSVersion + ", " + info.Status);
		}
	}
}
