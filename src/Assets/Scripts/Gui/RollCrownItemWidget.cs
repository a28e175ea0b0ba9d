/*
 * Shows one crown of the unit-upgrade strip: a level number, a tooltip listing the level's
 * upgraded parameters, and an image for its state (Upgraded, Available or Current). The image
 * comes from the owning RollCrownsProgressWidget. setData must run first, because it stores the
 * parent whose image ids and animation settings every later image choice reads. setNewState either
 * swaps the image at once or, for the Available to Current and Current to Upgraded steps, starts a
 * frame animation. OnUpdate advances that animation each tick until it ends, then puts back the
 * static image for the new state.
 */
using Geom2d;
using Common;
using DataStructs;
using UpgradeUnit = DataStructs.UpgradeUnit;
using UnityEngine;
using Logic;

using Common.Logger;

namespace Gui
{
    public class RollCrownItemWidget : CustomWidget, IToolTipOwner
    {
        public enum State
        {
            Upgraded = 0,
            Available = 1,
            Current = 2,
        }

        /// <summary>
        /// Timing for one transition animation. framesPerSecond is derived so that the frame index
        /// equals elapsed time times the rate: 10 frames over 0.5 s gives a rate of 20, so frame 5
        /// is shown at 0.26 s.
        /// </summary>
        private class ChangeImageData
        {
            public uint framesCount;
            public float fullTime = 1.0f;

            //lifetime data
            public float elapsedTime = float.Epsilon;
            public float framesPerSecond = 1.0f;

            public ChangeImageData(uint framesCount, float fullTime)
            {
                this.framesCount = framesCount;
                this.fullTime = fullTime;
                elapsedTime = float.Epsilon;
                framesPerSecond = framesCount / fullTime;
            }

        }

        public const string TypeName = "roll_crown_item";

        [BindWidget("image")]   
        private ImageWidget _image;
        [BindWidget("level")]   
        private RichTextWidget _level;
        [BindWidget("hint")]
        private HintAreaWidget _hint;

        private UpgradeUnit.UpgradeDescOneLevel _desc;
        private RollCrownsProgressWidget _parent;

        private ChangeImageData _changeImageData = null;
        private RollCrownItemWidget.State _currState = State.Available;

        public RollCrownItemWidget()
        {
            if (GetType() == typeof(RollCrownItemWidget))
                Reset();
        }

        private ToolTipData _toolTipData = new ToolTipData();

        ToolTipData IToolTipOwner.ToolTip { get { return _toolTipData; } }
        bool IToolTipOwner.IsMouseOver { get { return IsMouseOver; } }

        /// <summary>
        /// True while a transition animation is running; OnUpdate clears it when the animation
        /// ends.
        /// </summary>
        private bool _isProcessChanged
        {
            get { return !(null == _changeImageData); }
        }

        /// <summary>
        /// -1 until setData supplies a level description.
        /// </summary>
        public int upgradeLevel { get { return null == _desc ? -1 : _desc.level; } }

        public override string GetTypeName()
        {
            return TypeName;
        }

        public override void OnUpdate(float theDelta)
        {
            base.OnUpdate(theDelta);

            // Once elapsed time reaches fullTime, the animation image is replaced by the static
            // image of _currState, which setNewState has already switched to the target state.
            if (_isProcessChanged)
            {
                var d = _changeImageData;

                d.elapsedTime += theDelta;
                if (d.elapsedTime >= d.fullTime)
                {
                    _image.ImageId = _getImageId();
                    _image.ImageFrame = 0;
                    _changeImageData = null;
                }
                else
                {
                    // The cast truncates fractional frames, so each frame holds for
                    // 1/framesPerSecond seconds.
                    uint frameNum = (uint)(d.elapsedTime * d.framesPerSecond);
                    _image.ImageFrame = frameNum;
                }
            }
        }

