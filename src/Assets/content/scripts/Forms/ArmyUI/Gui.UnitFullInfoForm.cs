/*
 * Shows a full information form for one army unit. Show activates the form through the GUI
 * manager, fills it from an ArmyUnit and keeps it in a static field that `form` exposes, until
 * Close clears that field and deactivates the form. Filling first checks that the unit has
 * abilities and takes ability 0 as the default. It then sets the unit icon, lays out one icon with
 * a tooltip for each shown ability across two panels, and updates the morale indicator.
 * OnContextParam resolves text placeholders from the form, the unit and the default ability in
 * turn, and updateParams re-invalidates the text in the parameter and resist panels.
 */
using Common;
using DataStructs;
using Geom2d;
using Logic;
using RPG;
using UnityEngine;

namespace Gui
{
	public class UnitFullInfoForm : global::Gui.Form
	{
		private static global::Common.Logger.Logger _log;
		public new static string TypeName;

		public static string abilityPassiveTemplate;

		public static string abilityNormalTemplate;

		public static string abilityCooldownTemplate;

		public static string abilityBuffTemplate;

		public static string abilityNormalLimitedShotTemplate;

		public const string abilityNormalRangeUnlimitedTemplate = "AbilityNormalRangeUnlimitedTemplate";

		private const string _resFormFolder = "textures/interface/army_manager/";

		private const string _resUnitsFolder = "textures/units/";

		[BindWidgetAttribute("abilities_panel")]
		private global::Gui.Widget _abilitiesPanel;

		[BindWidgetAttribute("features_panel")]
		private global::Gui.Widget _featuresPanel;

		[BindWidgetAttribute("icon")]
		private global::Gui.ImageWidget _icon;

		[BindWidgetAttribute("descText")]
		private global::Gui.RichTextWidget _descText;

		[BindWidgetAttribute("unit_params")]
		private global::Gui.Widget _unitParams;

		[BindWidgetAttribute("unit_resists")]
		private global::Gui.Widget _unitResists;

		[BindWidgetAttribute("crit_chance_tooltip")]
		private global::Gui.HintAreaWidget _tooltip;

		[BindWidgetAttribute("morality_max")]
		protected ImageWidget moralityMax;

		[BindWidgetAttribute("morality_positiove")]
		protected ImageWidget moralityPos;

		[BindWidgetAttribute("morality_negative")]
		protected ImageWidget moralityNeg;

		[BindWidgetAttribute("morality_min")]
		protected ImageWidget moralityMin;

		[BindWidgetAttribute("morality_value")]
		protected RichTextWidget moralityValue;

		private DataStructs.ArmyUnit _unitDesc;

		private AbilityBase _defaultAbility;

		/// <summary>
		/// Holds the last form returned by Show. It is set only after a successful activation and
		/// cleared by Close.
		/// </summary>
		private static UnitFullInfoForm _form;

		public static UnitFullInfoForm form
		{
			get
			{
				return _form;
			}
		}

		public UnitFullInfoForm()
		{
			// Reset runs only when the object is exactly this type; for a derived type this
			// constructor skips it.
			if (base.GetType() == typeof(UnitFullInfoForm))
			{
				this.Reset();
			}
		}

		internal static global::Gui.UnitFullInfoForm Show(DataStructs.ArmyUnit unitDesc)
		{
			// The `as` cast yields null when the manager returns no form or a form of another
			// type; nothing is filled then and the static form keeps its previous value.
			global::Gui.UnitFullInfoForm unitFullInfoForm = global::Gui.Manager.Singleton.ActivateForm(global::Gui.UnitFullInfoForm.TypeName, true) as global::Gui.UnitFullInfoForm;
			if (unitFullInfoForm == null)
			{
				return null;
			}
			unitFullInfoForm._setUnitDescription(unitDesc);
			global::Gui.UnitFullInfoForm._form = unitFullInfoForm;
			return unitFullInfoForm;
		}

