/*
 * Tracks player interface events as small per-report state machines and turns each finished
 * sequence into a ReportData record for a stat-tracking client. Callers feed events into a report
 * through Trigger, passing a TriggerTypeID and a boxed value. The report collects flags or
 * counters in its own fields, and on a closing event it writes results into the slots of
 * _FinalData.GenericData and calls CompleteReport. CompleteReport marks the report Complete and
 * tells the IStatTrackingClient through AddReport. GetReportData later stamps the type and a
 * fallback completion time onto the same ReportData instance. A client must be attached through
 * Init or Client first, or completion returns early and the report stays Active.
 */
using System;
using System.Collections.Generic;
namespace StatTracking
{
	public class IReport 
	{
		private string _UserGUID = "";
		private int _Type = 0; //The type identifier of the report (see ReportTypeID), defaults to 'None'
		private IStatTrackingClient _Client = null;
		/// <summary>
		/// Reports start Active, and most Trigger overrides ignore events and return false once the
		/// state has left Active.
		/// </summary>
		private int _State = ReportStateID.Active;
		/// <summary>
		/// This is the one payload that GetReportData hands out. Subclasses fill its five
		/// GenericData slots before completing, and the array is not cleared between events.
		/// </summary>
		public ReportData _FinalData  = new ReportData();
		public int[] _GenericData = new int[5];
		public void UserGUID(string id)
		{
			_UserGUID = id;
		}
		public string UserGUID( )
		{
			return (_UserGUID);
		}
		public void ReportType(int t)
		{
			_Type = t;
		}
		public int ReportType()
		{
			return(_Type);
		}
		public void Client(IStatTrackingClient c)
		{
			_Client = c;
		}
		public IStatTrackingClient Client()
		{
			return(_Client);
		}
		public void State(int s)
		{
			_State = s;
		}
		public int State()
		{
			return(_State);
		}
		/// <summary>
		/// Only the client is kept. Without one, every CompleteReport variant returns before
		/// changing state.
		/// </summary>
		public void Init(IStatTrackingClient client, object persistentData)
		{
			Client(client);
		}
		/// <summary>
		/// The type is restamped on every call. The time is filled only while it still holds the
		/// MinValue sentinel, so a time set by a subclass is kept and repeated calls return the
		/// same time.
		/// </summary>
		public ReportData GetReportData()
		{
			_FinalData.Type = _Type;
			if(_FinalData.CompletionTime == DateTime.MinValue)
			{
				_FinalData.CompletionTime = DateTime.Now;
			}
			return(_FinalData);
		}
		/// <summary>
		/// Does nothing for type NONE or when no client is set. Otherwise it moves to Complete
		/// first, so state-guarded Trigger overrides stop, and then reports the type with null
		/// data.
		/// </summary>
		public virtual void CompleteReport()
		{
			if(_Type == ReportTypeID.NONE || _Client == null)
				return;
			State(ReportStateID.Complete);		
			_Client.AddReport(_Type, null);
		}
		public virtual void Update(double deltaTime)
		{
			
		}
		/// <summary>
		/// The base returns false, meaning the event was not handled. Overrides return true for any
		/// type they accept while active.
		/// </summary>
		public virtual bool Trigger(int type, object value)
		{
			return(false);
		}
		public virtual bool Trigger(int type, object value, DateTime triggerTime)
		{
			return(false);
		}
		/// <summary>
		/// Overrides in this file return true and ignore both arguments.
		/// </summary>
		public virtual bool SetTriggerState(int type, bool active)
		{
			return(false);
		}
	}	
}

// Castle Views
namespace StatTracking
{	
	/// <summary>
	/// Records whether a player who viewed the village map went on to the castle map (slot 0 = 1),
	/// or left the village map or ended the game without doing so (slot 0 = 0).
	/// </summary>
	public class Report_CastleViews: IReport
	{
		private bool _HasViewedVillage;
	
