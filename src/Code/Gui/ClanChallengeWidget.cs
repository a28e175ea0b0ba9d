/*
 * Shows the current clan PvP challenge as remaining-time text and up to three subchallenge panels.
 * The challenge data lives in static fields so that it can be set while no widget exists, and the
 * single registered instance is told to refresh through InvalidateData. Each frame, a queued next
 * challenge is promoted once its start time has passed, and the panels are refreshed when the
 * running challenge ends. Times are compared as Unix time against the session's server time.
 */
using System;
using System.Linq;
using Common;
using Logic;

namespace Gui
{
  public sealed class ClanChallengeWidget : CustomWidget
  {
    public new const string TypeName = "ClanChallengeWidget";

    private static readonly new Common.Logger.Logger _log = Common.Logger.Logger.@get(typeof(ClanChallengeWidget));

    /// <summary>
    /// A challenge that has not started yet. It waits here until makeNextChallengeLastIfNextStarted
    /// promotes it.
    /// </summary>
    public static SharedTypes.ClanPvPChallenge nextChallenge = null;
    public static SharedTypes.ClanPvPChallenge lastChallenge
    {
      get
      {
        return _lastChallenge;
      }
      // Assigning a challenge rebuilds the clan's progress only if it is missing or belongs to a
      // different challenge, then refreshes the registered widget.
      set
      {
        _lastChallenge = value;
        _invalidateChallengeData ();
      }
    }

    /// <summary>
    /// A null challenge never counts as started. These time checks need a session from GameCore.
    /// </summary>
    private static bool _challengeStarted(SharedTypes.ClanPvPChallenge challenge)
    {
      return null != challenge &&
        challenge.startTime <= ZENRAVIA.Server.Times.TimeManager.convertDateTimeToUnixTime(GameCore.getSession ().serverTime);
    }

    /// <summary>
    /// A null challenge always counts as ended.
    /// </summary>
    public static bool challengeEnded(SharedTypes.ClanPvPChallenge challenge)
    {
      return null == challenge ||
        challenge.endTime <= ZENRAVIA.Server.Times.TimeManager.convertDateTimeToUnixTime (GameCore.getSession ().serverTime);
    }

    private static void _generateChallengeProgress(bool force)
    {
      var clanDescription = GameCore.getSession ().playerData.clanDescription;
      if (clanDescription == null || !_challengeStarted (lastChallenge))
        return;

      // Progress is recreated when forced, when it is missing, or when its id does not match the
      // challenge. Progress for the same challenge is otherwise kept.
      if (force || clanDescription.challengeProgress == null || clanDescription.challengeProgress.id != lastChallenge._id)
      {
        clanDescription.challengeProgress = SharedTypes.ClanDescription.ChallengeProgress.create (lastChallenge);
      }
    }

    private static void _invalidateChallengeData ()
    {
      _generateChallengeProgress (false);
      if (null != _instance)
        _instance.InvalidateData ();
    }

    public static void makeNextChallengeLastIfNextStarted ()
    {
      if (_challengeStarted (nextChallenge))
      {
        // Writing the field directly bypasses the setter, so progress is regenerated by force. The
        // non-forced regeneration inside _invalidateChallengeData then finds matching ids and
        // leaves it alone.
        _lastChallenge = nextChallenge;
        nextChallenge = null;

        _generateChallengeProgress (true);
        _invalidateChallengeData ();
      }
    }

    [BindWidget ("remainingTime")]
    private readonly RichTextWidget _remainingTime;

    [BindWidget ("leftChallenge")]
    private readonly ClanSubchallengeWidget _leftChallenge;

    [BindWidget ("centerChallenge")]
    private readonly ClanSubchallengeWidget _centerChallenge;

    [BindWidget ("rightChallenge")]
    private readonly ClanSubchallengeWidget _rightChallenge;

    private static ClanChallengeWidget _instance = null;
    private static SharedTypes.ClanPvPChallenge _lastChallenge = null;
    private bool _challengeIsActive = false;

    public ClanChallengeWidget ()
    {
      Reset ();
    }

    public override string GetTypeName ()
    {
      return TypeName;
    }
      
    public override void OnUpdate (float theDelta)
    {
      base.OnUpdate (theDelta);

      makeNextChallengeLastIfNextStarted ();
      _updateRemainingTime ();

      // _challengeIsActive still holds last frame's value here, so the panels refresh exactly once
      // when a running challenge passes its end time.
      if (_challengeIsActive && challengeEnded (lastChallenge))
        _updateChallengeParts();

      _challengeIsActive = _challengeStarted(lastChallenge) && !challengeEnded (lastChallenge);
    }

    public override void OnUpdateData ()
    {
      base.OnUpdateData ();

      _updateRemainingTime ();
      _updateChallengeParts ();
    }

    private void _updateRemainingTime ()
    {
      if (lastChallenge == null)
      {
        _remainingTime.Text =
          TextManager.Singleton.ParseAndFormat ("CCW_ChallengeFinished");
      }
      else
      {
        var timeRemaining = ZENRAVIA.Server.Times.TimeManager.getDateTimeFromUnixTime (lastChallenge.endTime) - GameCore.getSession ().serverTime;
        if (timeRemaining <= TimeSpan.Zero)
        {
          _remainingTime.Text =
            TextManager.Singleton.ParseAndFormat ("CCW_ChallengeFinished");
        }
        else
        {
          string time = string.Empty;
          bool isBlockOpened = false;

          // Units below the first non-zero one are always shown, so 1 day 0 hours 5 minutes keeps
          // the zero hours. Seconds are never shown, and less than one minute leaves the time
          // string empty.
          if (timeRemaining.Days > 0)
          {
            time += timeRemaining.Days + TextManager.Singleton.ParseAndFormat ("CCW_TimeDays");
            isBlockOpened = true;
          }
          if (timeRemaining.Hours > 0 || isBlockOpened)
          {
            time += (isBlockOpened ? " " : string.Empty) + timeRemaining.Hours + TextManager.Singleton.ParseAndFormat ("CCW_TimeHours");
            isBlockOpened = true;
          }
          if (timeRemaining.Minutes > 0 || isBlockOpened)
          {
            time += (isBlockOpened ? " " : string.Empty) + timeRemaining.Minutes + TextManager.Singleton.ParseAndFormat ("CCW_TimeMinutes");
            isBlockOpened = true;
          }

          _remainingTime.Text =
            TextManager.Singleton.ParseAndFormat ("CCW_RemainingTime", time);
        }
      }
    }

    private void _updateChallengeParts()
    {
      if (lastChallenge == null || lastChallenge.subchallenges == null)
      {
        _leftChallenge.subchallenge = null;
        _centerChallenge.subchallenge = null;
        _rightChallenge.subchallenge = null;
      }
      else
      {
        // The first three subchallenges fill the left, center and right panels in order. Missing
        // ones set a panel to null, and any beyond three are not shown.
        _leftChallenge.subchallenge = lastChallenge.subchallenges.FirstOrDefault ();
        _centerChallenge.subchallenge = lastChallenge.subchallenges.Skip (1).FirstOrDefault ();
        _rightChallenge.subchallenge = lastChallenge.subchallenges.Skip (2).FirstOrDefault ();
      }
    }

    public override void OnAddedToParent()
    {
      base.OnAddedToParent();
      // Only one instance is tracked: each addition to a parent replaces it, and each removal
      // clears it.
      _instance = this;
    }

    public override void OnRemovedFromParent()
    {
      base.OnRemovedFromParent();
      _instance = null;
    }
  }
}
