// A stand-in for an Android device, for machines without a phone: not a device and no part of
// the libraries. A TCP server on 127.0.0.1 that speaks the device side of the ADB wire protocol
// to the real adb server, plugged in with `adb connect` and unplugged with `adb disconnect`. It
// serves a folder as the device's files (sync: STAT, RECV, QUIT) and answers `shell:getprop NAME`
// from <folder>/system/build.prop; any other service is closed.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Runtime.InteropServices;
using System.Text;
using System.Threading;

namespace AndroidDevice
{
	public class StandInDevice : IDisposable
	{
		private const uint CNXN = 0x4E584E43, OPEN = 0x4E45504F, OKAY = 0x59414B4F, WRTE = 0x45545257, CLSE = 0x45534C43;

		private const uint Version = 0x01000001;

		private readonly string m_folder;

		private readonly TcpListener m_listener;

		private readonly List<TcpClient> m_clients = new List<TcpClient>();

		private readonly string m_serial;

		public string Serial
		{
			get
			{
				return m_serial;
			}
		}

		/// <summary>
		/// Serves folder and plugs itself in, returning once adb lists it as a device.
		/// </summary>
		public StandInDevice(string folder)
		{
			m_folder = Path.GetFullPath(folder);
			m_listener = new TcpListener(IPAddress.Loopback, 0);
			m_listener.Start();
			m_serial = "127.0.0.1:" + ((IPEndPoint)m_listener.LocalEndpoint).Port;
			new Thread(Accept) { IsBackground = true }.Start();
			Adb("connect " + Serial);
			Adb("-s " + Serial + " wait-for-device");
		}

		/// <summary>
		/// Unplugs the device and closes its connections.
		/// </summary>
		public void Dispose()
		{
			Adb("disconnect " + Serial);
			m_listener.Stop();
			lock (m_clients)
			{
				foreach (TcpClient client in m_clients)
				{
					client.Close();
				}
			}
		}

		private static void Adb(string arguments)
		{
			ProcessStartInfo startInfo = new ProcessStartInfo("adb", arguments);
			startInfo.RedirectStandardOutput = true;
			startInfo.RedirectStandardError = true;
			using (Process process = Process.Start(startInfo))
			{
				process.StandardOutput.ReadToEndAsync();
				process.StandardError.ReadToEndAsync();
				if (!process.WaitForExit(10000))
				{
					process.Kill(true);
				}
			}
		}

		private void Accept()
		{
			try
			{
				while (true)
				{
					TcpClient client = m_listener.AcceptTcpClient();
					client.NoDelay = true;
					lock (m_clients)
					{
						m_clients.Add(client);
					}
					new Thread(() => Serve(client)) { IsBackground = true }.Start();
				}
			}
			catch (SocketException)
			{
			}
			catch (ObjectDisposedException)
			{
			}
		}

		/// <summary>
		/// One open stream: what is still to be sent to the host, and whether it ends after that.
		/// </summary>
		private class OpenStream
		{
			public uint HostId;

			public string Service;

			public Queue<byte[]> Pending = new Queue<byte[]>();

			public bool WaitingForOkay;

			public bool CloseWhenSent;

			public List<byte> Received = new List<byte>();
		}

		private void Serve(TcpClient client)
		{
			NetworkStream net = client.GetStream();
			Dictionary<uint, OpenStream> streams = new Dictionary<uint, OpenStream>();
			uint nextId = 1;
			int maxPayload = 0x40000;
			byte[] header = new byte[24];
			try
			{
				while (true)
				{
					net.ReadExactly(header);
					uint command = BitConverter.ToUInt32(header, 0);
					uint arg0 = BitConverter.ToUInt32(header, 4);
					uint arg1 = BitConverter.ToUInt32(header, 8);
					byte[] data = new byte[BitConverter.ToUInt32(header, 12)];
					net.ReadExactly(data);
					OpenStream stream;
					switch (command)
					{
					case CNXN:
						maxPayload = (int)Math.Min((uint)maxPayload, arg1);
						Send(net, CNXN, Version, (uint)maxPayload, Encoding.ASCII.GetBytes("device::"));
						break;
					case OPEN:
						string service = Encoding.UTF8.GetString(data).TrimEnd('\0');
						if (service != "sync:" && !service.StartsWith("shell:getprop "))
						{
							Send(net, CLSE, 0, arg0, null);
							break;
						}
						stream = new OpenStream { HostId = arg0, Service = service };
						uint id = nextId++;
						streams[id] = stream;
						Send(net, OKAY, id, arg0, null);
						if (service != "sync:")
						{
							Queue(stream, Encoding.UTF8.GetBytes(GetProp(service.Substring("shell:getprop ".Length).Trim()) + "\n"), maxPayload);
							stream.CloseWhenSent = true;
							Flush(net, id, stream, streams);
						}
						break;
					case WRTE:
						if (streams.TryGetValue(arg1, out stream))
						{
							Send(net, OKAY, arg1, arg0, null);
							if (stream.Service == "sync:")
							{
								stream.Received.AddRange(data);
								Sync(stream, maxPayload);
							}
							Flush(net, arg1, stream, streams);
						}
						break;
					case OKAY:
						if (streams.TryGetValue(arg1, out stream))
						{
							stream.WaitingForOkay = false;
							Flush(net, arg1, stream, streams);
						}
						break;
					case CLSE:
						streams.Remove(arg1);
						break;
					}
				}
			}
			catch (Exception ex) when (ex is IOException || ex is EndOfStreamException || ex is ObjectDisposedException || ex is SocketException)
			{
			}
			finally
			{
				client.Close();
				lock (m_clients)
				{
					m_clients.Remove(client);
				}
			}
		}