		public Report_CastleViews() : base()
		{
			ReportType(ReportTypeID.CASTLE_VIEWS);
		}
		/// <summary>
		/// The value must be a boxed bool. True starts the report as if the village had already
		/// been viewed.
		/// </summary>
		public Report_CastleViews(object value) : base()
		{
			ReportType(ReportTypeID.CASTLE_VIEWS);
			if ((bool)value) {
				_HasViewedVillage = true;
			}
		}

		/// <summary>
		/// This private overload sends true as the data, whereas the inherited parameterless
		/// CompleteReport sends null.
		/// </summary>
		void CompleteReport(bool value)
		{
			if(ReportType() == ReportTypeID.NONE || Client() == null)
				return;
			State(ReportStateID.Complete);		
			Client().AddReport(ReportTypeID.CASTLE_VIEWS, value);
		}
		public override bool Trigger(int type, object value, DateTime triggerTime)
		{
			if(State() != ReportStateID.Active)
				return(false);
			switch(type)
			{
				// A value of 1 marks entering the village. Any other value, including null
				// (treated as 0), completes with 0 once the village has been seen. Example:
				// Trigger(ViewVillageMap, 1) then Trigger(ViewVillageMap, 0) gives slot 0 = 0 and
				// AddReport(1, true).
				case TriggerTypeID.ViewVillageMap:
					int triggerValue = 0;
					if(value != null) {
						triggerValue = (int)value;
					}
					if(triggerValue == 1) {
						_HasViewedVillage = true;
					}else if(_HasViewedVillage) {
						this._FinalData.GenericData[0] = 0;
						CompleteReport(true);
					}
				break;
				case TriggerTypeID.ViewCastleMap:
					// The castle map counts only after the village has been seen. The result 1
					// goes out through the base CompleteReport with null data.
					if(_HasViewedVillage) {
						this._FinalData.GenericData[0] = 1;
						CompleteReport();
					}
				break;
				case TriggerTypeID.GameTerminate:
					if(_HasViewedVillage) {
						this._FinalData.GenericData[0] = 0;
						CompleteReport(true);
					}
				break;
			}
			// Returns true for every event type while Active, including types this report ignores.
			return(true);
		}
		public override bool Trigger(int type, object value)
		{
			return Trigger(type, value, DateTime.Now);
		}
		public override bool SetTriggerState(int type, bool active)
		{
			return(true);
		}
	}
}

// Report Views
namespace StatTracking
{	
	/// <summary>
	/// Records whether an opened attack report led to viewing the battle (slot 0 = 1) or was closed
	/// or abandoned (slot 0 = 0). Slot 1 carries the value given with OpenReport.
	/// </summary>
	public class Report_AttackReportViews: IReport
	{
		private bool _ReportOpened;
		/// <summary>
		/// This field is separate from the base ReportType accessor. It holds the OpenReport value,
		/// not the report's own type ID.
		/// </summary>
		private short _ReportType;
		
		public Report_AttackReportViews() : base()
		{
			ReportType(ReportTypeID.ATTACK_REPORT_VIEWS);
		}
		public override bool Trigger(int type, object value, DateTime triggerTime)
		{
			if(State() != ReportStateID.Active)
				return(false);
			switch(type)
			{
				case TriggerTypeID.OpenReport:
					_ReportOpened = true;
					// Unboxing requires a boxed short exactly. A boxed int throws
					// InvalidCastException.
					_ReportType = (short)value;
				break;
				// CloseReport and GameTerminate share one branch, and both record 0.
				case TriggerTypeID.CloseReport: // fall through
				case TriggerTypeID.GameTerminate:
					if(_ReportOpened) {
						this._FinalData.GenericData[0] = 0;
						this._FinalData.GenericData[1] = _ReportType;
						// After completion the state is Complete, so a later OpenReport is ignored
						// and the report does not restart.
						CompleteReport();
					}
				break;
				case TriggerTypeID.ViewBattle:
					if(_ReportOpened) {
						this._FinalData.GenericData[0] = 1;
						this._FinalData.GenericData[1] = _ReportType;
						CompleteReport();
					}
				break;
			}
			return(true);
		}
		public override bool Trigger(int type, object value)
		{
			return Trigger(type, value, DateTime.Now);
		}
		public override bool SetTriggerState(int type, bool active)
		{
			return(true);
		}
	}
}

