using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using StatTracking;
using Xunit;

// Starts the statistics service stand-in on a free loopback port, inits the client against it
// as a game does, and reads the lines the stand-in prints.
public class StatTrackingServiceFixture : IDisposable
{
	public const string UserGUID = "5b0f3c2e-8d41-4a6b-9e27-1c3d5f7a9b80";
	// the value of the FacebookShare reports that fill a batch up to the send limit
	public const int Filler = -1;
	public readonly StatTrackingClient Client = StatTrackingClient.Instance();
	public readonly string Url;
	private readonly Process _Service;
	private readonly List<string> _Lines = new List<string>();
	private DateTime _LastLineTime;

	public StatTrackingServiceFixture()
	{
		TcpListener free = new TcpListener(IPAddress.Loopback, 0);
		free.Start();
		int port = ((IPEndPoint)free.LocalEndpoint).Port;
		free.Stop();
		string exe = Path.Combine(Path.GetDirectoryName(typeof(StatTrackingServiceFixture).Assembly.Location), "StatTrackingService.exe");
		ProcessStartInfo start = new ProcessStartInfo("mono", "\"" + exe + "\" " + port + " 1 2 3 4 5 6 7 8 9 10 14 15 16 17 18 99");
		start.UseShellExecute = false;
		start.RedirectStandardOutput = true;
		start.RedirectStandardInput = true;
		_Service = Process.Start(start);
		_Service.OutputDataReceived += (s, e) => {
			if (e.Data != null) lock (_Lines) { _Lines.Add(e.Data); _LastLineTime = DateTime.Now; }
		};
		_Service.BeginOutputReadLine();
		Assert.True(WaitFor(() => Lines().Count > 0, 30), "the stand-in did not start");
		Url = "http://127.0.0.1:" + port;
		Client.Init(Url, UserGUID);
	}

	public List<string> Lines()
	{
		lock (_Lines) { return new List<string>(_Lines); }
	}

	public DateTime LastLineTime()
	{
		lock (_Lines) { return _LastLineTime; }
	}

	// Updates the client as a game's frame loop does until the condition holds or the time is up.
	public bool WaitFor(Func<bool> condition, double seconds)
	{
		DateTime end = DateTime.Now.AddSeconds(seconds);
		while (!condition()) {
			if (DateTime.Now > end) return false;
			Client.Update(0.05);
			Thread.Sleep(50);
		}
		return true;
	}

	public void Trigger(params object[] typesAndValues)
	{
		for (int i = 0; i < typesAndValues.Length; i += 2) {
			Client.ActivateTrigger((int)typesAndValues[i], typesAndValues[i + 1]);
		}
	}

	// The reports ("type v0 v1 v2 v3 v4") of the first whole batch printed from line `from` on, or null.
	public List<string> BatchFrom(int from)
	{
		List<string> lines = Lines();
		int header = lines.FindIndex(from, l => l.StartsWith("StoreReportBatch "));
		if (header < 0) return null;
		int count = int.Parse(lines[header].Split(' ').Last());
		if (lines.Count <= header + count) return null;
		return lines.GetRange(header + 1, count).Select(l => string.Join(" ", l.Split(' ').Skip(2).Take(6))).ToList();
	}

	public List<string> WaitForBatch(int from, double seconds)
	{
		List<string> batch = null;
		Assert.True(WaitFor(() => (batch = BatchFrom(from)) != null, seconds), "no batch reached the stand-in");
		return batch;
	}

	// Completes enough filler reports to reach the send limit, and gives the batch without them,
	// sorted.
	public List<string> Send()
	{
		int from = Lines().Count;
		for (int i = 0; i < 10; i++) {
			Client.ActivateTrigger(TriggerTypeID.FacebookShare, Filler);
		}
		return WaitForBatch(from, 20).Where(r => r != ReportTypeID.FACEBOOK_SHARE_USED + " " + Filler + " 0 0 0 0").OrderBy(r => r, StringComparer.Ordinal).ToList();
	}

	public void Dispose()
	{
		_Service.StandardInput.Close();
		if (!_Service.WaitForExit(5000)) _Service.Kill();
		_Service.Dispose();
	}
}
