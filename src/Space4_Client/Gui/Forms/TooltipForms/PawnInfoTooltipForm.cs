/*
 * Builds a tooltip for a battle unit that stacks four text blocks: name and side, the side's
 * battle-end condition, the unit description, and health with attack range. initTooltip lays them
 * out top to bottom with a separator between each pair, widens every block to the widest text, and
 * sizes the panel, background and form to fit. The helper methods return text keys chosen by
 * whether the unit is neutral, on the current player's side, or on the other side.
 */
using System;
using System.Linq;
using Gui.Customs;
using AI;



using Units;

using Battle1;
using Battle1.BattleMap;
using Geom2d;
using Common;
using RPG;

namespace Gui
{
	public class PawnInfoTooltipForm : ToolTipForm
	{
		public static string TypeName = "PawnInfoTooltipForm";

		private static readonly Common.Logger.Logger _log = Common.Logger.Logger.get(typeof(PawnInfoTooltipForm));
		/// <summary>
		/// _sepShiftX insets each separator from both edges; _sepShiftY is the vertical gap above
		/// and below each separator.
		/// </summary>
		const int _sepShiftX = 15;
		const int _sepShiftY = 4;
		
		#region Forms widgets

		[BindWidget("back")] private Widget _back;

		[BindWidget("top")] private RichTextWidget _textTop;
		[BindWidget("middle_top")] private RichTextWidget _textMiddleTop;
		[BindWidget("middle_bottom")] private RichTextWidget _textMiddleBottom;
		[BindWidget("bottom")] private RichTextWidget _textBottom;

		[BindWidget("sep_1")] private FillWidget _separator1;
		[BindWidget("sep_2")] private FillWidget _separator2;
		[BindWidget("sep_3")] private FillWidget _separator3;

		[BindWidget("panel")] private Widget _panel;
		#endregion Forms widgets
		#region Constructor

		public PawnInfoTooltipForm()
		{
			if (GetType() == typeof(PawnInfoTooltipForm))
				Reset();
		}

		#endregion Constructor
		#region Public methods
		public override string GetTypeName()
		{
			return TypeName;
		}
		#endregion Public methods

		public void initTooltip(UnitStackBase us)
		{
			if (null == us)
			{
				_log.Error("PawnInfoTooltipForm.initTooltip(): not set incomming data");
				return;
			}
			//--------------------------------------------------------
			// Измерения задника формы

			int dl = _back.Width - _panel.Width;
			// Together with dl, this is the background's margin around the panel, measured before
			// resizing and added back at the end.
			int dh = _back.Height - _panel.Height;
			//--------------------------------------------------------
			// Инициализация содержимого панели

			Geom2d.Vector pos = new Geom2d.Vector();

			_textTop.Position = pos;
			_textTop.Format(us.unitBase.name, _getPawnType(us));
			// Each block is first sized to its own text, so its height can advance pos and its
			// width can feed the running maximum.
			_textTop.Size = _textTop.GetActualSize();
			int width = _textTop.Width;

			pos.Y += _textTop.Height;
			pos.Y += _sepShiftY;

			_separator1.Position = new Geom2d.Vector(_sepShiftX, pos.Y);
			// Each separator adds gap + height + gap; a 20-pixel title and a 2-pixel separator put
			// the next block at y = 20 + 4 + 2 + 4 = 30.
			pos.Y += _sepShiftY + _separator1.Height;

			_textMiddleTop.Position = pos;
			_textMiddleTop.Format(_getPawnBtlResult(us));
			_textMiddleTop.Size = _textMiddleTop.GetActualSize();
			width = System.Math.Max(width, _textMiddleTop.Width);

			pos.Y += _textMiddleTop.Height;
			pos.Y += _sepShiftY;

			_separator2.Position = new Geom2d.Vector(_sepShiftX, pos.Y);
			pos.Y += _sepShiftY + _separator2.Height;

			_textMiddleBottom.Position = pos;
			_textMiddleBottom.Format(us.unitBase.unitDescription.description);
			_textMiddleBottom.Size = _textMiddleBottom.GetActualSize();
			width = System.Math.Max(width, _textMiddleBottom.Width);

			pos.Y += _textMiddleBottom.Height;
			pos.Y += _sepShiftY;

			_separator3.Position = new Geom2d.Vector(_sepShiftX, pos.Y);
			pos.Y += _sepShiftY + _separator3.Height;

			_textBottom.Position = pos;
			_textBottom.Format(us.currHealth, us.unitBase.maxHealth, _getPawnRange(us));
			_textBottom.Size = _textBottom.GetActualSize();
			width = System.Math.Max(width, _textBottom.Width);

			pos.Y += _textBottom.Height;

			// Every block takes the widest width; text widths of 120, 180, 150 and 90 give 180 for
			// all blocks and 180 - 30 = 150 for the separators.
			_textTop.Width = width;
			_textMiddleTop.Width = width;
			_textMiddleBottom.Width = width;
			_textBottom.Width = width;

			_separator1.Width = width - 2 * _sepShiftX;
			_separator2.Width = _separator1.Width;
			_separator3.Width = _separator1.Width;

			// pos.Y is now the total content height.
			_panel.Size = new Geom2d.Size(width, pos.Y);

			_back.Size = new Geom2d.Size(
				_panel.Width + dl,
				_panel.Height + dh);

			Size = _back.Size;
		}