namespace StatTracking
{	
	/// <summary>
	/// A one-shot report: the first PlayCard while Active stores its int value in slot 0 and
	/// completes.
	/// </summary>
	public class Report_TotalCardUsage: IReport
	{
		private int _TempValue;
		
		public Report_TotalCardUsage() : base()
		{
			ReportType(ReportTypeID.CARD_USAGE);
		}
		public override bool Trigger(int type, object value, DateTime triggerTime)
		{
			if(State() != ReportStateID.Active)
				return(false);
			switch(type)
			{
				case TriggerTypeID.PlayCard:
					this._FinalData.GenericData[0] = (int)value;
					// The time is stamped here in UTC, so GetReportData keeps this value instead
					// of filling its own.
					this._FinalData.CompletionTime = DateTime.UtcNow;
					CompleteReport();
				break;
			}
			return(true);
		}
		public override bool Trigger(int type, object value)
		{
			return Trigger(type, value, DateTime.Now);
		}
		public override bool SetTriggerState(int type, bool active)
		{
			return(true);
		}
	}
	
	/// <summary>
	/// A one-shot report on the first InitialPersonalDiplomacyAdded event. The value must be a
	/// boxed int.
	/// </summary>
	public class Report_Personal_Diplomacy: IReport
	{
		private int _TempValue;
		
		public Report_Personal_Diplomacy() : base()
		{
			ReportType(ReportTypeID.PERSONAL_DIPLOMACY);
		}
		public override bool Trigger(int type, object value, DateTime triggerTime)
		{
			if(State() != ReportStateID.Active)
				return(false);
			switch(type)
			{
				case TriggerTypeID.InitialPersonalDiplomacyAdded:
					this._FinalData.GenericData[0] = (int)value;
					this._FinalData.CompletionTime = DateTime.UtcNow;
					CompleteReport();
				break;
			}
			return(true);
		}
		public override bool Trigger(int type, object value)
		{
			return Trigger(type, value, DateTime.Now);
		}
		public override bool SetTriggerState(int type, bool active)
		{
			return(true);
		}
	}
			
	/// <summary>
	/// A one-shot report on the first AdvancedTradingTurnedOn event. The value must be a boxed int.
	/// </summary>
	public class Report_Advanced_Trading: IReport
	{
		private int _TempValue;
		
		public Report_Advanced_Trading() : base()
		{
			ReportType(ReportTypeID.ADVANCED_TRADING);
		}
		public override bool Trigger(int type, object value, DateTime triggerTime)
		{
			if(State() != ReportStateID.Active)
				return(false);
			switch(type)
			{
				case TriggerTypeID.AdvancedTradingTurnedOn:
					this._FinalData.GenericData[0] = (int)value;
					this._FinalData.CompletionTime = DateTime.UtcNow;
					CompleteReport();
				break;
			}
			return(true);
		}
		public override bool Trigger(int type, object value)
		{
			return Trigger(type, value, DateTime.Now);
		}
		public override bool SetTriggerState(int type, bool active)
		{
			return(true);
		}
	}
}

namespace StatTracking
{	
	/// <summary>
	/// Records the tutorial step at which the player advanced or quit, together with the joined
	/// world, the elapsed time and a repeat-player flag.
	/// </summary>
	public class Report_Tutorial_Behaviour: IReport
	{
		/// <summary>
		/// This field is static, so a JoinGameWorld seen by any instance applies to every instance
		/// for the life of the process. -1 means no world has been joined.
		/// </summary>
		private static int _WorldID = -1;
		private static int _NumberOfWorldsPlayed = 0;
		private bool _FollowOn;
		/// <summary>
		/// The elapsed time in slot 3 is measured from construction.
		/// </summary>
		private DateTime _InitialTime = DateTime.Now;
		
