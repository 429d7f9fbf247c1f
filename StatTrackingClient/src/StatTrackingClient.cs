/*
 * Collects gameplay usage reports on the client and uploads them in batches to a remoting service
 * over HTTP. One shared StatTrackingClient is set up by Init, which registers a binary HTTP
 * channel, gets a service proxy and asks asynchronously which report types to track;
 * GetActiveReportsCallback builds those reports from the reply. Game code calls ActivateTrigger,
 * which only buffers events, and Update later passes each buffered trigger to every active report
 * and uploads completed reports once enough pile up or enough time has passed. Terminate fires a
 * final trigger, waits for the last batch and unregisters the channel. The async callbacks run on
 * pool threads and share the lists and flags with Update.
 */
using System;
using System.IO;
using System.Text;
using System.Collections.Generic;
using System.Security.Cryptography;
using System.Runtime.Remoting.Lifetime;
using System.Runtime.Remoting.Channels.Http;
using System.Runtime.Remoting.Channels;
using System.Runtime.Remoting.Messaging;


namespace StatTracking
{
	/// <summary>
	/// One buffered trigger; the time is taken at ActivateTrigger, so reports see when the event
	/// happened rather than when Update delivered it.
	/// </summary>
	internal class TriggerBufferObject
	{
		public int Type; 
		public object Obj;
		public DateTime TriggerTime;
		
		public TriggerBufferObject(int type, object obj)
		{
			Type = type;
			Obj = obj;
			TriggerTime = DateTime.Now;
		}
	}

	public class StatTrackingClient : IStatTrackingClient
	{
		// the time interval in seconds that we use to update the service about the uploadedreports. 
		private const double _SendInterval = 30.0;
		// the maximum number of unsent reports that we will hold in memory before forcing an upload
		private const int _SendLimit = 10;
		
		
		private string _ServiceURL = "http://203.0.113.10/ReportingRPC/StatTrackingService.rem";
		private string _UserGUID = "";
		private HttpChannel channel;
		private DateTime _InitialTime = DateTime.Now;
		
		private IStatTrackingService svc;
		private static StatTrackingClient _Instance;
		// the list of possible reports that we should track
		private List<IReport> _ActiveReports = new List<IReport>();
		/// <summary>
		/// Reports made by AddReport wait here until they are moved into _ActiveReports, after each
		/// trigger in Update or in GetActiveReportsCallback.
		/// </summary>
		private List<IReport> _NewReports = new List<IReport>();
		private List<TriggerBufferObject> _Triggerbuffer = new List<TriggerBufferObject>();
		/// <summary>
		/// Starts the 30-second send clock; it is reset when the active-report reply arrives and
		/// whenever a batch goes out.
		/// </summary>
		private DateTime _PreviousSentTime = DateTime.Now;
		
		private bool _ContactedServer = false;
		
		private double _InitDelay = 0;
		/// <summary>
		/// Set only by GetActiveReportsCallback; until then triggers stay buffered and both
		/// SetTriggerState overloads do nothing.
		/// </summary>
		private bool _ReportsReady = false;
		/// <summary>
		/// True from a batch send in Update until StoreReportBatchCallback finishes EndInvoke, so
		/// Update keeps at most one batch in flight.
		/// </summary>
		private bool _CallbackPending = false;
		
		private StatTrackingClient()
		{
		}
		
		/// <summary>
		/// Lazily created single instance; the constructor is private, so every caller shares these
		/// lists and flags.
		/// </summary>
		public static StatTrackingClient Instance()
		{
			if (_Instance == null) {
				_Instance = new StatTrackingClient();
			}
			return _Instance;
		}

		public void SetURL(string url)
		{
			_ServiceURL = url + "/ReportingRPC/StatTrackingService.rem";
		}
		
		public void SetUserGUID(string id)
		{
			_UserGUID = id;
		}
		
		public void Init (string url, string GUID)
		{
			SetURL(url);
			SetUserGUID(GUID);
			// binary messages: the SOAP formatter takes no generic lists.
			channel = new HttpChannel(null, new BinaryClientFormatterSinkProvider(), null);
			ChannelServices.RegisterChannel(channel, false);
			// GetObject only builds a proxy; the network is first used by the call below.
			svc = (IStatTrackingService)Activator.GetObject(typeof(IStatTrackingService), _ServiceURL);
			// asked once; GetActiveReportsCallback builds the reports from the reply.
			Delegate_GetActiveReportTypes d = new Delegate_GetActiveReportTypes(svc.GetActiveReportTypes);
			// Sends the user ID together with its MD5 hex string. _ContactedServer is set before
			// any reply, so Terminate proceeds even if the reply never came.
			d.BeginInvoke(_UserGUID, CalculateMD5Hash(_UserGUID), new AsyncCallback(GetActiveReportsCallback), null);
			_ContactedServer = true;
		}
		