		private string _getPawnRange(UnitStackBase us)
		{
			string res = string.Empty;

			// Range text is built only for pawns whose tacticId is non-zero; all other units get
			// an empty string.
			if (null != us && us.isPawn && us.unitBase.unitDescription.tacticId != 0)
			{
				uint maxRange = 0;
				// Takes the largest maxRange among active abilities and ignores inactive ones.
				us.unitBase.abilities.ForEach(delegate(AbilityBase ab)
				{
					if (ab.isActive)
					{
						if (maxRange < ab.maxRange)
							maxRange = ab.maxRange;
					}});
				
				// A range of 0 picks the self key, uint.MaxValue picks the max key, and any other
				// value picks the distance key; maxRange is passed as the format argument in every
				// case.
				if (maxRange == 0)
					res = "PawnRange_Self";
				else if (maxRange == uint.MaxValue)
					res = "PawnRange_Max";
				else
					res = "PawnRange_Dist";

				res = TextManager.Singleton.ParseAndFormat(res, maxRange);
			}

			return res;
		}
		
		private string _getPawnBtlResult(UnitStackBase us)
		{
			// pawnBattleMode is indexed by the integer value of SideType.
			ArenaPawnInfo.BtlEndCond[] conds = us.bl.arenaBoardBase.pawnBattleMode;
            if (us.realSide == SideType.NEUTRAL)
            {
				switch (conds[(int)SideType.NEUTRAL])
				{
					case ArenaPawnInfo.BtlEndCond.None:
						return "PawnBtlResult_Neutral_None";
					case ArenaPawnInfo.BtlEndCond.DeadOneOf:
						return "PawnBtlResult_Neutral_DeadOneOf";
					case ArenaPawnInfo.BtlEndCond.DeadAll:
						return "PawnBtlResult_Neutral_DeadAll";
				}
            }
            else
                if (us.bl.arena.currPlayer.player.startSide == us.realSide)
                {// Союзник....
					switch (conds[(int)us.realSide])
					{
						case ArenaPawnInfo.BtlEndCond.None:
							return "PawnBtlResult_Ally_None";
						case ArenaPawnInfo.BtlEndCond.DeadOneOf:
							return "PawnBtlResult_Ally_DeadOneOf";
						case ArenaPawnInfo.BtlEndCond.DeadAll:
							return "PawnBtlResult_Ally_DeadAll";
					}
                }
                else
                {// Значит враг...
					// For a unit on the other side, the condition is read at the opposite of the
					// current player's start side: RIGHT gives LEFT, and any other side gives
					// RIGHT.
					SideType enemySide = (us.bl.arena.currPlayer.player.startSide == SideType.RIGHT) ? SideType.LEFT : SideType.RIGHT;
					switch (conds[(int)enemySide])
					{
						case ArenaPawnInfo.BtlEndCond.None:
							return "PawnBtlResult_Enemy_None";
						case ArenaPawnInfo.BtlEndCond.DeadOneOf:
							return "PawnBtlResult_Enemy_DeadOneOf";
						case ArenaPawnInfo.BtlEndCond.DeadAll:
							return "PawnBtlResult_Enemy_DeadAll";
					}
                }

			// Reached when the condition matches none of the three listed values.
			return "Unknown";
		}

		private string _getPawnType(UnitStackBase us)
		{
			string res = string.Empty;
			
			// The side is judged relative to the current player's start side, not fixed as left or
			// right.
			if (us.realSide == SideType.NEUTRAL)
				res = "PawnNeutral";
			else
				if (us.bl.arena.currPlayer.player.startSide == us.realSide)
				{// Союзник....
					res = "PawnAlly";
				}
				else
				{// Значит враг...
					res = "PawnEnemy";
				}
			
			return res;
		}
	}
}