        public void setData(UpgradeUnit.UpgradeDescOneLevel desc, RollCrownItemWidget.State currState, RollCrownsProgressWidget parent, ArmyUnit creatureDesc)
        {
            _desc = desc;
            _currState = currState;
            _parent = parent;

            _image.ImageId  = _getImageId();
            _image.ImageFrame = 0;
            _level.Text = upgradeLevel.ToString();
            _hint.ToolTip.Text = _getTooltip(creatureDesc);
            // The context resolver supplies the crown-state text whenever the tooltip is resolved,
            // so the text follows _currState as setNewState changes it.
            _hint.ToolTip.Context = onResolveContext;
        }

        public void onResolveContext(string key, ref string value, ref bool result)
        {
            // Acts only on the crown-state key, and only if no earlier resolver has set result;
            // other keys pass through untouched.
            if (!result && "unit_upgrade_crown_state" == key)
            {
                switch (_currState)
                {
                case State.Available:
                    value = TextManager.Singleton.ParseAndFormat("UU_UpgrDesc_Available");
                    break;
                case State.Current:
                    value = TextManager.Singleton.ParseAndFormat("UU_UpgrDesc_Current");
                    break;
                case State.Upgraded:
                    value = TextManager.Singleton.ParseAndFormat("UU_UpgrDesc_Upgraded");
                    break;
                default:
                    value = string.Empty;
                    break;
                }
                result = true;
            }
        }

        public void setNewState(State newState, bool force)
        {
            // A forced change skips any animation and shows the new state's static image at frame
            // 0.
            if (force)
            {
                _currState = newState;
                _image.ImageId  = _getImageId();
                _image.ImageFrame = 0;

                return ;
            }
            string imageId;
            uint framesCount;
            float time;
            // Only the two animated transitions create ChangeImageData. The image's column count
            // is set to the frame count, so the frame numbers OnUpdate sets range over that many
            // columns. _currState is updated now so that the static image chosen at the end
            // matches the new state.
            if (_getImageDataForAnim(_currState, newState, out imageId, out framesCount, out time))
            {
                _changeImageData = new ChangeImageData(framesCount, time);
                _image.ImageId = imageId;

                _image.Image.Cols = framesCount;

                _currState = newState;
            }
            else
            {
                // Any other transition, such as Available straight to Upgraded, swaps the image
                // immediately.
                _currState = newState;
                _image.ImageId = _getImageId();
                _image.ImageFrame = 0;
            }
        }

        private string _getTooltip(ArmyUnit creatureDesc)
        {
            string upgrInfo = UpgradeUnitHelper.getUpgradedParams(_desc, creatureDesc);

            var result = TextManager.Singleton.ParseAndFormat("UU_UpgrDesc_Template", upgrInfo);
            return result;
        }

        /// <summary>
        /// Both animated transitions share the parent's frame count and duration and differ only in
        /// the image id; a false result tells setNewState to skip the animation.
        /// </summary>
        private bool _getImageDataForAnim(State currState, State newState, out string imageId, out uint framesCount, out float time)
        {
            imageId = string.Empty;
            framesCount = 0;
            time = float.Epsilon;
            bool result = false;

            if (currState == State.Current && newState == State.Upgraded)
            {
                imageId = _parent.cur2UpgrImageId;
                framesCount = _parent.changeUpgrFrames;
                time = _parent.changeUpgrImgTime;
                result = true;
            }
            else if (currState == State.Available && newState == State.Current)
            {
                imageId = _parent.avail2curImageId;
                framesCount = _parent.changeUpgrFrames;
                time = _parent.changeUpgrImgTime;
                result = true;
            }

            return result;
        }

        /// <summary>
        /// Available is the fallback, so any state other than Current or Upgraded gets the
        /// available image.
        /// </summary>
        private string _getImageId()
        {
            string result = _parent.crownImageIdAvailable;
            switch (_currState)
            {
            case State.Current:
                result = _parent.crownImageIdCurrent;
                break;
            case State.Upgraded:
                result = _parent.crownImageIdUpgraded;
                break;
            default:
                break;
            }
            return result;
        }
    }
}