		/// <summary>
		/// Maps a report type ID to a report object; unknown IDs give null, which AddReport
		/// ignores. Only the castle-view and tutorial reports also take data in their constructors;
		/// every report receives it through Init.
		/// </summary>
		private IReport CreateReport(int type, object data)
		{
			
			IReport newReport = null;
			switch (type)
			{
				case ReportTypeID.CASTLE_VIEWS:
					if (data != null) {
						newReport = new Report_CastleViews(data);
					} else {
						newReport = new Report_CastleViews();
					}
					break;
				case ReportTypeID.ATTACK_REPORT_VIEWS:
					newReport = new Report_AttackReportViews();
					break;
				case ReportTypeID.CARD_USAGE:
					newReport = new Report_TotalCardUsage();
					break;
				case ReportTypeID.ADVANCED_TRADING:
					newReport = new Report_Advanced_Trading();
					break;
				case ReportTypeID.PERSONAL_DIPLOMACY:
					newReport = new Report_Personal_Diplomacy();
					break;
				case ReportTypeID.TUTORIAL_BEHAVIOUR:
					newReport = new Report_Tutorial_Behaviour(data);
					break;
				case ReportTypeID.CARD_PLAYED_IMMEDIATELY:
					newReport = new Report_Play_Card_Immediately();
					break;
				case ReportTypeID.CARD_SEARCH_USED:
					newReport = new Report_Card_Search_Used();
					break;
				case ReportTypeID.RECENT_FILTER_USED:
					newReport = new Report_Recent_Filter_Used();
					break;
				case ReportTypeID.CARD_POINT_WARNING:
					newReport = new Report_Insufficient_CP();
					break;
				case ReportTypeID.RANDOM_AVATAR:
					newReport = new Report_Random_Avatar();
					break;
				case ReportTypeID.PREMIUM_ADVERT:
					newReport = new Report_Premium_Advert();
					break;
				case ReportTypeID.TAB_USAGE_IN_VILLAGE:
					newReport = new Report_Village_Tab_Press();
					break;
				case ReportTypeID.TOGGLE_WHITE_TEXTBOX:
					newReport = new Report_Toggle_White_TextBox();
					break;
				case ReportTypeID.FACEBOOK_SHARE_USED:
					newReport = new Report_FacebookShare();
					break;
				default:
					// no such report.
					return null;
			}
			
			// inits and notifies!
			newReport.Init(this, data); 
			newReport.UserGUID(_UserGUID);
			return newReport;
		}
		
		public void AddReport(int type, object data)
		{
			IReport newReport = CreateReport(type, data);
			if (newReport != null) {
				_NewReports.Add(newReport);
			}
			
		}
		
		public void ActivateTrigger(int type, object value)
		{
			// buffered until Update hands it on, with the time it happened.
			_Triggerbuffer.Add(new TriggerBufferObject(type, value));
		}

		/// <summary>
		/// Changes made before the reports are ready, or with an empty user ID, are not buffered
		/// and are lost.
		/// </summary>
		public void SetTriggerState(int trigType, bool active)
		{
			if (_ReportsReady && _UserGUID != "")
			{
					foreach (IReport r in _ActiveReports)
					{
						// we are only interested in activated reports
						if (r.State() == ReportStateID.Active) // and this is an ACTIVE report!
						{
							r.SetTriggerState(trigType, active);
						}
					}
			}
            
		}

		/// <summary>
		/// As above, but only active reports of the given report type are changed.
		/// </summary>
		public void SetTriggerState(int repType, int trigType, bool active)
		{
			if (_ReportsReady && _UserGUID != "")
			{
					foreach (IReport r in _ActiveReports)
					{
						// we are only interested in activated reports
						if (r.State() == ReportStateID.Active && r.ReportType() == repType) // and this is an ACTIVE report!
						{
							r.SetTriggerState(trigType, active);
						}
					}
			}
            
		}

		
	    // updateable
		public void Update(double deltaTime)
		{
			// Triggers stay buffered until the active-report reply has arrived and a user ID is set.
			if (_ReportsReady && _UserGUID != "")
			{
				foreach (TriggerBufferObject t in _Triggerbuffer)
				{
					foreach (IReport r in _ActiveReports)
					{
						if (r.State() == ReportStateID.Active)
						{
							r.Trigger(t.Type, t.Obj, t.TriggerTime);
						}
					}
					// the replacements that completed reports asked for (AddReport) join after
					// each trigger, so the next trigger reaches them.
					_ActiveReports.AddRange(_NewReports);
					_NewReports.Clear();
				}
				_Triggerbuffer.Clear();

				// Example: 3 completed reports 12 seconds after the last send wait; at 30 seconds,
				// or as soon as 10 are complete, they go out together, unless a batch is still
				// pending.
				int waiting = _ActiveReports.FindAll(r => r.State() == ReportStateID.Complete).Count;
				if (waiting > 0 && !_CallbackPending && (waiting >= _SendLimit || DateTime.Now.Subtract(_PreviousSentTime).TotalSeconds >= _SendInterval))
				{
					_CallbackPending = true;
					_PreviousSentTime = DateTime.Now;
					Delegate_StoreReportBatch d = new Delegate_StoreReportBatch(svc.StoreReportBatch);
					// TakeCompletedReports runs here, before the call is queued, so the sent
					// reports have already left the active list.
					d.BeginInvoke(_UserGUID, CalculateMD5Hash(_UserGUID), TakeCompletedReports(), new AsyncCallback(StoreReportBatchCallback), null);
				}
			}
		}

