/*
 * Shows a creature slot: an image, a count and a name resolved from a creature id. setCreature
 * looks up the ArmyUnit, sets the image, and then shows or hides the texts. The sealed subclasses
 * call the base method first and then set a border: the small variant always uses one border, and
 * the big variant picks a border by unit tier. An empty creature id clears the slot.
 */
using System;

using UnityEngine;

namespace Gui
{
    public abstract class BoosterCreatureWidget : CustomWidget
    {
        /// <summary>
        /// Null means an empty slot; isHasCreature reads it.
        /// </summary>
        protected DataStructs.ArmyUnit _armyUnit = null;

        [BindWidget("creatureImage")]
        protected ImageWidget _creatureImage = null;
        [BindWidget("borderImage")]
        protected ImageWidget _borderImage = null;
        [BindWidget("creaturesCountText")]
        protected RichTextWidget _creaturesCountText = null;
        [BindWidget("creatureNameText")]
        protected RichTextWidget _creatureNameText = null;

        public bool isHasCreature { get { return null != _armyUnit; } }

        public BoosterCreatureWidget()
        { }

        public virtual void setCreature(uint creatureId, int count)
        {
            // UInt32.MaxValue marks an empty slot. A lookup that returns null is treated as empty
            // too, because isHasCreature checks for null.
            if (creatureId != UInt32.MaxValue)
            {
                _armyUnit = DataStructs.ArmyUnit.getDescByCreatureId(creatureId);
            }
            else
            {
                _armyUnit = null;
            }

            _setCreatureImage();

            if (isHasCreature)
            {
                if (_creaturesCountText != null)
                {
                    _creaturesCountText.Visible = isHasCreature;
                    // The count is formatted into the text only when a creature is present.
                    _creaturesCountText.Format(count);
                }

                if (_creatureNameText != null && _armyUnit != null)
                {
                    _creatureNameText.Visible = isHasCreature;
                    _creatureNameText.Format(_armyUnit.name);
                }
            }
            else
            {
                if (_creaturesCountText != null) _creaturesCountText.Visible = false;
                if (_creatureNameText != null) _creatureNameText.Visible = false;
            }
        }

        protected void _setCreatureImage()
        {
            if (_creatureImage != null)
            {
                if (_armyUnit != null)
                {
                    _creatureImage.Visible = true;
                    // The texture path is the units folder plus the unit's icon name.
                    string textureName = "textures/units/" + _armyUnit.icon;
                    _creatureImage.ImageId = textureName;
                }
                else
                {
                    _creatureImage.Visible = false;
                }
            }
        }

        protected void _setSlotBorder(string imageName)
        {
            if (_borderImage != null)
            {
                // An empty or null name hides the border instead of setting an image.
                if (String.IsNullOrEmpty(imageName))
                {
                    _borderImage.Visible = false;
                }
                else
                {
                    _borderImage.ImageId = imageName;
                    _borderImage.Visible = true;
                }
            }
        }
    }

    public sealed class BoosterCreatureSmall : BoosterCreatureWidget
    {
        public const string TypeName = "boosterCreatureSmall";

        public BoosterCreatureSmall()
        {
            // Sealed, so Reset runs unconditionally here.
            Reset();
        }

        public override void setCreature(uint creatureId, int count)
        {
            base.setCreature(creatureId, count);
            // The small border is set and shown even when the slot is empty.
            _setSlotBorder("textures/interface/boosterForm/booster_form_small_border_0");
        }

        public override string GetTypeName()
        {
            return TypeName;
        }
    }

    public sealed class BoosterCreatureBig : BoosterCreatureWidget
    {
        public const string TypeName = "boosterCreatureBig";

        public BoosterCreatureBig()
        {
            Reset();
        }

        public override void setCreature(uint creatureId, int count)
        {
            base.setCreature(creatureId, count);

            string imageName = String.Empty;
            if (isHasCreature && _armyUnit != null)
            {
                // T1 gets border 0, and T2 or T3 get border 1. Any other tier, or an empty slot,
                // leaves the name empty, so the border is hidden.
                switch (_armyUnit.tier)
                {
                    case Units.UnitTir.T1: imageName = "textures/interface/boosterForm/booster_form_big_border_0"; break;
                    case Units.UnitTir.T2:
                    case Units.UnitTir.T3: imageName = "textures/interface/boosterForm/booster_form_big_border_1"; break;
                }
            }
            _setSlotBorder(imageName);
        }

        public override string GetTypeName()
        {
            return TypeName;
        }
    }
}
