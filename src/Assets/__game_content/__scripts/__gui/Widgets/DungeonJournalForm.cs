/*
 * Renders one quest row in a quest list: a difficulty- or state-based icon and colour, the
 * translated quest name with an optional repeat count, and an optional blink animation. The owner
 * calls init with the quest data, and the row also redraws from OnAddedToParent. _updateWidget
 * only draws once the row has been added to a parent and holds a quest, so either call order ends
 * with one full redraw. _getRelativeQuestColor turns the gap between quest difficulty and player
 * level into text ids for the colour and icon.
 */
using Common;
using Logic;
using UnityEngine;

namespace Gui
{
    public class QuestListItemWidget : ListViewItemWidget
    {
        /// <summary>
        /// Reset runs here only when the object is exactly this type, so a derived class is left to
        /// run it itself.
        /// </summary>
        public QuestListItemWidget()
        {
            if (GetType() == typeof(QuestListItemWidget))
                Reset();
        }

        public const string TypeName = "QuestListItemWidget";
        public override string GetTypeName() { return TypeName; }

        [BindWidget("selector")]
        private ImageWidget _selectorWidget;
        [BindWidget("icon")]
        private ImageWidget _iconWidget;
        [BindWidget("text")]
        private RichTextWidget _textWidget;
        [BindWidget("blink")]
        private AnimationWidget _blinkWidget;

        private CQuest _quest;
        private bool _isActive;
        private bool _isComplete;
        private uint _count;
        private bool _blinking;
        /// <summary>
        /// Stays false until the row is attached, which keeps init from touching the bound child
        /// widgets before then.
        /// </summary>
        private bool _bControlsInited = false;

        public override void OnAddedToParent()
        {
            base.OnAddedToParent();
            // Redraws with any data init stored before the row was attached.
            _bControlsInited = true;
            _updateWidget();
        }

        public override void OnUpdateState()
        {
            base.OnUpdateState();
            // The selector image shows one frame per widget state, using the numeric value of
            // mState.
            if (_selectorWidget != null)
                _selectorWidget.ImageFrame = (uint)mState;
        }

        private void _updateWidget()
        {
            if (!_bControlsInited || _quest == null) return;
            string imgName = string.Empty;
            string strColor = string.Empty;
            _getRelativeQuestColor(out imgName, out strColor);
            // A completed active quest always shows the completion icon, whatever its difficulty.
            if (_isActive && _isComplete)
            {
                imgName = "QJ_QuestName_Image_Complete";
            }
            string qName = TextManager.Singleton.GetText(_quest.NameLabel);
            // The count suffix is added only to inactive rows that stand for more than one quest.
            if (!_isActive && _count > 1)
            {
                qName += TextManager.Singleton.ParseAndFormat("QJ_QuestCount", _count);
            }
            // Cuts the name to the 29-character limit before the colour is applied.
            qName = Helper.getEllipsisWidgetText(29, qName, true);
            _textWidget.Format(strColor, qName);
            _iconWidget.ImageId = TextManager.Singleton.GetText(imgName);
            _blinkWidget.Visible = _blinking;
            if (_blinkWidget.Visible)
                _blinkWidget.Start();
            else
                _blinkWidget.Stop();
        }

        /// <summary>
        /// Takes delta as quest difficulty minus player level and compares it with the session's
        /// questLevelDelta. With threshold 3 and player level 10, quest 14 gives delta 4 (hard),
        /// quest 8 gives -2 (normal) and quest 6 gives -4 (easy). Inactive quests always get the
        /// disabled set. Primary quests use the important image variants.
        /// </summary>
        private void _getRelativeQuestColor(out string img, out string color)
        {
            img = string.Empty;
            color = string.Empty;
            var session = GameCore.getSession();
            // Without a session both outputs stay empty.
            if (session == null) return;
            int p_level = (int)GameCore.getSession().playerData.description.level;
            int q_level = (int)_quest.Difficulty;
            int delta = q_level - p_level;
            int quest_level_delta = (int)session.baseCoefficients.questsParams.questLevelDelta;
            if (_isActive)
            {
                if (delta > quest_level_delta)
                {
                    color = "QJ_QuestName_Color_Hard";
                    img = _quest.IsPrimary() ? "QJ_QuestName_Image_Impotant_Hard" : "QJ_QuestName_Image_Common_Hard";
                }
                else if (delta <= quest_level_delta && delta >= -quest_level_delta)
                {
                    color = "QJ_QuestName_Color_Normal";
                    img = _quest.IsPrimary() ? "QJ_QuestName_Image_Impotant_Normal" : "QJ_QuestName_Image_Common_Normal";
                }
                else if (delta < -quest_level_delta)
                {
                    color = "QJ_QuestName_Color_Easy";
                    img = _quest.IsPrimary() ? "QJ_QuestName_Image_Impotant_Easy" : "QJ_QuestName_Image_Common_Easy";
                }
            }
            else
            {
                color = "QJ_QuestName_Color_Disable";
                img = _quest.IsPrimary() ? "QJ_QuestName_Image_Impotant_Disable" : "QJ_QuestName_Image_Common_Disable";
            }
        }

        internal void init(CQuest quest, bool isActive, bool isComplete, uint count, bool blinking)
        {
            // Keeps the result of Clone rather than the caller's reference. If Clone does not
            // return a CQuest, _quest is null and nothing is drawn.
            _quest = quest.Clone() as CQuest;
            _isActive = isActive;
            _isComplete = isComplete;
            _count = count;
            _blinking = blinking;
            _updateWidget();
        }
    }
}