		public static void Close()
		{
			global::Gui.UnitFullInfoForm._form = null;
			global::Gui.Manager.Singleton.DeactivateForm(global::Gui.UnitFullInfoForm.TypeName);
		}

		public override string GetTypeName()
		{
			return global::Gui.UnitFullInfoForm.TypeName;
		}

		private void _setUnitDescription(DataStructs.ArmyUnit unitDesc)
		{
			// The crit-chance tooltip context is set before the data checks, so it is in place
			// even when the unit turns out to be empty.
			this._tooltip.ToolTip.Context = new Common.ContextKeyResolver(global::Logic.UpgradeUnitHelper.resolveMaxCritContext);
			this._unitDesc = unitDesc;
			// A missing unit, a missing ability list or an empty one is logged and returns before
			// any widget is filled or Invalidate is called.
			if (this._unitDesc == null || this._unitDesc.abilities == null || this._unitDesc.abilities.Count == 0)
			{
				global::Gui.UnitFullInfoForm._log.ErrorA("Empty unit data");
				return;
			}
			// Ability 0 becomes the default ability that OnContextParam falls back to for ability
			// placeholders.
			this._defaultAbility = this._unitDesc.getInstanceAbilityByIndex(0);
			if (this._defaultAbility == null)
			{
				global::Gui.UnitFullInfoForm._log.ErrorA("Empty default ability data");
				return;
			}
			this._fillUnitInfo();
			this._fillAbilities();
			this._updateMoralityState();
			this.Invalidate();
		}

		private void _fillUnitInfo()
		{
			this._icon.ImageId = "textures/units/" + this._unitDesc.icon;
			this._descText.SetActualSize();
		}

		private void _updateMoralityState()
		{
			// Without a unit or a session, the value text and the four indicators keep whatever
			// state they had before.
			if (this._unitDesc == null)
			{
				return;
			}
			global::Logic.LogicSession session = global::GameCore.getSession();
			if (session == null)
			{
				return;
			}
			this.moralityValue.Visible = true;
			// Morale is read for this unit's uid with the player's max morale modifier, the same
			// modifier used below for the tier maximum.
			float creatureMoral = session.playerData.description.listMoralCreatures.getCreatureMoral(this._unitDesc.uid, (float)session.playerData.description.impacts.maxMoralAbsModifier);
			this.moralityValue.Text = Common.TextManager.Singleton.ParseAndFormat("AM_UnitMoralityValue", new object[]
			{
				creatureMoral
			});
			// All four indicators are hidden first so that the checks below leave exactly one of
			// them visible.
			this.moralityMax.Visible = false;
			this.moralityMin.Visible = false;
			this.moralityNeg.Visible = false;
			this.moralityPos.Visible = false;
			// Checks run in the order maximum, minimum, sign. With a tier maximum of 10 and a
			// minimum of -10, a morale of 10 shows the max mark, -10 the min mark, 0 the negative
			// mark and 3 the positive mark.
			if (creatureMoral >= global::Logic.BaseCoefficients.getMaxCreatureMoralByTier(this._unitDesc.tier, (float)session.playerData.description.impacts.maxMoralAbsModifier))
			{
				this.moralityMax.Visible = true;
				return;
			}
			if (creatureMoral <= global::Logic.BaseCoefficients.getMinCreatureMoralByTier(this._unitDesc.tier))
			{
				this.moralityMin.Visible = true;
				return;
			}
			if (creatureMoral <= 0f)
			{
				this.moralityNeg.Visible = true;
				return;
			}
			this.moralityPos.Visible = true;
		}