		public Report_Tutorial_Behaviour(object followOn) : base()
		{
			ReportType(ReportTypeID.TUTORIAL_BEHAVIOUR);
			// Any non-null argument, even a boxed false, turns on timing.
			if(followOn != null) {
				_FollowOn = true;
			}
		}
		public override bool Trigger(int type, object value)
		{
			return Trigger(type, value, DateTime.Now);
		}
		public override bool Trigger(int type, object value, DateTime triggerTime)
		{
			if(State() != ReportStateID.Active)
				return(false);
			if(type == TriggerTypeID.TutorialAdvance || type == TriggerTypeID.TutorialQuit)
			{
				// Advance and quit events are skipped until a world is known, and the report stays
				// Active.
				if(_WorldID != -1)
				{
					this._FinalData.GenericData[0] = (int)value;
					// Slot 1 is 1 for advance and 0 for quit.
					this._FinalData.GenericData[1] = type == TriggerTypeID.TutorialAdvance?1:0;
					this._FinalData.GenericData[2] = _WorldID;
					this._FinalData.CompletionTime = DateTime.UtcNow;
					if(_FollowOn) {
					    // Whole seconds since construction, rounded to the nearest value with ties
					    // to even by Convert.ToInt32. Example: 90.6 s gives 91, and 2.5 s gives 2.
					    this._FinalData.GenericData[3] = Convert.ToInt32(DateTime.Now.Subtract(_InitialTime).TotalSeconds);
					}else {
						this._FinalData.GenericData[3] = 0;
					}
					// Example: one world played gives 0, and two worlds played give 1.
					this._FinalData.GenericData[4] = _NumberOfWorldsPlayed>1?1:0;
					CompleteReport();
				}
			}else if(type == TriggerTypeID.JoinGameWorld)
			{
				_WorldID = (int)value;
			}else if(type == TriggerTypeID.NumberOfWorldsPlayed)
			{
				_NumberOfWorldsPlayed = (int)value;
			}
			return(true);
		}
		/// <summary>
		/// Skips the NONE check because the constructor fixes the type, and sends 1 as the data
		/// instead of null.
		/// </summary>
		public override void CompleteReport()
		{
			if(Client() == null)
				return;
			State(ReportStateID.Complete);		
			Client().AddReport(ReportTypeID.TUTORIAL_BEHAVIOUR, 1);
		}
	}
}

namespace StatTracking
{	
	/// <summary>
	/// Reports a card play only while the play-immediately toggle is on. Closing the card window
	/// turns the toggle off.
	/// </summary>
	public class Report_Play_Card_Immediately: IReport
	{
		private bool _PlayImmediatelyUsed;

		public Report_Play_Card_Immediately() : base()
		{
			ReportType(ReportTypeID.CARD_PLAYED_IMMEDIATELY);
		}
		public override bool Trigger(int type, object value)
		{
			return Trigger(type, value, DateTime.Now);
		}
		public override bool Trigger(int type, object value, DateTime triggerTime)
		{
			if(State() != ReportStateID.Active)
				return(false);
			switch(type)
			{
			case (TriggerTypeID.TogglePlayCardImmediately):
				// The value must be a boxed bool. False turns the toggle off again.
				_PlayImmediatelyUsed = (bool)value;
				break;
			case (TriggerTypeID.PlayCard):
				{
					// Returning false tells the caller this play was not recorded, unlike the true
					// returned for events that are merely ignored.
					if(!_PlayImmediatelyUsed)
						return false;
					this._FinalData.GenericData[0] = (int)value;
					this._FinalData.CompletionTime = DateTime.UtcNow;
					CompleteReport();
				}
				break;
			case (TriggerTypeID.CloseCardWindow):
				_PlayImmediatelyUsed = false;
				break;
			}
			return(true);
		}
	}

