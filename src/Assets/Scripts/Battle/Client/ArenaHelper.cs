using System.Collections.Generic;
using UnityEngine;

using Battle1;
using Gui;
using Logic;
using RPG;

namespace Battle
{
    /// <summary>
    /// The arena's helpers for the GUI and the mouse (Arena.arenaHelper): distances between cells, the cell under
    /// the mouse, the cursor over the selected unit, the ability buttons (showing the reach of an ability), leaving
    /// the battle, the winners' victory animation; and the messages about a battle (time format, a canceled battle).
    /// </summary>
    public class ArenaHelper
    {
        private static readonly Common.Logger.Logger _log = Common.Logger.Logger.get(typeof(ArenaHelper));

        public const string VictoryAnimation = "victory";

        private readonly Arena _arena;

        public ArenaHelper(Arena theArena)
        {
            _arena = theArena;
        }

        /// <summary>Seconds as "m:ss" (negative times as 0:00).</summary>
        public static string formatTimeMinSec(float theSeconds)
        {
            int total = Mathf.Max(0, Mathf.CeilToInt(theSeconds));
            return string.Format("{0}:{1:00}", total / 60, total % 60);
        }

        /// <summary>Tells the player that the battle he waited for did not start.</summary>
        public static void showBattleCanceled()
        {
            LogicSession session = GameCore.getSession();
            if (session == null)
            {
                return;
            }
            InfoMessageTask task = new InfoMessageTask(InfoMessageForm.DialogMode.OkOnly, InfoMessageForm.BackType.Princess);
            session.addTask(task);
            task.setTitle("MT_BattleCanceledTitle");
            task.setText("MT_BattleCanceledText");
        }

        /// <summary>How many steps apart two cells are on the hex grid (by their centres; uint.MaxValue for a missing cell).</summary>
        public uint getDistanceBetweenCells(Cell theFrom, Cell theTo)
        {
            if (theFrom == null || theTo == null || theFrom.cellBase == null || theTo.cellBase == null)
            {
                return uint.MaxValue;
            }
            if (theFrom.id == theTo.id)
            {
                return 0;
            }
            if (theFrom.isNeighbor(theTo))
            {
                return 1;
            }

            float step = (_arena.loader != null && _arena.loader.distance > 0.0f) ? _arena.loader.distance : CellMeshGenerator.distance;
            if (step <= 0.0f)
            {
                return uint.MaxValue;
            }

            // axial coordinates: q along RIGHT, r along RIGHT_UP (60 degrees from it)
            Vector3 delta = theTo.cellBase.clientPos - theFrom.cellBase.clientPos;
            float r = delta.z / (step * Mathf.Sqrt(3.0f) * 0.5f);
            float q = delta.x / step - r * 0.5f;
            int qi = Mathf.RoundToInt(q);
            int ri = Mathf.RoundToInt(r);
            return (uint)((Mathf.Abs(qi) + Mathf.Abs(ri) + Mathf.Abs(qi + ri)) / 2);
        }

        /// <summary>The cell under the mouse (null when there is none).</summary>
        public Cell getCellUnderMouse()
        {
            if (_arena.arenaCamera == null)
            {
                return null;
            }
            Ray ray = _arena.arenaCamera.ScreenPointToRay(Input.mousePosition);
            foreach (RaycastHit hit in Physics.RaycastAll(ray))
            {
                Cell cell = hit.collider.gameObject.GetComponent<Cell>();
                if (cell != null)
                {
                    return cell;
                }
            }
            return null;
        }

        /// <summary>The mouse came (back) onto the arena: the cell under it is entered again.</summary>
        public void checkMouseInCell()
        {
            if (!_arena.isInit || _arena.bl == null)
            {
                return;
            }
            Cell cell = getCellUnderMouse();
            if (cell != null)
            {
                _arena.mouseEnterToCell(cell);
            }
            else
            {
                _arena.resetForMouseLeave();
            }
        }

