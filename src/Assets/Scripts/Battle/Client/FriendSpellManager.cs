/*
 * Tracks which friend's spell, if any, is the arena's active ability. OnMouseClick toggles the
 * choice: a second click on the chosen hero drops it. Otherwise it checks the current player's
 * friend spells and the button state, drops any earlier choice, and asks the ability processor to
 * activate the spell, recording the hero only if that succeeds. update and OnMouseClick share
 * _deselect, which returns the button to Enable, resets a friend spell still held by the
 * processor, and clears the id. The widget may be unset, so every call to it is guarded.
 */
using BattleLogic1;
using Common.Logger;
using Protocol;
using RPG;

namespace Battle
{
    // The friends' spells of the arena: clicking a friend's button chooses its spell as the active ability
    // (clicking it again drops it), the buttons follow the turn and what the server says is left.
    public class FriendSpellManager
    {
        private static readonly Logger _log = Logger.get(typeof(FriendSpellManager));

        public enum ButtonState
        {
            Disable,
            Enable,
            Active
        }

        private readonly Arena _arena;
        private Gui.FriendsWidget _widget;
        /// <summary>
        /// invalidId means no choice, and _deselect then has nothing to undo.
        /// </summary>
        private ObjectId _selectedHeroId = ObjectId.invalidId;

        public FriendSpellManager(Arena arena)
        {
            _arena = arena;
        }

        public void setFriendWidget(Gui.FriendsWidget widget)
        {
            _widget = widget;
        }

        // The friend whose spell is chosen, invalidId when none.
        public ObjectId getSelectHeroId()
        {
            return _selectedHeroId;
        }

        // Refreshes the buttons: they are usable in the player's turn only.
        public void update(bool isMyTurn, ArmyOwnerPlayer player, ObjectId opponentId)
        {
            if (!isMyTurn)
            {
                // Any chosen spell is dropped here, so a friend spell does not stay active into
                // the opponent's turn.
                _deselect();
            }
            if (_widget != null && player != null)
            {
                _widget.updateSpellsState(isMyTurn, player.friendSpells, opponentId);
            }
        }

        public void OnMouseClick(ObjectId heroId)
        {
            if (_arena == null || _arena.bl == null || _arena.currPlayer == null || _arena.currPlayer.player == null)
            {
                return;
            }

            // This check comes before canUse, so a chosen spell can be dropped even when it is no
            // longer usable.
            if (_selectedHeroId == heroId)
            {
                _deselect();
                return;
            }

            FriendSpells spells = _arena.currPlayer.player.friendSpells;
            if (spells == null || !spells.canUse(heroId))
            {
                _log.Debug("FriendSpellManager.OnMouseClick(): the spell of {0} can't be used now", heroId);
                return;
            }
            if (_widget != null && _widget.getState(heroId) == ButtonState.Disable)
            {
                return;
            }

            // The old choice is cleared before activation, so if activation fails no hero stays
            // chosen.
            _deselect();
            AbilityBase spell = spells.find(heroId).spellInstance;
            if (spell == null || !_arena.abilityProcessor.tryActivateFriendSpell(spell))
            {
                return;
            }

            _selectedHeroId = heroId;
            if (_widget != null)
            {
                _widget.setState(ButtonState.Active, heroId);
            }
        }

        private void _deselect()
        {
            if (_selectedHeroId == ObjectId.invalidId)
            {
                return;
            }
            if (_widget != null)
            {
                _widget.setState(ButtonState.Enable, _selectedHeroId);
            }
            // The processor is reset only while a friend spell is active, so any other ability
            // chosen since is kept.
            if (_arena.abilityProcessor != null && _arena.abilityProcessor.isActivateFriendSpeel)
            {
                _arena.abilityProcessor.resetActiveAbility();
            }
            _selectedHeroId = ObjectId.invalidId;
        }
    }
}
