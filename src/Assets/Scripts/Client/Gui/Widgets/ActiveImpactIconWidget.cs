/*
 * Shows a small icon for one active global impact, with a tooltip describing it. When its data is
 * updated it looks up the impact and the item tied to impactDesc's id in the session and maps that
 * item's icon file to a buff texture path. Hovering opens a tooltip whose parameters are resolved
 * through OnContextParam, and while the tooltip is open each tick invalidates it so its values
 * stay current.
 */
using System;
using UnityEngine;

using Common;

using Shared.GlobalImpacts;

using SharedTypes.GlobalImpacts;
using Common.Logger;

namespace Gui
{
    public sealed class ActiveImpactIconWidget : CustomWidget, IToolTipOwner
    {
        private const string ACTIVE_IMPACT_TOOLTIP_FORM = "ToolTip2Form";
        public const string TypeName = "impact_icon";
        private const string ITEMS_FOLDER_PREFIX = "items";
        private const string IMPACTS_FOLDER_PREFIX = "buffs";
        private const string IMPACT_ICON_SUFFIX = "_pic";
        private static Logger _log = Logger.@get(typeof(ActiveImpactIconWidget));

        /// <summary>
        /// Fixed icon size, 25 by 26.
        /// </summary>
        public static readonly Geom2d.Vector SIZE = new Geom2d.Vector( 25, 26 );

        [BindWidget("activeImpactImage")]
        private ImageWidget _activeImpactImage;

        private GlobalImpactBase _impactBase;
        private Loot.ItemDesc _impactItem;

        private ToolTipData _toolTipData = new ToolTipData();
        [BindAttribute("tooltip_delay")]
        private float _toolTipDelay = 0.5f;
        private ToolTipForm _toolTipForm;

        public ActiveImpactIconWidget()
        {
            Reset();
        }

        /// <summary>
        /// Must be set before OnUpdateData, which does nothing while it is null.
        /// </summary>
        public SharedTypes.GlobalImpacts.GlobalImpactDescription impactDesc { get; set; }
        public ToolTipData ToolTip { get { return _toolTipData; } }


        public override string GetTypeName()
        {
            return TypeName;
        }

        public override void OnAddedToParent()
        {
            base.OnAddedToParent();
            // Running the tick on attach refreshes a tooltip that is already open right away
            // instead of on the next tick.
            OnTick();
        }

        public override void OnTick()
        {
            base.OnTick();

            if (_toolTipForm != null)
            {
                _toolTipForm.Invalidate();
            }
        }

        public override void OnUpdateData()
        {
            base.OnUpdateData();

            Logic.LogicSession session = GameCore.getSession();

            if (session == null || impactDesc == null)
            {
                return;
            }

            _impactBase = session.globalImpacts.getGlobalImpact(impactDesc.impactId);
            // If no item is stored for the impact, TryGetValue leaves _impactItem at its default
            // value of null, and the image is then cleared.
            session.impactItems.TryGetValue(impactDesc.impactId, out _impactItem);

            _setImage(_impactItem);
        }

        private void _setImage(Loot.ItemDesc itemDesc)
        {
            if (_activeImpactImage == null)
                return;
            if (itemDesc != null)
            {
                // Lower-casing makes the prefix test case-insensitive.
                var iconName = (itemDesc.icon ?? String.Empty).ToLower();
                if (!String.IsNullOrEmpty(iconName))
                {
                    // Item icons are redirected to the buffs folder; for example "Items/Sword.png"
                    // becomes "buffs/sword.png" and then "textures/buffs/sword_pic".
                    if(iconName.StartsWith(ITEMS_FOLDER_PREFIX))
                    {
                        iconName = iconName.Remove (0, ITEMS_FOLDER_PREFIX.Length);
                        iconName = IMPACTS_FOLDER_PREFIX + iconName;
                    }
                    
                    // Everything from the first dot on is dropped and the "_pic" suffix is
                    // appended.
                    iconName = "textures/" + iconName.Substring(0, iconName.IndexOf(".")) + IMPACT_ICON_SUFFIX;
                }
                else
                {
                    _log.Error("Impact item has no icon name, itemId={0}", itemDesc.baseItemId);
                }

                // When the icon name is empty this assigns that empty string, leaving the image
                // blank.
                _activeImpactImage.ImageId = iconName;
            }
            else
            {
                _activeImpactImage.ImageId = String.Empty;
            }
        }


        public override void MouseEnter()
        {
            base.MouseEnter();
            _showTooltip();
        }

        public override void MouseLeave()
        {
            base.MouseLeave();
            _hideTooltip();
        }

        /// <summary>
        /// Tooltip context callback; it forwards the parameter name with the impact description,
        /// impact and item so the helper can fill in the value.
        /// </summary>
        public void OnContextParam(string theName, ref string theValue, ref bool theResult)
        {
            Helper.GetGlobalImpactContextParam(impactDesc, _impactBase, _impactItem, theName,
                ref theValue, ref theResult);
        }


        private void _showTooltip()
        {
            ToolTip.TextId = "ImpactIcon_Tooltip";
            ToolTip.Context = OnContextParam;

            // Keeps the shown form so OnTick can invalidate it while the cursor stays over the
            // icon.
            _toolTipForm = Gui.ToolTip.ForceShow(this, ACTIVE_IMPACT_TOOLTIP_FORM, _toolTipDelay);

        }

        private void _hideTooltip()
        {
            // Dropping the reference stops OnTick from invalidating a tooltip that is being
            // hidden.
            _toolTipForm = null;
            Gui.ToolTip.Hide(ACTIVE_IMPACT_TOOLTIP_FORM);
        }

        bool IToolTipOwner.IsMouseOver
        {
            get { return IsMouseOver; }
        }
    }
}