		private static void Send(NetworkStream net, uint command, uint arg0, uint arg1, byte[] data)
		{
			int length = data == null ? 0 : data.Length;
			byte[] message = new byte[24 + length];
			uint[] fields = { command, arg0, arg1, (uint)length, 0, command ^ 0xFFFFFFFF };
			for (int i = 0; i < fields.Length; i++)
			{
				BitConverter.TryWriteBytes(new Span<byte>(message, i * 4, 4), fields[i]);
			}
			if (length > 0)
			{
				data.CopyTo(message, 24);
			}
			net.Write(message);
		}

		/// <summary>
		/// Splits data into WRTE payloads of at most maxPayload bytes.
		/// </summary>
		private static void Queue(OpenStream stream, byte[] data, int maxPayload)
		{
			for (int offset = 0; offset < data.Length; offset += maxPayload)
			{
				stream.Pending.Enqueue(data.AsSpan(offset, Math.Min(maxPayload, data.Length - offset)).ToArray());
			}
		}

		/// <summary>
		/// Sends the next payload unless the host has yet to acknowledge the last one, and closes the
		/// stream once everything is sent and it is to end.
		/// </summary>
		private static void Flush(NetworkStream net, uint id, OpenStream stream, Dictionary<uint, OpenStream> streams)
		{
			if (stream.WaitingForOkay)
			{
				return;
			}
			if (stream.Pending.Count > 0)
			{
				Send(net, WRTE, id, stream.HostId, stream.Pending.Dequeue());
				stream.WaitingForOkay = true;
			}
			else if (stream.CloseWhenSent)
			{
				Send(net, CLSE, id, stream.HostId, null);
				streams.Remove(id);
			}
		}

		/// <summary>
		/// Answers each whole sync request received so far: 4-byte id, length, path.
		/// </summary>
		private void Sync(OpenStream stream, int maxPayload)
		{
			while (stream.Received.Count >= 8)
			{
				byte[] received = stream.Received.ToArray();
				int length = (int)BitConverter.ToUInt32(received, 4);
				if (received.Length < 8 + length)
				{
					return;
				}
				string request = Encoding.ASCII.GetString(received, 0, 4);
				string path = Path.Combine(m_folder, Encoding.UTF8.GetString(received, 8, length).TrimStart('/'));
				stream.Received.RemoveRange(0, 8 + length);
				MemoryStream answer = new MemoryStream();
				switch (request)
				{
				case "STAT":
					uint mode = File.Exists(path) ? 0x81A4u : Directory.Exists(path) ? 0x41EDu : 0u;
					uint size = mode == 0x81A4u ? (uint)new FileInfo(path).Length : 0u;
					uint time = mode == 0 ? 0u : (uint)new DateTimeOffset(File.GetLastWriteTimeUtc(path)).ToUnixTimeSeconds();
					Write(answer, "STAT", mode, size, time);
					break;
				case "RECV":
					byte[] content;
					try
					{
						content = File.ReadAllBytes(path);
					}
					catch (Exception ex) when (ex is IOException || ex is UnauthorizedAccessException)
					{
						byte[] message = Encoding.UTF8.GetBytes(ex.Message);
						Write(answer, "FAIL", (uint)message.Length);
						answer.Write(message);
						break;
					}
					for (int offset = 0; offset < content.Length; offset += 0x10000)
					{
						int count = Math.Min(0x10000, content.Length - offset);
						Write(answer, "DATA", (uint)count);
						answer.Write(content, offset, count);
					}
					Write(answer, "DONE", 0);
					break;
				case "QUIT":
					stream.CloseWhenSent = true;
					break;
				default:
					byte[] unknown = Encoding.UTF8.GetBytes("unsupported sync request " + request);
					Write(answer, "FAIL", (uint)unknown.Length);
					answer.Write(unknown);
					break;
				}
				Queue(stream, answer.ToArray(), maxPayload);
			}
		}

		private static void Write(MemoryStream answer, string id, params uint[] values)
		{
			answer.Write(Encoding.ASCII.GetBytes(id));
			foreach (uint value in values)
			{
				answer.Write(BitConverter.GetBytes(value));
			}
		}

		/// <summary>
		/// The value of a name=value line of system/build.prop, or "" when it has none.
		/// </summary>
		private string GetProp(string name)
		{
			string file = Path.Combine(m_folder, "system", "build.prop");
			if (File.Exists(file))
			{
				foreach (string line in File.ReadAllLines(file))
				{
					int equals = line.IndexOf('=');
					if (equals > 0 && line.Substring(0, equals).Trim() == name)
					{
						return line.Substring(equals + 1).Trim();
					}
				}
			}
			return "";
		}
	}

	public static class Program
	{
		/// <summary>
		/// Serves the folder given as the first argument until Ctrl+C or SIGTERM.
		/// </summary>
		public static int Main(string[] args)
		{
			if (args.Length != 1)
			{
				Console.Error.WriteLine("usage: dotnet run --project stubs/AndroidDevice -- <folder>");
				return 2;
			}
			ManualResetEvent stop = new ManualResetEvent(false);
			using PosixSignalRegistration sigint = PosixSignalRegistration.Create(PosixSignal.SIGINT, context => { context.Cancel = true; stop.Set(); });
			using PosixSignalRegistration sigterm = PosixSignalRegistration.Create(PosixSignal.SIGTERM, context => { context.Cancel = true; stop.Set(); });
			using (StandInDevice device = new StandInDevice(args[0]))
			{
				Console.WriteLine("stand-in device " + device.Serial + " serves " + args[0] + "; Ctrl+C unplugs it");
				stop.WaitOne();
			}
			return 0;
		}
	}
}