		private void _fillAbilities()
		{
			// Icons are square, with a side equal to the height of the panel they go into, and are
			// placed 7 pixels apart.
			int spacing = 7;
			int iconSize = 0;
			int slot = 0;
			// Each panel has its own slot counter starting at -1, so the first icon on each panel
			// gets slot 0.
			int abilitySlot = -1;
			int featureSlot = -1;
			global::Gui.Widget panel = null;
			for (int j = 0; j < this._unitDesc.abilities.Count; j++)
			{
				AbilityBase ability = this._unitDesc.getInstanceAbilityByIndex(j);
				// Null entries and active non-Defence abilities go to the abilities panel. Passive
				// abilities accepted by _canShowPassiveAbility go to the features panel. All
				// others are skipped without using a slot.
				if (global::Gui.UnitFullInfoForm._canShowActiveAbility(ability))
				{
					panel = this._abilitiesPanel;
					iconSize = this._abilitiesPanel.Height;
					abilitySlot++;
					slot = abilitySlot;
				}
				else
				{
					if (!global::Gui.UnitFullInfoForm._canShowPassiveAbility(ability))
					{
						continue;
					}
					panel = this._featuresPanel;
					iconSize = this._featuresPanel.Height;
					featureSlot++;
					slot = featureSlot;
				}
				global::Gui.ImageWidget imageWidget = new global::Gui.ImageWidget();
				imageWidget.Height = iconSize;
				imageWidget.Width = iconSize;
				panel.AddChild(imageWidget);
				// The hint area gets the same size and position as the image, so its tooltip
				// covers the icon.
				global::Gui.HintAreaWidget hintAreaWidget = new global::Gui.HintAreaWidget();
				hintAreaWidget.Height = iconSize;
				hintAreaWidget.Width = iconSize;
				panel.AddChild(hintAreaWidget);
				// The X offset grows by icon size plus spacing for each slot: on a 40-pixel panel,
				// slot 2 sits at 2 * 47 = 94.
				global::Geom2d.Vector position = new global::Geom2d.Vector(slot * (iconSize + spacing), 0);
				imageWidget.Position = position;
				hintAreaWidget.Position = position;
				// A null ability keeps this fallback icon and gets no tooltip text or context.
				string iconId = "textures/abilities/invalidicon";
				if (ability != null)
				{
					if (ability.isActive)
					{
						// Active abilities use the limited-shot template unless their shot count
						// is unlimited.
						hintAreaWidget.ToolTip.TextId = ((!ability.isUnlimitedShotCount) ? global::Gui.UnitFullInfoForm.abilityNormalLimitedShotTemplate : global::Gui.UnitFullInfoForm.abilityNormalTemplate);
					}
					else
					{
						hintAreaWidget.ToolTip.TextId = global::Gui.UnitFullInfoForm.abilityPassiveTemplate;
					}
					AbilityButtonContext abilityButtonContext = new AbilityButtonContext
					{
						ability = ability
					};
					// The tooltip resolves parameters through DigitsFormat, which wraps the
					// resolver of an AbilityButtonContext bound to this ability.
					global::Common.DigitsFormat digitsFormat = new global::Common.DigitsFormat(new global::Common.ContextKeyResolver(abilityButtonContext.OnContextParam));
					hintAreaWidget.ToolTip.Context = new global::Common.ContextKeyResolver(digitsFormat.OnContextParam);
					if (!string.IsNullOrEmpty(ability.iconPath))
					{
						iconId = ability.iconPath;
					}
				}
				imageWidget.ImageId = iconId;
			}
		}

		/// <summary>
		/// Decides whether an entry belongs on the abilities panel. A null entry counts as shown;
		/// passive abilities and active Defence-class abilities do not.
		/// </summary>
		internal static bool _canShowActiveAbility(global::RPG.AbilityBase ab)
		{
			if (ab == null)
			{
				return true;
			}
			if (!ab.isActive)
			{
				return false;
			}
			if (ab.classAbility == global::RPG.ClassAbility.Defence)
			{
				return false;
			}
			return true;
		}

