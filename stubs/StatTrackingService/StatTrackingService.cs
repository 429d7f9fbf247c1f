// Stand-in for the statistics service that StatTrackingClient reports to (the real server can't be had).
// Serves IStatTrackingService by .NET remoting over HTTP on 127.0.0.1 at /ReportingRPC/StatTrackingService.rem.
// Usage: mono StatTrackingService.exe <port> [active report type ...]
// Answers GetActiveReportTypes with the types given, prints each report of each batch it receives,
// and runs until its standard input closes.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Runtime.Remoting;
using System.Runtime.Remoting.Channels;
using System.Runtime.Remoting.Channels.Http;

namespace StatTracking
{
	public class StatTrackingService : MarshalByRefObject, IStatTrackingService
	{
		internal static List<int> ActiveReportTypes = new List<int>();
		private static readonly object _Lock = new object();

		public List<int> GetActiveReportTypes(string GUID, string saltGUID)
		{
			lock (_Lock) {
				Console.WriteLine("GetActiveReportTypes " + GUID + " " + saltGUID);
			}
			return new List<int>(ActiveReportTypes);
		}

		public void StoreReportBatch(string GUID, string saltGUID, List<ReportData> Reports)
		{
			lock (_Lock) {
				Console.WriteLine("StoreReportBatch " + GUID + " " + saltGUID + " " + Reports.Count);
				foreach (ReportData r in Reports) {
					Console.WriteLine("Report " + GUID + " " + r.Type + " " + string.Join(" ", r.GenericData) + " " + r.CompletionTime.ToString("o"));
				}
			}
		}

		public override object InitializeLifetimeService()
		{
			return null;
		}

		public static void Main(string[] args)
		{
			for (int i = 1; i < args.Length; i++) {
				ActiveReportTypes.Add(int.Parse(args[i]));
			}
			Hashtable props = new Hashtable();
			props["port"] = int.Parse(args[0]);
			props["bindTo"] = "127.0.0.1";
			ChannelServices.RegisterChannel(new HttpChannel(props, null, null), false);
			RemotingConfiguration.RegisterWellKnownServiceType(typeof(StatTrackingService), "ReportingRPC/StatTrackingService.rem", WellKnownObjectMode.Singleton);
			Console.WriteLine("Listening on 127.0.0.1:" + args[0]);
			while (Console.ReadLine() != null) {
			}
		}
	}
}
