// Stand-in for the game's save-backup server ES2.php (the real one is not available here).
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Text.Json;
using System.Threading;
using System.Threading.Tasks;

public static class BackupServer
{
	static TcpListener listener;
	static readonly Dictionary<string, byte[]> files = new Dictionary<string, byte[]>();
	static readonly Dictionary<string, int> downNums = new Dictionary<string, int>();

	public static void Main(string[] args)
	{
		int port = Start(args.Length > 0 ? int.Parse(args[0]) : 0);
		Console.WriteLine("backup server listening on 127.0.0.1:" + port);
		Thread.Sleep(Timeout.Infinite);
	}

	public static int Start(int port = 0)
	{
		lock (files)
		{
			files.Clear();
			downNums.Clear();
		}
		TcpListener l = listener = new TcpListener(IPAddress.Loopback, port);
		l.Start();
		Task.Run(async () => {
			while (true)
			{
				TcpClient c;
				try { c = await l.AcceptTcpClientAsync(); }
				catch (Exception) { return; }
				_ = Task.Run(() => Serve(c));
			}
		});
		return ((IPEndPoint)l.LocalEndpoint).Port;
	}

	public static void Stop()
	{
		if (listener != null) listener.Stop();
		listener = null;
	}

	static void Serve(TcpClient c)
	{
		using (c)
		using (NetworkStream s = c.GetStream())
		{
			try
			{
				var head = new List<byte>();
				for (int last = 0; last != 0x0D0A0D0A; )
				{
					int b = s.ReadByte();
					if (b < 0) return;
					head.Add((byte)b);
					last = last << 8 | b;
				}
				string[] lines = Encoding.ASCII.GetString(head.ToArray()).Split("\r\n");
				string[] req = lines[0].Split(' ');
				int length = 0;
				foreach (string line in lines)
				{
					string lower = line.ToLowerInvariant();
					if (lower.StartsWith("content-length:")) length = int.Parse(line.Substring(15).Trim());
					if (lower.StartsWith("expect:") && lower.Contains("100-continue")) s.Write(Encoding.ASCII.GetBytes("HTTP/1.1 100 Continue\r\n\r\n"));
				}
				byte[] body = new byte[length];
				s.ReadExactly(body);
				string status = "200 OK", answer;
				if (req[1].Contains("ES2.php")) answer = Handle(req[0], req[1], body);
				else
				{
					status = "404 Not Found";
					answer = "not found";
				}
				byte[] data = Encoding.UTF8.GetBytes(answer);
				s.Write(Encoding.ASCII.GetBytes("HTTP/1.1 " + status + "\r\nContent-Type: text/plain; charset=utf-8\r\nContent-Length: " + data.Length + "\r\nConnection: close\r\n\r\n"));
				s.Write(data);
			}
			catch (IOException) { }
		}
	}

	static string Handle(string method, string target, byte[] body)
	{
		var q = new Dictionary<string, string>();
		int i = target.IndexOf('?');
		if (i >= 0)
		{
			foreach (string pair in target.Substring(i + 1).Split('&'))
			{
				string[] kv = pair.Split('=', 2);
				q[Uri.UnescapeDataString(kv[0])] = kv.Length > 1 ? Uri.UnescapeDataString(kv[1].Replace('+', ' ')) : "";
			}
		}
		lock (files)
		{
			if (method == "POST" && q.TryGetValue("webfilename", out string id))
			{
				while (id == "") id = NewId();
				files[id] = body;
				if (!downNums.ContainsKey(id)) downNums[id] = 0;
				Console.WriteLine("stored " + id + " (" + body.Length + " bytes)");
				return Json("result", "ok", "filename", id);
			}
			q.TryGetValue("mode", out string mode);
			if (!q.TryGetValue("filename", out id) || !files.ContainsKey(id)) return Json("result", "notFound");
			if (mode == "downNum") return downNums[id].ToString();
			if (mode != "download") return Json("result", "unknownMode");
			downNums[id]++;
			Console.WriteLine("download " + id + " #" + downNums[id]);
			return Json("result", "ok", "data", Convert.ToHexString(files[id]), "downNum", downNums[id]);
		}
	}

	static string NewId()
	{
		const string chars = "ABCDEFGHIJKLMNOPQRSTUVWXYZ0123456789";
		var sb = new StringBuilder();
		for (int i = 0; i < 14; i++) sb.Append(i == 4 || i == 9 ? '-' : chars[Random.Shared.Next(chars.Length)]);
		return files.ContainsKey(sb.ToString()) ? "" : sb.ToString();
	}

	static string Json(params object[] kv)
	{
		var d = new Dictionary<string, object>();
		for (int i = 0; i < kv.Length; i += 2) d[(string)kv[i]] = kv[i + 1];
		return JsonSerializer.Serialize(d);
	}
}