        /// <summary>The cursor over the unit whose turn it is: its ability's cursor when it may target itself.</summary>
        public void calcCursorOverSelf(SelectedUnit theSelected)
        {
            _arena.pathFinding.removePath();
            AbilityBase ability = _arena.abilityProcessor.activeAbility;
            if (ability != null && theSelected != null && theSelected.stack != null && _arena.abilityProcessor.targetIsPresent(theSelected.stack))
            {
                _arena.cursor.setCursorOverTarget(ability, theSelected, theSelected.stack, _arena.abilityProcessor.isActivateSpeel);
            }
            else
            {
                _arena.cursor.setCursor(CustomCursor.CursorNoPath);
            }
        }

        /// <summary>An ability button was pressed (the form made it active): the cell under the mouse is rechecked.</summary>
        public void onMouseClickFromAbilitySlot(AbilitySlotData theSlot)
        {
            _arena.maxCastRangeViewer.hide();
            _arena.isNeedUpdateCellTooltip = true;
            checkMouseInCell();
        }

        /// <summary>The mouse is over an ability button: the reach of its ability is shown.</summary>
        public void onMouseEnterToAbilitySlot(AbilitySlotData theSlot)
        {
            if (theSlot == null || theSlot.Ability == null || !_arena.selectedUnit.canInteraction)
            {
                return;
            }
            _arena.maxCastRangeViewer.show(theSlot.Ability);
        }

        public void onMouseLeaveFromAbilitySlot(AbilitySlotData theSlot)
        {
            _arena.maxCastRangeViewer.hide();
        }

        /// <summary>Asks the player whether he leaves the battle (and loses it); if so, tells the server.</summary>
        public void tryEscapeFromBattle()
        {
            LogicSession session = GameCore.getSession();
            if (session == null)
            {
                return;
            }
            InfoMessageTask task = new InfoMessageTask(InfoMessageForm.DialogMode.YesNo, InfoMessageForm.BackType.Princess,
                delegate(InfoMessageForm.InfoButton theButton)
                {
                    if (theButton == InfoMessageForm.InfoButton.YES)
                    {
                        _arena.networkHelper.sendRequestEscapeFromBattle();
                    }
                    else if (_arena.arenaForm != null)
                    {
                        _arena.arenaForm.informer.isFreeze = false;
                        _arena.arenaForm.updateEscapeBtnState();
                    }
                });
            session.addTask(task);
            task.setTitle("MT_EscapeFromBattleTitle");
            task.setText("MT_EscapeFromBattleText");
        }

        /// <summary>The battle is left (after its result): the arena stops taking the mouse and its forms close.</summary>
        public void showExitBattle()
        {
            _arena.maxCastRangeViewer.hide();
            _arena.selectedUnit.reset();
            _arena.cursor.setCursor(string.Empty);
            if (_arena.arenaForm != null)
            {
                _arena.setBlockInput(true);
                Manager.Singleton.DeactivateForm(_arena.arenaForm);
            }
        }

        /// <summary>
        /// The living units of the winner (this player when theImWin, else his opponent) play their victory
        /// animation; gives how long it lasts.
        /// </summary>
        public float playVictoryForWinner(bool theImWin)
        {
            SideType mySide = _arena.currPlayer.side;
            float longest = 0.0f;
            foreach (UnitStack stack in _arena.units.stackUnits)
            {
                if (stack == null || stack.isDead || stack.unitStackBase == null || stack.unitStackBase.isPawn)
                {
                    continue;
                }
                bool mine = stack.unitStackBase.realSide == mySide;
                if (mine != theImWin)
                {
                    continue;
                }
                stack.manager.playOnce(VictoryAnimation, false);
                longest = Mathf.Max(longest, _getAnimationLength(stack, VictoryAnimation));
            }
            return longest;
        }

        private static float _getAnimationLength(UnitStack theStack, string theAnimation)
        {
            if (theStack.gameObj == null)
            {
                return 0.0f;
            }
            Animation anim = theStack.gameObj.GetComponentInChildren<Animation>();
            if (anim == null)
            {
                return 0.0f;
            }
            AnimationState state = anim[theAnimation];
            return state != null ? state.length : 0.0f;
        }
    }
}