		// the data of every completed report, which are marked Sent and dropped from the active list.
		private List<ReportData> TakeCompletedReports()
		{
			List<ReportData> reports = new List<ReportData>();
			foreach (IReport r in _ActiveReports)
			{
				if (r.State() == ReportStateID.Complete)
				{
					reports.Add(r.GetReportData());
					// Marking Sent first lets the RemoveAll below drop exactly these reports by
					// state.
					r.State(ReportStateID.Sent);
				}
			}
			_ActiveReports.RemoveAll(r => r.State() == ReportStateID.Sent);
			return reports;
		}

		/// <summary>
		/// Returns at once if Init never ran or Terminate already ran. The GameTerminate trigger
		/// lets active reports complete so they join the final batch, which is sent even if an
		/// Update batch is still pending.
		/// </summary>
		public void Terminate()
		{
			if (!_ContactedServer)
				return;
			foreach (IReport r in _ActiveReports)
			{
				if (r.State() == ReportStateID.Active)
				{
					r.Trigger(TriggerTypeID.GameTerminate, null, DateTime.Now);
				}
			}
			List<ReportData> reports = TakeCompletedReports();
			if (reports.Count > 0)
			{
				// the last batch is waited for before the channel goes.
				Delegate_StoreReportBatch d = new Delegate_StoreReportBatch(svc.StoreReportBatch);
				IAsyncResult sent = d.BeginInvoke(_UserGUID, CalculateMD5Hash(_UserGUID), reports, new AsyncCallback(StoreReportBatchCallback), null);
				// Blocks the caller until the remote call ends, so the channel is not unregistered
				// underneath it.
				sent.AsyncWaitHandle.WaitOne();
			}
			ChannelServices.UnregisterChannel(channel);
			_ContactedServer = false;
		}

		/// <summary>
		/// Hashes the ASCII bytes of the input and writes each of the 16 hash bytes as two
		/// lowercase hex digits, e.g. byte 0x0A becomes "0a", giving 32 characters.
		/// </summary>
		public string CalculateMD5Hash(string input)
		{
			MD5 md5 = MD5.Create();
			byte[] inputBytes = Encoding.ASCII.GetBytes(input);
			byte[] hash = md5.ComputeHash(inputBytes);
			StringBuilder sb = new StringBuilder();
			for (int i = 0; i < hash.Length; i++)
			{
				sb.Append(hash[i].ToString("x2"));
			}
			return sb.ToString();
		}

		/// <summary>
		/// Builds reports only when the active list is empty, so a repeated reply adds no
		/// duplicates. Any exception, including a failed remote call, is swallowed and
		/// _ReportsReady stays false, so triggers keep buffering.
		/// </summary>
		public void GetActiveReportsCallback(IAsyncResult AResult)
		{
			try {
				Delegate_GetActiveReportTypes d = (Delegate_GetActiveReportTypes)((AsyncResult)AResult).AsyncDelegate;
				List<int> reportTypes = d.EndInvoke(AResult);
				if (_ActiveReports == null || _ActiveReports.Count == 0)
				{
					foreach (int type in reportTypes)
					{
						AddReport(type, null);
					}

					foreach (IReport r in _NewReports)
					{
						_ActiveReports.Add(r);
					}
					_NewReports.Clear();
				}
				_ReportsReady = true;
				// Restarts the send clock so the wait for this reply does not count toward the
				// first batch interval.
				_PreviousSentTime = DateTime.Now;
			} catch (Exception)
			{
			}
		}

		/// <summary>
		/// If EndInvoke throws, the exception is swallowed and _CallbackPending is left set.
		/// </summary>
		public void StoreReportBatchCallback(IAsyncResult AResult)
		{
			try {
				Delegate_StoreReportBatch d = (Delegate_StoreReportBatch)((AsyncResult)AResult).AsyncDelegate;
				d.EndInvoke(AResult);
				_CallbackPending = false;
			} catch (Exception)
			{
			}
		}
	}
}
