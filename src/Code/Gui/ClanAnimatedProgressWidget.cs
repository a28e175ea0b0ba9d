/*
 * Shows the player's clan level and the progress toward the next level. The displayed points are
 * animated toward the session's actual clan points one level segment at a time. On each update the
 * widget first syncs the clan description, then advances the bar by one step if its animation is
 * idle, and then rewrites the texts. _currentPointsValue and _currentLevel hold the displayed
 * values, which lag behind the real ones until the animation catches up.
 */
using System;

namespace Gui
{
  public sealed class ClanAnimatedProgressWidget : CustomWidget
  {
    public new const string TypeName = "clanAnimatedProgress";

    [BindWidget("level")]
    private RichTextWidget _level;

    [BindWidget("progressText")]
    private RichTextWidget _progressText;

    [BindWidget("progressBar")]
    private AnimatedProgressWidget _progress;

    /// <summary>
    /// The session is captured when the widget is built, and a null session makes OnUpdate do
    /// nothing.
    /// </summary>
    private Logic.LogicSession _session = GameCore.getSession ();
    private SharedTypes.ClanDescription _clanDescription;
    private long _currentPointsValue;
    private uint _currentLevel;

    public ClanAnimatedProgressWidget()
    {
      Reset ();
    }

    public override string GetTypeName()
    {
      return TypeName;
    }

    private long _getLevelMinPoints(uint level)
    {
      var levelData = _session.baseCoefficients.clanLevelTable.getDataByLevel (level);
      // A level with no table row counts as having a minimum of 1 point.
      return levelData != null ? levelData.minPoints : 1;
    }

    /// <summary>
    /// The result is the fraction of the way from this level's minimum to the next level's minimum.
    /// For example, minimums of 100 and 300 with 200 points give 0.5, and a next level at or below
    /// this one gives 0.
    /// </summary>
    private float _getProgressBarValue(uint level)
    {
      var a = _getLevelMinPoints (level);
      var b = _getLevelMinPoints (level + 1);
      if (b <= a)
        return 0.0f;
      return Convert.ToSingle (_currentPointsValue - a)
        / Convert.ToSingle (b - a);
    }

    private void _updateClanDescription()
    {
      // This is a reference comparison, so only a different description object causes work. The
      // first non-null description snaps the bar into place without animating, a later replacement
      // keeps the displayed values so the change animates, and a null description resets
      // everything to 0.
      if (_clanDescription == _session.playerData.clanDescription)
        return;

      if (_session.playerData.clanDescription == null)
      {
        _currentPointsValue = 0;
        _currentLevel = 0;
      }
      else
      {
        if (_clanDescription == null)
        {
          _currentPointsValue = _session.playerData.clanDescription.points;
          _currentLevel = _session.baseCoefficients.clanLevelTable.getLevelByPoints (_currentPointsValue);
          _progress.ResetValue (_getProgressBarValue (_currentLevel));
        }
      }
      _clanDescription = _session.playerData.clanDescription;
    }

    private void _updateProgressBar()
    {
      // A full bar means the displayed points reached the next level's boundary, so the bar
      // restarts empty one level higher. An empty bar while the displayed points are above the
      // target refills one level lower.
      if (_progress.Value == 1.0f)
      {
        _progress.ResetValue (0.0f);
        _currentLevel++;
      }
      else
      {
        if (_progress.Value == 0.0f
          && _currentPointsValue != 0
          && _currentPointsValue > _clanDescription.points)
        {
          _progress.ResetValue (1.0f);
          _currentLevel--;
        }
      }

      if (_currentPointsValue != _clanDescription.points)
      {
        var currentLevelPoints = _session.baseCoefficients.clanLevelTable.getLevelByPoints (_clanDescription.points);
        // If the target is in the displayed level, the bar animates straight to its fraction. If
        // it is higher, the bar fills and the points jump to the next minimum, so going from level
        // 2 to level 4 fills, rolls over to 3, fills again, rolls over to 4, and then settles. A
        // lower target works the same way in reverse.
        if (_currentLevel == currentLevelPoints)
        {
          _currentPointsValue = _clanDescription.points;
          _progress.SetValue (_getProgressBarValue (currentLevelPoints));
        }
        else
        {
          if (_currentLevel < currentLevelPoints)
          {
            _progress.SetValue (1.0f);
            _currentPointsValue = _getLevelMinPoints (_currentLevel + 1);
          }
          else
          {
            if (_currentLevel > currentLevelPoints)
            {
              _progress.SetValue (0.0f);
              _currentPointsValue = _getLevelMinPoints (_currentLevel);
            }
          }
        }
        // The end effect is shown only on the final segment, when the displayed points equal the
        // real points.
        _progress.ShowEndEffect = _currentPointsValue == _clanDescription.points;
      }
    }

    private void _updateTextOutput()
    {
      _level.Format (_currentLevel);

      var currentLevelPoints = _getLevelMinPoints (_currentLevel);
      var nextLevelPoints = _getLevelMinPoints (_currentLevel + 1);
      // When there is no higher level, the span becomes the larger of this level's minimum and the
      // displayed points, minus the minimum.
      if (nextLevelPoints <= currentLevelPoints)
        nextLevelPoints = Math.Max (currentLevelPoints, _currentPointsValue);
      if (isAnimated ())
      {
        // While animating, the numerator comes from the bar's fraction, so 0.25 of a 200-point
        // span shows 50.
        _progressText.Format (
          (long) (_progress.Value * (nextLevelPoints - currentLevelPoints)),
          nextLevelPoints - currentLevelPoints);
      }
      else
      {
        _progressText.Format (_currentPointsValue - currentLevelPoints, nextLevelPoints - currentLevelPoints);
      }
    }

    public override void OnUpdate(float theDelta)
    {
      base.OnUpdate(theDelta);

      if (_session == null)
        return;

      _updateClanDescription ();

      if (_clanDescription == null)
        return;

      if (!_progress.isAnimated())
        _updateProgressBar();


      _updateTextOutput();
    }

    /// <summary>
    /// This reads _clanDescription.points, so the description must be non-null. It also reports
    /// true while the displayed points are still behind the real points.
    /// </summary>
    public bool isAnimated()
    {
      return _progress.isAnimated () || _currentPointsValue != _clanDescription.points;
    }
  }
}