	/// <summary>
	/// Follows the same toggle, play and reset pattern as the play-immediately report, keyed on
	/// card search.
	/// </summary>
	public class Report_Card_Search_Used: IReport
	{
		private bool _SearchUsed;
		
		public Report_Card_Search_Used() : base()
		{
			ReportType(ReportTypeID.CARD_SEARCH_USED);
		}
		public override bool Trigger(int type, object value)
		{
			return Trigger(type, value, DateTime.Now);
		}
		public override bool Trigger(int type, object value, DateTime triggerTime)
		{
			if(State() != ReportStateID.Active)
				return(false);
			switch(type)
			{
			case (TriggerTypeID.ToggleCardSearchUsage):
				_SearchUsed = (bool)value;
				break;
			case (TriggerTypeID.PlayCard):
				{
					if(!_SearchUsed)
						return false;
					this._FinalData.GenericData[0] = (int)value;
					this._FinalData.CompletionTime = DateTime.UtcNow;
					CompleteReport();
				}
				break;
			case (TriggerTypeID.CloseCardWindow):
				_SearchUsed = false;
				break;
			}
			return(true);
		}
	}

	/// <summary>
	/// Follows the same toggle, play and reset pattern, keyed on the recent filter.
	/// </summary>
	public class Report_Recent_Filter_Used: IReport
	{
		private bool _RecentFilterUsed;

		public Report_Recent_Filter_Used() : base()
		{
			ReportType(ReportTypeID.RECENT_FILTER_USED);
		}
		public override bool Trigger(int type, object value)
		{
			return Trigger(type, value, DateTime.Now);
		}
		public override bool Trigger(int type, object value, DateTime triggerTime)
		{
			if(State() != ReportStateID.Active)
				return(false);
			switch(type)
			{
			case (TriggerTypeID.ToggleRecentFilter):
				_RecentFilterUsed = (bool)value;
				break;
			case (TriggerTypeID.PlayCard):
				{
					if(!_RecentFilterUsed)
						return false;
					this._FinalData.GenericData[0] = (int)value;
					this._FinalData.CompletionTime = DateTime.UtcNow;
					CompleteReport();
				}
				break;
			case (TriggerTypeID.CloseCardWindow):
				_RecentFilterUsed = false;
				break;
			}
			return(true);
		}
	}

	/// <summary>
	/// Follows a purchase after a card-point warning. InsufficientCPWarning records the warning and
	/// the player's answer, and BuyCardFail records the card. Then CloseCardWindow, GameTerminate
	/// or BuyCardSuccess completes the report if both are known.
	/// </summary>
	public class Report_Insufficient_CP: IReport
	{
		private bool _WarningGiven, _ClickedYes, _CashedIn;
		/// <summary>
		/// -1 means no failed purchase has been seen, and every completion path requires a real ID.
		/// </summary>
		private int _CardID = -1;

