/*
 * Runs StatTrackingClient against a service fixture that logs each request as a text line and
 * returns the report lines it received. Tests fire triggers through Trigger, which takes pairs of
 * a trigger and a value, then compare the lines from Send or WaitForBatch. Where a test searches
 * the log, it takes the log length first so that only its own requests are matched.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using StatTracking;
using Xunit;

/// <summary>
/// xUnit builds one StatTrackingServiceFixture for the whole collection and hands it to each test
/// class in it.
/// </summary>
[CollectionDefinition("StatTracking")]
public class StatTrackingCollection : ICollectionFixture<StatTrackingServiceFixture>
{
}

// The client is a singleton with fixed send limit and interval, so every test shares one
// session against one stand-in; each test sends what it completes before it ends.
[Collection("StatTracking")]
public class StatTrackingClientTests
{
	private readonly StatTrackingServiceFixture _Service;
	private readonly StatTrackingClient _Client;

	public StatTrackingClientTests(StatTrackingServiceFixture service)
	{
		_Service = service;
		_Client = service.Client;
	}

	[Fact]
	public void InitAsksForTheActiveTypesAndTriggersReachTheServiceInABatch()
	{
		// Requests carry the user GUID followed by its hash from CalculateMD5Hash.
		string guidAndSalt = StatTrackingServiceFixture.UserGUID + " " + _Client.CalculateMD5Hash(StatTrackingServiceFixture.UserGUID);
		int from = _Service.Lines().Count;
		_Service.Trigger(TriggerTypeID.PlayCard, 61);
		Assert.Equal(new List<string> { "3 61 0 0 0 0" }, _Service.Send());
		List<string> lines = _Service.Lines();
		// This line comes from Init and may predate the test, so the whole log is searched for it.
		Assert.Contains("GetActiveReportTypes " + guidAndSalt, lines);
		Assert.Contains(lines.Skip(from), l => l.StartsWith("StoreReportBatch " + guidAndSalt + " "));
		Assert.Contains(lines.Skip(from), l => l.StartsWith("Report " + StatTrackingServiceFixture.UserGUID + " 3 61 0 0 0 0 "));
	}

	[Fact]
	public void CalculateMD5HashGivesLowercaseHex()
	{
		// This is the standard MD5 digest of "abc", in lowercase hex.
		Assert.Equal("900150983cd24fb0d6963f7d28e17f72", _Client.CalculateMD5Hash("abc"));
	}

	[Fact]
	public void CompletedReportsAreReplacedAndSentOnceTenAreWaiting()
	{
		int from = _Service.Lines().Count;
		List<string> expected = new List<string>();
		for (int i = 1; i <= 10; i++) {
			_Service.Trigger(TriggerTypeID.FacebookShare, i);
			expected.Add("18 " + i + " 0 0 0 0");
			// With nine reports waiting, a second passes with no batch, so fewer than ten are not
			// sent at once.
			if (i == 9) Assert.False(_Service.WaitFor(() => _Service.BatchFrom(from) != null, 1));
		}
		// The tenth report starts the send, and the ten arrive in trigger order.
		Assert.Equal(expected, _Service.WaitForBatch(from, 20));
	}

	[Fact]
	public void AFewCompletedReportsAreSentOnceTheIntervalHasPassed()
	{
		// The time of the last request shows that the single report below waited out the send
		// interval.
		DateTime previous = _Service.LastLineTime();
		int from = _Service.Lines().Count;
		_Service.Trigger(TriggerTypeID.InitialPersonalDiplomacyAdded, 51);
		Assert.Equal(new List<string> { "5 51 0 0 0 0" }, _Service.WaitForBatch(from, 45));
		Assert.True(DateTime.Now.Subtract(previous).TotalSeconds > 25);
	}

	[Fact]
	public void SetTriggerStateLeavesTheReportsTakingTriggers()
	{
		// Both overloads turn PlayCard off, yet the card report still comes through.
		_Client.SetTriggerState(TriggerTypeID.PlayCard, false);
		_Client.SetTriggerState(ReportTypeID.CARD_USAGE, TriggerTypeID.PlayCard, false);
		_Service.Trigger(TriggerTypeID.PlayCard, 71);
		Assert.Equal(new List<string> { "3 71 0 0 0 0" }, _Service.Send());
	}

	[Fact]
	public void CastleAndAttackReportViews()
	{
		_Service.Trigger(TriggerTypeID.ViewVillageMap, 1, TriggerTypeID.ViewCastleMap, null,
			TriggerTypeID.ViewVillageMap, 1, TriggerTypeID.ViewVillageMap, 0,
			TriggerTypeID.CloseReport, null, TriggerTypeID.OpenReport, (short)3, TriggerTypeID.ViewBattle, null,
			TriggerTypeID.OpenReport, (short)5, TriggerTypeID.CloseReport, null);
		Assert.Equal(new List<string> { "1 0 0 0 0 0", "1 1 0 0 0 0", "2 0 5 0 0 0", "2 1 3 0 0 0" }, _Service.Send());
	}

	[Fact]
	public void CardWindowReports()
	{
		_Service.Trigger(TriggerTypeID.PlayCard, 11,
			TriggerTypeID.TogglePlayCardImmediately, true, TriggerTypeID.PlayCard, 12,
			TriggerTypeID.ToggleCardSearchUsage, true, TriggerTypeID.CloseCardWindow, null, TriggerTypeID.PlayCard, 13,
			TriggerTypeID.ToggleCardSearchUsage, true, TriggerTypeID.PlayCard, 14,
			TriggerTypeID.ToggleRecentFilter, true, TriggerTypeID.PlayCard, 15);
		// Plays 12, 14 and 15, each right after a toggle, get a second line; play 13 gets none
		// because a CloseCardWindow came between its toggle and the play.
		Assert.Equal(new List<string> { "3 11 0 0 0 0", "3 12 0 0 0 0", "3 13 0 0 0 0", "3 14 0 0 0 0", "3 15 0 0 0 0",
			"7 12 0 0 0 0", "8 14 0 0 0 0", "9 15 0 0 0 0" }, _Service.Send());
		_Service.Trigger(TriggerTypeID.InsufficientCPWarning, true, TriggerTypeID.BuyCardFail, 31, TriggerTypeID.BuyCardFail, 32,
			TriggerTypeID.CashInCards, null, TriggerTypeID.BuyCardSuccess, 500, TriggerTypeID.CloseCardWindow, null,
			TriggerTypeID.InsufficientCPWarning, false, TriggerTypeID.BuyCardFail, 33, TriggerTypeID.CloseCardWindow, null);
		// Each CloseCardWindow gives one line with the last failed purchase in that window, 32
		// then 33, and the first line also holds the 500 purchase.
		Assert.Equal(new List<string> { "10 32 1 500 1 0", "10 33 0 0 0 0" }, _Service.Send());
	}

	[Fact]
	public void TradingAndPremiumAdvert()
	{
		_Service.Trigger(TriggerTypeID.AdvancedTradingTurnedOn, 1, TriggerTypeID.ClosePremiumAdvert, true,
			TriggerTypeID.OpenPremiumAdvert, null, TriggerTypeID.ClosePremiumAdvert, true,
			TriggerTypeID.OpenPremiumAdvert, null, TriggerTypeID.ClosePremiumAdvert, false);
		Assert.Equal(new List<string> { "15 0 0 0 0 0", "15 1 0 0 0 0", "4 1 0 0 0 0" }, _Service.Send());
	}

	[Fact]
	public void TutorialCountsOnlyInAWorldAndTimesItsFollowOn()
	{
		_Service.Trigger(TriggerTypeID.TutorialAdvance, 1, TriggerTypeID.NumberOfWorldsPlayed, 2,
			TriggerTypeID.JoinGameWorld, 7, TriggerTypeID.TutorialAdvance, 3);
		Assert.Equal(new List<string> { "6 3 1 7 0 1" }, _Service.Send());
		// The sleep lets at least a second pass, so the timed field of the follow-on report below
		// falls within 1 to 60.
		System.Threading.Thread.Sleep(1500);
		_Service.Trigger(TriggerTypeID.NumberOfWorldsPlayed, 1, TriggerTypeID.TutorialQuit, 4);
		string[] followOn = Assert.Single(_Service.Send()).Split(' ');
		// The follow-on report keeps world 7 from the earlier JoinGameWorld.
		Assert.Equal(new[] { "6", "4", "0", "7" }, followOn.Take(4));
		Assert.InRange(int.Parse(followOn[4]), 1, 60);
		Assert.Equal("0", followOn[5]);
	}

	[Fact]
	public void AChangedWhiteTextBoxIsSentAndUnknownTypesAreNot()
	{
		// the stand-in lists types 17 and 99 as active
		_Service.Trigger(TriggerTypeID.OpenOptionsPopup, false, TriggerTypeID.CloseOptionsPopup, true);
		Assert.Equal(new List<string> { "17 1 0 0 0 0" }, _Service.Send());
	}

	[Fact]
	public void TerminateSendsTheGameTerminateReports()
	{
		_Service.Trigger(TriggerTypeID.ClickRandomAvatar, null, TriggerTypeID.ClickRandomAvatar, null,
			TriggerTypeID.TabPressedInVillage, true, TriggerTypeID.TabPressedInVillage, true, TriggerTypeID.TabPressedInVillage, false,
			TriggerTypeID.OpenPremiumAdvert, null, TriggerTypeID.OpenReport, (short)4, TriggerTypeID.ViewVillageMap, 1,
			TriggerTypeID.InsufficientCPWarning, true, TriggerTypeID.BuyCardFail, 77);
		_Client.Update(0.05);
		// Update runs before the log position is taken, so only the batch that Terminate sends is
		// read.
		int from = _Service.Lines().Count;
		_Client.Terminate();
		// The expected list is in ordinal order and the received lines are sorted the same way, so
		// the order they were sent in does not matter.
		Assert.Equal(new List<string> { "1 0 0 0 0 0", "10 77 1 0 0 0", "14 2 0 0 0 0", "15 0 0 0 0 0", "16 2 1 0 0 0", "2 0 4 0 0 0" },
			_Service.WaitForBatch(from, 10).OrderBy(r => r, StringComparer.Ordinal));
		// a new session for the tests after this one
		_Client.Init(_Service.Url, StatTrackingServiceFixture.UserGUID);
	}
}