		/// <summary>
		/// Decides whether an entry belongs on the features panel: only non-null passive abilities
		/// qualify. A counterattack ability is hidden when it fires once per round and its
		/// activation chance is at least 100.
		/// </summary>
		internal static bool _canShowPassiveAbility(global::RPG.AbilityBase ab)
		{
			if (ab == null)
			{
				return false;
			}
			if (ab.isActive)
			{
				return false;
			}
			if (ab.classAbility != global::RPG.ClassAbility.CounterAttack)
			{
				return true;
			}
			global::RPG.CounterattackAbility counterattackAbility = ab as global::RPG.CounterattackAbility;
			return !counterattackAbility.oncePerRound || counterattackAbility.chanceActivate < 100;
		}

		private string _delabelizate(string tag, params object[] list)
		{
			return Common.TextManager.Singleton.ParseAndFormat(tag, list);
		}

		/// <summary>
		/// Resolvers are tried in the order base form, unit, default ability, stopping at the first
		/// one that sets theResult.
		/// </summary>
		public override void OnContextParam(string theName, ref string theValue, ref bool theResult)
		{
			base.OnContextParam(theName, ref theValue, ref theResult);
			if (theResult)
			{
				return;
			}
			Helper.GetUnitContextParam(this._unitDesc, theName, ref theValue, ref theResult, true, null, true);
			if (theResult)
			{
				return;
			}
			Helper.GetAbilityContextParam(this._defaultAbility, theName, ref theValue, ref theResult);
			if (theResult)
			{
				return;
			}
			// A name that no resolver handled is still marked as resolved, with theValue as the
			// earlier calls left it.
			theResult = true;
		}

		public override void OnButtonEvent(global::Gui.ButtonWidget theButton, global::Gui.ButtonEvent theEvent, object theParam)
		{
			base.OnButtonEvent(theButton, theEvent, theParam);
			// Base handling runs first; only a click on the globalCloseBtn button closes the form.
			if (theButton.Name == "globalCloseBtn" && theEvent == global::Gui.ButtonEvent.Click)
			{
				global::Gui.UnitFullInfoForm.Close();
			}
		}

		/// <summary>
		/// Either panel may be absent, in which case it is skipped.
		/// </summary>
		public void updateParams()
		{
			if (this._unitParams != null)
			{
				this._updateParamsHelper(this._unitParams);
			}
			if (this._unitResists != null)
			{
				this._updateParamsHelper(this._unitResists);
			}
		}

		/// <summary>
		/// Only the direct children of theWidget are visited, so nested rich text widgets are not
		/// invalidated.
		/// </summary>
		private void _updateParamsHelper(Widget theWidget)
		{
			for (System.Collections.Generic.LinkedListNode<Widget> linkedListNode = theWidget.FirstChild; linkedListNode != null; linkedListNode = linkedListNode.Next)
			{
				global::Gui.RichTextWidget richTextWidget = linkedListNode.Value as global::Gui.RichTextWidget;
				if (richTextWidget != null)
				{
					richTextWidget.InvalidateText();
				}
			}
		}

		/// <summary>
		/// Sets the logger, the type name that Show and Close use with the manager, and the tooltip
		/// text ids that _fillAbilities assigns.
		/// </summary>
		static UnitFullInfoForm()
		{
			global::Gui.UnitFullInfoForm._log = Common.Logger.Logger.get(typeof(global::Gui.UnitFullInfoForm));
			global::Gui.UnitFullInfoForm.TypeName = "UnitFullInfoForm";
			global::Gui.UnitFullInfoForm.abilityPassiveTemplate = "AbilityPassiveTemplate";
			global::Gui.UnitFullInfoForm.abilityNormalTemplate = "AbilityNormalTemplate";
			global::Gui.UnitFullInfoForm.abilityCooldownTemplate = "AbilityCooldownTemplate";
			global::Gui.UnitFullInfoForm.abilityBuffTemplate = "AbilityBuffTemplate";
			global::Gui.UnitFullInfoForm.abilityNormalLimitedShotTemplate = "AbilityNormalLimitedShotTemplate";
		}
	}
}