		public Report_Insufficient_CP() : base()
		{
			ReportType(ReportTypeID.CARD_POINT_WARNING);
		}
		public override bool Trigger(int type, object value)
		{
			return Trigger(type, value, DateTime.Now);
		}
		public override bool Trigger(int type, object value, DateTime triggerTime)
		{
			if(State() != ReportStateID.Active)
				return(false);
			switch(type)
			{
			case (TriggerTypeID.CloseCardWindow):
				{
					if(_WarningGiven && _CardID != -1)
					{
						this._FinalData.GenericData[0] = _CardID;
						this._FinalData.GenericData[1] = _ClickedYes?1:0;
						this._FinalData.CompletionTime = DateTime.UtcNow;
						CompleteReport();
					}
				}
				break;
			case TriggerTypeID.BuyCardFail:
				_CardID = (int)value;
				break;
			case (TriggerTypeID.BuyCardSuccess):
				{
					if(_WarningGiven && _CardID != -1)
					{
						this._FinalData.GenericData[0] = _CardID;
						this._FinalData.GenericData[1] = _ClickedYes?1:0;
						// Only this path fills slots 2 and 3, so the other paths leave them at 0.
						// Example: Warning(true), BuyCardFail(42), CashInCards, BuyCardSuccess(42)
						// gives [42, 1, 42, 1, 0].
						this._FinalData.GenericData[2] = (int)value;
						this._FinalData.GenericData[3] = _CashedIn?1:0;
						this._FinalData.CompletionTime = DateTime.UtcNow;
						CompleteReport();
					}
				}
				break;
			case (TriggerTypeID.InsufficientCPWarning):
				_WarningGiven = true;
				_ClickedYes = (bool)value;
				break;
			case (TriggerTypeID.CashInCards):
				_CashedIn = true;
				break;
			case (TriggerTypeID.GameTerminate):
				{
					if(_WarningGiven && _CardID != -1)
					{
						this._FinalData.GenericData[0] = _CardID;
						this._FinalData.GenericData[1] = _ClickedYes?1:0;
						this._FinalData.CompletionTime = DateTime.UtcNow;
						CompleteReport();
					}
				}
				break;
			}
			return(true);
		}
	}

	/// <summary>
	/// Counts random-avatar clicks and reports the total at GameTerminate when it is above zero.
	/// </summary>
	public class Report_Random_Avatar: IReport
	{
		private int _Count;
		public Report_Random_Avatar() : base()
		{
			ReportType(ReportTypeID.RANDOM_AVATAR);
		}
		public override bool Trigger(int type, object value)
		{
			return Trigger(type, value, DateTime.Now);
		}
		public override bool Trigger(int type, object value, DateTime triggerTime)
		{
			// This report has no state check, so events are counted in any state.
			switch (type)
			{
				case TriggerTypeID.ClickRandomAvatar:
					_Count++;
					break;
				case TriggerTypeID.GameTerminate:
					if(_Count > 0)
					{
						this._FinalData.GenericData[0] = _Count;
						this._FinalData.CompletionTime = DateTime.UtcNow;
						CompleteReport();
					}
					break;
			}
			return(true);
		}
	}

	/// <summary>
	/// Records how a premium advert was closed. The value is a boxed bool giving 1 or 0, and game
	/// termination with an advert still open records 0.
	/// </summary>
	public class Report_Premium_Advert: IReport
	{
		private bool _NewAdvert;
	
		public Report_Premium_Advert() : base()
		{
			ReportType(ReportTypeID.PREMIUM_ADVERT);
		}
		public override bool Trigger(int type, object value)
		{
			return Trigger(type, value, DateTime.Now);
		}
		public override bool Trigger(int type, object value, DateTime triggerTime)
		{
			switch (type)
			{
				case TriggerTypeID.OpenPremiumAdvert:
					_NewAdvert = true;
					break;
				case TriggerTypeID.ClosePremiumAdvert:
					if(_NewAdvert)
					{
						// The flag is cleared, so a second close without a new open reports
						// nothing.
						_NewAdvert = false;
						this._FinalData.GenericData[0] = (bool)value?1:0;
						this._FinalData.CompletionTime = DateTime.UtcNow;
						CompleteReport();
					}
					break;
				case TriggerTypeID.GameTerminate:
					if(_NewAdvert)
					{
						this._FinalData.GenericData[0] = 0;
						this._FinalData.CompletionTime = DateTime.UtcNow;
						CompleteReport();
					}
					break;
			}
			return(true);
		}
	}
		
	/// <summary>
	/// Counts village tab presses by direction and reports both counts at GameTerminate if either
	/// is non-zero.
	/// </summary>
	public class Report_Village_Tab_Press: IReport
	{
		private int _NextCount;
		private int _PrevCount;

		public Report_Village_Tab_Press() : base()
		{
			ReportType(ReportTypeID.TAB_USAGE_IN_VILLAGE);
		}
		public override bool Trigger(int type, object value)
		{
			return Trigger(type, value, DateTime.Now);
		}
		public override bool Trigger(int type, object value, DateTime triggerTime)
		{
			switch (type)
			{
				case TriggerTypeID.TabPressedInVillage:
					// True counts as next and false as previous. Example: true, true, false gives
					// slot 0 = 2 and slot 1 = 1.
					if((bool)value) {
						_NextCount++;
					}else{
						_PrevCount++;
					}
					break;
				case TriggerTypeID.GameTerminate:
					if(_NextCount > 0 || _PrevCount > 0)
					{
						this._FinalData.GenericData[0] = _NextCount;
						this._FinalData.GenericData[1] = _PrevCount;
						this._FinalData.CompletionTime = DateTime.UtcNow;
						CompleteReport();
					}
					break;
			}
			return(true);
		}
	}

	/// <summary>
	/// Reports the options value on close only when it differs from the value seen at open.
	/// </summary>
	public class Report_Toggle_White_TextBox: IReport
	{
		/// <summary>
		/// Defaults to false if no OpenOptionsPopup has arrived, so a close with true would then
		/// report.
		/// </summary>
		private bool originalValue;

		public Report_Toggle_White_TextBox() : base()
		{
			ReportType(ReportTypeID.TOGGLE_WHITE_TEXTBOX);
		}
		public override bool Trigger(int type, object value)
		{
			return Trigger(type, value, DateTime.Now);
		}
		public override bool Trigger(int type, object value, DateTime triggerTime)
		{
			switch (type)
			{
				case TriggerTypeID.OpenOptionsPopup:
					originalValue = (bool)value;
					break;
				case TriggerTypeID.CloseOptionsPopup:
					{
						bool newValue = (bool)value;
						if(newValue != originalValue)
						{
							this._FinalData.GenericData[0] = newValue?1:0;
							this._FinalData.CompletionTime = DateTime.UtcNow;
							CompleteReport();
						}
					}
					break;
			}
			return(true);
		}
	}

	/// <summary>
	/// A one-shot report on the first FacebookShare event. The value must be a boxed int.
	/// </summary>
	public class Report_FacebookShare: IReport
	{
		private int _TempValue;
		
		public Report_FacebookShare() : base()
		{
			ReportType(ReportTypeID.FACEBOOK_SHARE_USED);
		}
		public override bool Trigger(int type, object value, DateTime triggerTime)
		{
			if(State() != ReportStateID.Active)
				return(false);
			switch(type)
			{
				case TriggerTypeID.FacebookShare:
					this._FinalData.GenericData[0] = (int)value;
					this._FinalData.CompletionTime = DateTime.UtcNow;
					CompleteReport();
					break;
			}
			return(true);
		}
		public override bool Trigger(int type, object value)
		{
			return Trigger(type, value, DateTime.Now);
		}
		public override bool SetTriggerState(int type, bool active)
		{
			return(true);
		}
	}
}


namespace StatTracking
{	
	/// <summary>
	/// Each report subclass sets one of these in its constructor. They are passed to AddReport and
	/// copied into ReportData.Type, and NONE makes the base CompleteReport do nothing.
	/// </summary>
	public class ReportTypeID
	{
		public const int NONE 				    = 0;
		public const int CASTLE_VIEWS 			= 1;
		public const int ATTACK_REPORT_VIEWS 	= 2;
		public const int CARD_USAGE 		    = 3;
		public const int ADVANCED_TRADING 	= 4;
		public const int PERSONAL_DIPLOMACY 	= 5;
		public const int TUTORIAL_BEHAVIOUR 	= 6;
		public const int CARD_PLAYED_IMMEDIATELY = 7;
		public const int CARD_SEARCH_USED        = 8;
		public const int RECENT_FILTER_USED      = 9;
		public const int CARD_POINT_WARNING      = 10;
		public const int OLD_RANDOM_AVATAR		 = 11;
		public const int OLD_PREMIUM_ADVERT		 = 12;
		public const int OLD_TAB_USAGE_IN_VILLAGE = 13;
		public const int RANDOM_AVATAR		     = 14;
		public const int PREMIUM_ADVERT		     = 15;
		public const int TAB_USAGE_IN_VILLAGE    = 16;
		public const int TOGGLE_WHITE_TEXTBOX    = 17;
		public const int FACEBOOK_SHARE_USED     = 18;
	}
	
	/// <summary>
	/// Event IDs passed as the type argument of Trigger. Each report acts on its own subset and
	/// ignores the rest.
	/// </summary>
	public class TriggerTypeID
	{
		public const int None 				= 0;
		public const int ViewVillageMap 	= 1;
		public const int ViewCastleMap 	    = 2;
		public const int OpenReport 		= 3;
		public const int CloseReport 		= 4;
		public const int ViewBattle 		= 5;
		public const int PlayCard 			= 6;
		public const int GameTerminate 		= 7;
		public const int JoinGameWorld 		= 8;
		public const int LeaveGameWorld 	= 9;
		public const int AdvancedTradingTurnedOn = 10;
		public const int InitialPersonalDiplomacyAdded = 11;
		public const int TutorialAdvance 		= 12;
		public const int TutorialQuit 			= 13;
		public const int NumberOfWorldsPlayed 	= 14;
		public const int ToggleRecentFilter     = 15;
		public const int TogglePlayCardImmediately = 16;
		public const int ToggleCardSearchUsage  = 17;
		public const int InsufficientCPWarning  = 18;
		public const int CashInCards            = 19;
		public const int BuyCardSuccess			= 20;
		public const int CloseCardWindow        = 21;
		public const int BuyCardFail			= 22;
		public const int ClickRandomAvatar		= 23;
		public const int CloseAvatarEditor		= 24;
		public const int OpenPremiumAdvert		= 25;
		public const int ClosePremiumAdvert		= 26;
		public const int TabPressedInVillage	= 27;
		public const int OpenOptionsPopup		= 28;
		public const int CloseOptionsPopup		= 29;
		public const int FacebookShare			= 30;
	}
	
	/// <summary>
	/// No report sets Sent itself; StatTrackingClient sets it once a report's data is taken for a batch.
	/// </summary>
	public class ReportStateID
	{
		public const int Active 			= 0;
		public const int Complete 			= 1;
		public const int Sent               = 2;
	}
	
	/// <summary>
	/// Has the same parameters and return type as IStatTrackingService.GetActiveReportTypes.
	/// </summary>
	public delegate List<int> Delegate_GetActiveReportTypes(string GUID, string saltGUID);
	/// <summary>
	/// Has the same parameters as IStatTrackingService.StoreReportBatch.
	/// </summary>
	public delegate void Delegate_StoreReportBatch(string GUID, string saltGUID, List<ReportData> Reports);

	/// <summary>
	/// Marked for .NET serialization so report records can be serialized.
	/// </summary>
	[Serializable()]
	public class ReportData
	{
		public int Type;
		/// <summary>
		/// There are always five slots. What each slot means depends on Type, as set by the report
		/// that filled it.
		/// </summary>
		public int[] GenericData = new int[5];
		/// <summary>
		/// MinValue is the "no completion time yet" sentinel that GetReportData tests.
		/// </summary>
		public DateTime CompletionTime = DateTime.MinValue;
		
		public ReportData() { }
	}
	
	public interface IStatTrackingService
	{
		void StoreReportBatch(string GUID, string saltGUID, List<ReportData> Reports);
		List<int> GetActiveReportTypes(string GUID, string saltGUID);
	}

	public interface IStatTrackingClient
	{
		/// <summary>
		/// Receives the report type and a per-report data value: null from the base CompleteReport,
		/// true from the castle-views overload and 1 from the tutorial report.
		/// </summary>
		void AddReport(int type, object data);
	}

}
