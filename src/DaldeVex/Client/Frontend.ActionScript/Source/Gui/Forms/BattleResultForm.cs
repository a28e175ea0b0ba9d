/*
 * Shows the outcome of a finished battle. ShowBattleResult reads a BattleResult together with the
 * arena and the session. It fills labels, tooltips, unit stacks and reward lists, sends share
 * posts and statistics events through the social network API when one exists, and finally sets
 * isReady. One class serves two layouts, chosen by the form name given to the constructor; the
 * mIsPVP flag that name sets drives GetTypeName and picks which half of ShowBattleResult runs.
 * Afterwards OnUpdate counts down a display timer and may run a slot-highlighting lottery over the
 * enemy unit panels, while button clicks close the form, publish a share post or page the item
 * rewards. Deactivation calls ExitArena, which relies on the _mArena that ShowBattleResult stored.
 */
using System.Collections.Generic;
using SharedTypes;
using Audio;
using Logic;
using UnityEngine;
using System.Linq;
using Common;
using BattleLogic1;
using DataStructs;
using System;

namespace Gui
{
    /// <summary>
    /// One instance drives either the PvP or the non-PvP result layout. Nearly all of its state is
    /// filled in by ShowBattleResult and then read by OnUpdate and the button handlers.
    /// </summary>
    public class BattleResultForm : Form
    {
        /// <summary>
        /// False until ShowBattleResult has filled every widget. Cleared again by OnDeactivate and
        /// ExitArena. An early return inside ShowBattleResult leaves it false.
        /// </summary>
        public bool isReady { get; private set; }
        /// <summary>
        /// The constructor, GetTypeName and isSupportedForm compare against these two names. Any
        /// name other than mPVPFormName produces the non-PvP layout.
        /// </summary>
        public static string mFormName = "BattleResultForm";
        public static string mPVPFormName = "PVPBattleResultForm";

        /// <summary>
        /// The formName argument only selects the layout flag. Reset runs here only when the
        /// runtime type is exactly BattleResultForm, so a subclass does not get this Reset call
        /// from the constructor.
        /// </summary>
        public BattleResultForm(string formName)
        {
            isReady = false;
            if (GetType() == typeof(BattleResultForm))
                Reset();

            // This assignment must stay after Reset, because Reset clears mIsPVP. Swapping the two
            // steps would always give the non-PvP layout for this exact type.
            mIsPVP = formName == mPVPFormName;
        }

        /// <summary>
        /// Reports the name that matches the layout chosen at construction. A form built with
        /// mPVPFormName reports mPVPFormName, and every other form reports mFormName.
        /// </summary>
        public override string GetTypeName()
        {
            if (mIsPVP)
                return mPVPFormName;
            else
                return mFormName;
        }

        /// <summary>
        /// True for either of the two names and false for anything else, including null.
        /// </summary>
        public static bool isSupportedForm(string formName)
        {
            return mPVPFormName == formName || mFormName == formName;
        }

        /// <summary>
        /// Runs the base reset and then forces the non-PvP layout. The constructor sets the real
        /// value afterwards.
        /// </summary>
        public override void Reset()
        {
            base.Reset();
            mIsPVP = false;
        }

        /// <summary>
        /// The share button is only restyled with the social network icon when an API object
        /// exists. Without one, the button keeps its layout default.
        /// </summary>
        public override void OnActivate()
        {
            base.OnActivate();

            var socialApi = GameCore.getSocialNetworkApi();
            if (socialApi != null)
            {
                mShareButton.Format(socialApi.GetIcon());
            }
        }

        /// <summary>
        /// isReady is cleared before the base deactivation. ExitArena then leaves the battle scene,
        /// which needs _mArena to have been set by ShowBattleResult.
        /// </summary>
        public override void OnDeactivate()
        {
            isReady = false;
            base.OnDeactivate();
            ExitArena();
        }

        /// <summary>
        /// Only Click events are handled. The branches are checked in order: the close names, then
        /// share, then the two arrow buttons compared by reference.
        /// </summary>
        public override void OnButtonEvent(ButtonWidget theButton, ButtonEvent theEvent, object theParam)
        {
            base.OnButtonEvent(theButton, theEvent, theParam);
            if (theEvent == ButtonEvent.Click)
            {
                // Either of the two close button names deactivates the form. That in turn reaches
                // OnDeactivate and ExitArena.
                if (theButton.Name.Equals("BR_closeBtn") || theButton.Name.Equals("globalCloseBtn"))
                {
                    Manager.Singleton.DeactivateForm(this);
                }
                else if (theButton.Name.Equals("BR_share"))
                {
                    // session is used only by the plain PvP branch below, to read the share reward
                    // coefficient and the achievement table.
                    var session = GameCore.getSession();
                    var sInfo = new SharingInfo();

                    // Dungeon takes precedence over async PvP. Every other result is shared as a
                    // PvP victory carrying achievement data. The titles reuse mEnemyName.Text, so
                    // this must run after ShowBattleResult filled that label.
                    if (mIsDungeon)
                    {
                        sInfo.Title = TextManager.Singleton.ParseAndFormat("BR_Dungeon_WallPost_title", mEnemyName.Text);
                        sInfo.Text = TextManager.Singleton.GetText("BR_Dungeon_WallPost_text");
                        sInfo.Image = "awards/dungeon_generic.png";
                        sInfo.Description = TextManager.Singleton.ParseAndFormat("BR_Dungeon_WallPost_description");
                        sInfo.SharingType = SharingInfo.Type.Sharing;
                    }
                    else if (mIsAsyncPVP)
                    {
                        sInfo.Title = TextManager.Singleton.ParseAndFormat("BR_AsyncPVP_WallPost_title");
                        sInfo.Text = TextManager.Singleton.ParseAndFormat("BR_AsyncPVP_WallPost_text");
                        sInfo.Description = TextManager.Singleton.ParseAndFormat("BR_AsyncPVP_WallPost_description", mEnemyName.Text);
                        sInfo.SharingType = SharingInfo.Type.Sharing;
                        sInfo.Image = "awards/victory_garrison_PvP.png";
                    }
                    else
                    {
                        // The PvP post carries a fixed achievement id of 1000 and a gift id taken
                        // from the pvpShareReward coefficient cast to uint. Its AchievementInfo is
                        // looked up by the data's achievementId property.
                        sInfo.AchievementData = new AchievementData();
                        sInfo.AchievementData.id = 1000;
                        sInfo.AchievementData.giftId = (uint)session.baseCoefficients.pvpShareReward;
                        sInfo.AchievementInfo = session.achievements.GetAchievementInfoByID(sInfo.AchievementData.achievementId);

                        sInfo.Title = TextManager.Singleton.ParseAndFormat("BR_PVP_WallPost_title", mEnemyName.Text);
                        sInfo.Text = TextManager.Singleton.GetText("BR_PVP_WallPost_text");
                        sInfo.Description = TextManager.Singleton.ParseAndFormat("BR_PVP_WallPost_description");
                        sInfo.SharingType = SharingInfo.Type.Sharing;
                        sInfo.Image = "awards/victory_vs_player_PvP.png";
                    }

                    // Publishing is skipped when no API exists, but the form is still deactivated
                    // on the next step either way.
                    var api = GameCore.getSocialNetworkApi();
                    if (api != null)
                    {
                        api.Publish(sInfo);
                    }
                    Manager.Singleton.DeactivateForm(this);
                }
                else if (theButton == mLeftArrow)
                {
                    // The left arrow stops at position 0. _fillRewards redraws the page after
                    // every click, even when the position did not change.
                    if (mRewardPos > 0)
                    {
                        mRewardPos--;
                    }
                    _fillRewards();
                }
                else if (theButton == mRightArrow)
                {
                    // The right arrow increments while the position is below the item count.
                    // _fillRewards then disables it once fewer than four items remain from the new
                    // position. Example: with 5 items at position 2, 2+3<5 is false, so the arrow
                    // goes disabled.
                    if (mRewardPos < mRewardItems.Count)
                    {
                        mRewardPos++;
                    }
                    _fillRewards();
                }
            }
        }

        /// <summary>
        /// Runs every frame after the form is shown. It first handles the display timeout and then,
        /// while the lottery flag is set, advances the lottery by one step each time its step timer
        /// expires.
        /// </summary>
        public override void OnUpdate(float theDelta)
        {
            base.OnUpdate(theDelta);
            // The timer starts at ShowTimeDefault, in the same units as theDelta. When it drops
            // below zero the form closes and the rest of the frame is skipped.
            _mShowTime -= theDelta;
            if (_mShowTime < 0)
            {
                Manager.Singleton.DeactivateForm(this);
                return;
            }
            // Set by ShowBattleResult only for rated PvP results whose stolen creature record
            // names this player as rogue. Each branch that ends the lottery clears it.
            if (_mIsLotteryUnit)
            {
                // The first step waits out the field's initial value; every later step waits
                // LotteryItemTimeDefault, which is 0.1.
                _mLotteryItemTime -= theDelta;
                if (_mLotteryItemTime < 0)
                {
                    // With no creature recorded as dead in the listed armies there is nothing to
                    // win. The lottery ends at once with the locked and fail markers and the bad
                    // effect.
                    if (!_isSomeOneEnemyDead)
                    {
                        mLotteryLocked.Visible = true;
                        mLotteryFail.Visible = true;
                        mLotteryEffectBad.StartEffectEx();
                        _mIsLotteryUnit = false;
                        return;
                    }
                    // On the first step the animation starts and highlighting begins in whichever
                    // enemy treatment panel ShowBattleResult made visible: the small one when the
                    // enemy had lost units, otherwise the big one.
                    if (_mLotteryWidget == null)
                    {
                        mLotteryAnimation.Visible = true;
                        mLotteryAnimation.Start();
                        _mLotteryWidget = mEnemyInTreatment.Visible ? mEnemyInTreatment : mEnemyInTreatmentBig;
                    }
                    else if (_mLotteryWidget.getSelectedSlot() + 1 < _mLotteryWidget.getSlotsCount())
                    {
                        _mLotteryWidget.setSelectedSlot(_mLotteryWidget.getSelectedSlot() + 1);
                    }
                    else if (_mLotteryWidget == mEnemyInTreatmentBig)
                    {
                        _mLotteryWidget.setSelectedSlot(0);
                        ++_mLotteryCycle;
                    }
                    else if (_mLotteryWidget == mEnemyInTreatment)
                    {
                        _mLotteryWidget.setSelectedSlot(-1);
                        _mLotteryWidget = mEnemyArmies;
                        _mLotteryWidget.setSelectedSlot(0);
                    }
                    else if (_mLotteryWidget == mEnemyArmies)
                    {
                        _mLotteryWidget.setSelectedSlot(-1);
                        _mLotteryWidget = mEnemyInTreatment;
                        _mLotteryWidget.setSelectedSlot(0);
                        ++_mLotteryCycle;
                    }
                    // Every step after the first uses the short interval. currUnitInfo may be null
                    // for a slot that holds no unit.
                    _mLotteryItemTime = LotteryItemTimeDefault;
                    UnitInfoWidget currUnitInfo = _mLotteryWidget.getUnitInfoWidget(_mLotteryWidget.getSelectedSlot());
                    // Stopping is tested only after LotteryCycleMaxCount (2) cycles. After that it
                    // applies only in the panel that matches the stolen creature's origin:
                    // mEnemyArmies when fromDead is set, mEnemyInTreatment otherwise, and
                    // mEnemyInTreatmentBig in every case.
                    if (_mLotteryCycle >= LotteryCycleMaxCount)
                    {
                        //check enemy dead
                        if ((_mLotteryCreature.fromDead && (_mLotteryWidget == mEnemyArmies)) || (!_mLotteryCreature.fromDead && _mLotteryWidget == mEnemyInTreatment) || _mLotteryWidget == mEnemyInTreatmentBig)
                        {
                            // A creatureUid of UInt32.MaxValue is treated the same as an empty
                            // slot.
                            if (currUnitInfo != null && currUnitInfo.creatureUid != UInt32.MaxValue) // если слот занят юнитом сравнить с украденным
                            {
                                // Only a slot holding the stolen creature's id ends the lottery
                                // with a win. The reward widget then shows that creature and
                                // count. Any other unit is passed over, and the highlight moves on
                                // at the next step.
                                if (currUnitInfo.creatureUid == _mLotteryCreature.creatureId)
                                {
                                    mLotteryUnit.initStoreItem(_mLotteryCreature.creatureId, (int)_mLotteryCreature.count);
                                    mLotteryAnimation.Stop();
                                    mLotteryAnimation.Visible = false;
                                    mLotteryEffectGood.StartEffectEx();
                                    _mIsLotteryUnit = false;
                                }
                            }
                            else //шансы для null в слоте
                            {
                                // The 1.0f factor makes the division floating point. Worked
                                // example with 4 used and 2 empty slots: selected slot 4 gives
                                // (4+1-4)/2 = 0.5, and slot 5 gives (5+1-4)/2 = 1.0, so on slot 5
                                // any draw below 1 ends the lottery.
                                double diceOffset = (_mLotteryWidget.getSelectedSlot() + 1 - _mLotteryWidget.getUsedSlotsCount()) * 1.0f / _mLotteryWidget.getEmptySlotsCount();
                                // When the random draw falls below diceOffset, the lottery stops
                                // with the fail markers and the bad effect. Otherwise the
                                // highlight keeps moving.
                                double diceNumber = RandomStatic.NextDouble();
                                if (diceNumber < diceOffset)
                                {
                                    mLotteryLocked.Visible = true;
                                    mLotteryFail.Visible = true;
                                    mLotteryAnimation.Stop();
                                    mLotteryAnimation.Visible = false;
                                    mLotteryEffectBad.StartEffectEx();
                                    _mIsLotteryUnit = false;
                                }
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Callback passed to LoadAvatar. Its param argument is ignored.
        /// </summary>
        void _onPlayerFaceImageLoaded(object param, Graphics.Image texture)
        {
            _setPlayerFace(texture);
        }

        /// <summary>
        /// Keeps the avatar widget's width and resizes its height to the image's aspect ratio,
        /// shifting Y so the bottom edge stays put. Example: widget 100×120, image 200×300: scale
        /// 0.5, scaledHeight 150, Y moves by 120-150 = -30. A null image only stores null and
        /// leaves the widget unchanged.
        /// </summary>
        void _setPlayerFace(Graphics.Image image)
        {
            playerAvatarImage = new Graphics.Image();
            playerAvatarImage = image;
            if (mAvatar != null && playerAvatarImage != null)
            {
                mAvatar.Image = playerAvatarImage;
                float scale = (float)mAvatar.Width / (float)mAvatar.Image.Width;
                var scaledHeight = (int)(scale * mAvatar.Image.Height);
                mAvatar.Y += mAvatar.Height - scaledHeight;
                mAvatar.Height = scaledHeight;
                mAvatar.Invalidate();
            }
        }
        /// <summary>
        /// With no social API the callback runs at once with a null image. The avatar widget then
        /// keeps its layout image and playerAvatarImage becomes null.
        /// </summary>
        void _initPlayerAvatar(HeroDescription desc)
        {
            var socNetApi = GameCore.getSocialNetworkApi();
            if (socNetApi != null)
            {
                socNetApi.LoadAvatar(desc.avatar, desc.sex,_onPlayerFaceImageLoaded, true);
            }
            else
            {
                _onPlayerFaceImageLoaded(null, null);
            }
        }

        /// <summary>
        /// Suggests a restart wave from the best won wave. Below the switch point it computes
        /// (maxWinWave+1)/2 rounded half up by the +0.5 and the truncating cast. Examples: 0→1,
        /// 1→1, 2→2, 3→2, 4→3. From 5 on it returns maxWinWave-2, so 5→3 and 6→4, which continues
        /// the first branch without a jump.
        /// </summary>
        private int _getStartWave(int maxWinWave)
        {
            if (maxWinWave + 1 < 6)
                return (int)((maxWinWave + 1) / 2.0f + 0.5);
            else
                return maxWinWave - 2;
        }

        /// <summary>
        /// Must be called once the battle is over and before the form is used. It sets the mode
        /// flags, publishes implicit share posts on a win, and fills experience, gold, rating, army
        /// and reward widgets for the PvP or non-PvP layout. It then plays the win or lose sound,
        /// sets isReady and sends statistics. Several later steps read widgets and flags set
        /// earlier in this same method.
        /// </summary>
        public void ShowBattleResult(Arena arena, BattleResult battleResult)
        {
            // A result counts as a dungeon whenever dungeonInfo is present, whatever its other
            // mode flags are.
            mIsDungeon = battleResult.dungeonInfo != null;

            mIsAsyncPVP = battleResult.isAsyncPvp;
            //шэра PvE
            if (battleResult.heroBattleEndType == BattleEndType.WinHero)
            {
                // Implicit Open Graph posts go out only on a hero win. Dungeon is checked first,
                // then PvE, and every other result is handled as PvP. Each post logs the
                // callback's result and nothing more.
                if (mIsDungeon)
                {
                    var socialApi = GameCore.getSocialNetworkApi();
                    if (socialApi != null)
                    {
                        var share = new SharingInfo();
                        share.OpenGraphType = "defeat?villiant";
                        share.OpenGraphEventUID = battleResult.enemyId.ToString();
                        share.SharingType = SharingInfo.Type.Implicit;
                        share.OpenGraphCallback = new publishOpenGraphActivityDelegate(f =>
                            {
                                UnityEngine.Debug.Log(f);
                            });
                        socialApi.Publish(share);
                    }
                }
                else if (battleResult.isPve)
                {
                    var enemy = arena.bl.armyOwnerContainer.getMob(new Protocol.ObjectId(battleResult.enemyId));

                    var socialApi = GameCore.getSocialNetworkApi();
                    if (socialApi != null)
                    {
                        var share = new SharingInfo();
                        share.OpenGraphType = "defeat?enemy";
                        share.OpenGraphEventUID = battleResult.enemyId.ToString();
                        share.SharingType = SharingInfo.Type.Implicit;
                        share.OpenGraphCallback = new publishOpenGraphActivityDelegate(f =>
                            {
                                UnityEngine.Debug.Log(f);
                            });
                        socialApi.Publish(share);
                    }
                }
                else //шарим PvP
                {
                    // SharingType and OpenGraphType are set only for rated, friend or async PvP.
                    // Any other PvP result keeps the SharingInfo defaults.
                    var share = new SharingInfo();
                    if (battleResult.isRatedPvp)
                    {
                        share.SharingType = SharingInfo.Type.Implicit;
                        share.OpenGraphType = "defeat?player";
                    }
                    else if (battleResult.isFriendPvp)
                    {
                        share.SharingType = SharingInfo.Type.Implicit;
                        share.OpenGraphType = "defeat?player";
                    }
                    else if (battleResult.isAsyncPvp)
                    {
                        share.SharingType = SharingInfo.Type.Implicit;
                        share.OpenGraphType = "raid?raidprofile";
                    }

                    // The enemy is the first player whose objectId differs from the current
                    // player's. A post is published only when that player exists and has a
                    // non-empty social network id.
                    ArmyOwnerPlayer enemyDesc = arena.bl.armyOwnerContainer.players.Find(p => p.objectId != arena.currPlayer.objectId);
                    if (enemyDesc != null && !String.IsNullOrEmpty(enemyDesc.battleHeroDesc.socNetworkId))
                    {
                        string uid = enemyDesc.battleHeroDesc.socNetworkId;

                        var socialApi = GameCore.getSocialNetworkApi();
                        if (socialApi != null)
                        {
                            share.OpenGraphEventUID = uid;
                            share.OpenGraphCallback = new publishOpenGraphActivityDelegate(f =>
                            {
                                Debug.Log(f);
                            });
                            socialApi.Publish(share);
                        }
                    }
                }
            }

            // For friend duels the _goldHint field is pointed at the duel's hint widget. All gold
            // tooltip text appended later lands there instead.
            if (battleResult.isFriendPvp)
            {
                _goldHint = _goldHintDuel;
            }

            // Is friend bonus supported in this version?

            var sna = GameCore.getSocialNetworkApi();
            // Both capability flags are false when no social API exists. This hides the share
            // button and the friend bonus tips below.
            bool isFriendBonusSupported = sna != null && sna.IsSupportedExpX2();
            bool isSupportedShare = sna != null && sna.IsSupportedShare();
            // Stored for ExitArena and for the PvE lose hint, which reads wave data from it.
            _mArena = arena;
            mIsWin = battleResult.heroBattleEndType == BattleEndType.WinHero;
            // The share button replaces the close button only for a win in PvP, dungeon or async
            // PvP when sharing is supported. If either button is missing, neither is touched.
            if (mShareButton != null && mCloseButton != null)
            {
                if ((mIsPVP || mIsDungeon || mIsAsyncPVP) && mIsWin && isSupportedShare)
                {
                    mShareButton.Visible = true;
                    mCloseButton.Visible = false;
                }
                else
                {
                    mShareButton.Visible = false;
                    mCloseButton.Visible = true;
                }
            }
            // The status text key is the enum name of the hero's end type.
            mStatus.Text = TextManager.Singleton.GetText(battleResult.heroBattleEndType.ToString());
            if (mRound != null)
            {
                mRound.Text = TextManager.Singleton.ParseAndFormat("BR_Round", arena.currentRound);
            }

            LogicSession session = GameCore.getSession();
            mHeroName.Text = session.playerData.description.name;
            mWinLose.ImageId = mIsWin ? "textures/interface/battle_result/up_victory" : "textures/interface/battle_result/up_lose";
            _initPlayerAvatar(session.playerData.description);

            uint level = session.playerData.description.level;
            mLevel.Text = TextManager.Singleton.ParseAndFormat("BR_Level", level);

            // Casualty panels are filled only for rated PvP, PvE and async PvP. A result that is
            // none of these skips the whole block, along with its showStacks calls.
            if (battleResult.isRatedPvp || battleResult.isPve || battleResult.isAsyncPvp)
            {
                foreach (BattleResult.ArmyState state in battleResult.armiesState)
                {
                    UnitsInTreatmentWidget inTreatment = null;
                    UnitsInTreatmentWidget inTreatmentBig = null;
                    bool needHealingPositionBehind = false;
                    bool needBottomPosition = false;
                    bool needHealingPositionFront = false;
                    bool hurtUnit = false;
                    // An army counts as hurt when any of its creatures has lostCount above zero.
                    // That decides whether its panels use the two-panel or the single big-panel
                    // layout.
                    if (state.creatures != null)
                    {
                        foreach (BattleResult.ArmyState.CreatureDesc desc in state.creatures)
                        {
                            if (desc.lostCount > 0)
                            {
                                hurtUnit = true;
                                break;
                            }
                        }
                    }
                    // The player's army uses the small treatment panel plus mAlliesArmies when
                    // hurt, and only the big treatment panel otherwise, in which case
                    // inTreatmentBig stays null. The three position flags are set only for the
                    // player's side.
                    if (state.ownerId == session.playerId)
                    {
                        if (hurtUnit)
                        {
                            mInTreatment.Visible = true;
                            mInTreatmentBig.Visible = false;
                            mAlliesArmies.Visible = true;
                            inTreatment = mInTreatment;
                            inTreatmentBig = mAlliesArmies;
                        }
                        else
                        {
                            mInTreatment.Visible = false;
                            mInTreatmentBig.Visible = true;
                            mAlliesArmies.Visible = false;
                            inTreatment = mInTreatmentBig;
                            inTreatmentBig = null;
                        }
                        needHealingPositionBehind = true;
                        needBottomPosition = true;
                        needHealingPositionFront = true;
                    }
                    else if (battleResult.isRatedPvp || battleResult.isFriendPvp)
                    {
                        if (hurtUnit)
                        {
                            mEnemyInTreatment.Visible = true;
                            mEnemyInTreatmentBig.Visible = false;
                            mEnemyArmies.Visible = true;
                            inTreatment = mEnemyInTreatment;
                            inTreatmentBig = mEnemyArmies;
                        }
                        else
                        {
                            mEnemyInTreatment.Visible = false;
                            mEnemyInTreatmentBig.Visible = true;
                            mEnemyArmies.Visible = false;
                            inTreatment = mEnemyInTreatmentBig;
                            inTreatmentBig = null;
                        }
                        needHealingPositionBehind = false;
                        needBottomPosition = false;
                        needHealingPositionFront = false;
                    }
                    else
                    {
                        continue;
                    }

                    if (state.creatures != null)
                    {
                        foreach (BattleResult.ArmyState.CreatureDesc desc in state.creatures)
                        {
                            // Each creature with deaths sets _isSomeOneEnemyDead, which the
                            // lottery reads. deadCountForClient minus lostCount goes to the first
                            // panel and lostCount to the second. Example: 10 dead, 3 lost puts 7
                            // and 3. lostCount above zero implies hurtUnit, so inTreatmentBig is
                            // not null on that path.
                            if (desc.deadCountForClient > 0)
                            {
                                _isSomeOneEnemyDead = true;
                                UnitInfoWidget killedUnitInfo = new UnitInfoWidget(UnitInfoWidget.SizeType.Big);
                                killedUnitInfo.initStoreItem(desc.creatureId, (int)(desc.deadCountForClient - desc.lostCount));
                                if (desc.lostCount > 0)
                                {
                                    UnitInfoWidget hurtUnitInfo = new UnitInfoWidget(UnitInfoWidget.SizeType.Big);
                                    hurtUnitInfo.initStoreItem(desc.creatureId, (int)desc.lostCount);
                                    inTreatment.setCreature(killedUnitInfo, false, needBottomPosition, false);
                                    inTreatmentBig.setCreature(hurtUnitInfo, needHealingPositionBehind, false, needHealingPositionFront);
                                }
                                else
                                {
                                    inTreatment.setCreature(killedUnitInfo, false, false, false);
                                }
                            }
                        }
                    }
                }
                // Only the player's visible panels are stacked here. The enemy panels are stacked
                // later in the PvP branch.
                if (mInTreatment.Visible) {
                    mInTreatment.showStacks();
                }
                if (mInTreatmentBig.Visible) {
                    mInTreatmentBig.showStacks();
                }
                if (mAlliesArmies.Visible) {
                    mAlliesArmies.showStacks();
                }
                if (battleResult.isAsyncPvp)
                {
                    // The async PvP cache is discarded once a raid result has been shown.
                    session.aPvpCache.Discard();
                }
            }

            // addExp already includes the bonuses, so the base part is recovered as (addExp −
            // absolute bonus) / (1 + relative bonus). Example: addExp 150, absolute 10, relative
            // 0.25 gives 140/1.25 = 112 base and 38 bonus. The int cast truncates.
            double relMod = 0;
            double relModMinik = session.playerData.description.impacts.expBattleBonusRelModifer;
            int absModMinik = session.playerData.description.impacts.expBattleBonusAbsModifer;
            bool isNullExpLicense = session.playerData.checkLicense(Shared.GlobalImpacts.GlobalImpactsIds.GlobalLicenseNullExperience);
            relMod = relModMinik;
            // A nonzero same-race bonus in the gold reward also adds sameRaceExtraBattleReward
            // percent, scaled by 0.01, to the relative experience modifier.
            bool fromZuul = battleResult.goldReward.onlyOneRaceBonusGold != 0;
            if (fromZuul)
                relMod += GameCore.getSession().baseCoefficients.sameRaceExtraBattleReward * 0.01;

            int miniAddExp = battleResult.addExp;

            int expNotBonus = (int)((miniAddExp - absModMinik) / (1 + relMod));
            int bonus = miniAddExp - expNotBonus;

            _expText.Text = TextManager.Singleton.ParseAndFormat("BR_ExpAdd", expNotBonus);
            if (bonus > 0)
            {
                _expText.Text += TextManager.Singleton.ParseAndFormat("BR_ExpBonus", bonus);
            }
            _expHint.ToolTip.Text = TextManager.Singleton.ParseAndFormat("BR_ExpTip", expNotBonus);
            // With the null-experience license only that note is appended. Otherwise either the
            // bonus tip (plus the LF_Tip_30 line when the same-race bonus applies) or the
            // zero-bonus tip is appended.
            if (isNullExpLicense)
            {
                _expHint.ToolTip.Text += TextManager.Singleton.ParseAndFormat("BR_ExpNullBonusTip");
            }else if (bonus > 0)
            {
                _expHint.ToolTip.Text += TextManager.Singleton.ParseAndFormat("BR_ExpBonusTip", bonus);
                if (fromZuul)
                {
                    _expHint.ToolTip.Text += TextManager.Singleton.ParseAndFormat("LF_Tip_30");
                }
            }
            else
            {
                _expHint.ToolTip.Text += TextManager.Singleton.ParseAndFormat("BR_ExpZeroBonusTip");
            }

            // Base gold is shown as an absolute value, so a negative amount displays without its
            // sign.
            _goldText.Text = TextManager.Singleton.ParseAndFormat("BR_Money", Math.Abs(battleResult.goldReward.baseGold));
            _goldHint.ToolTip.Text = TextManager.Singleton.ParseAndFormat("BR_MoneyTip", Math.Abs(battleResult.goldReward.baseGold));
            // Bonus gold lines appear for any win and for every non-PvE battle. A PvE loss shows
            // only the base gold here, plus the legion line appended below.
            if (mIsWin || battleResult.battleMode != Battle1.BattleMode.Pve)
            {
                // The headline bonus is the sum of four bonus kinds and is added to the text only
                // when that sum is positive. The tooltip itemises only the other and same-race
                // parts in this block.
                var otherBonusGold = battleResult.goldReward.otherBonusGold + battleResult.goldReward.onlyOneRaceBonusGold +
                                     battleResult.goldReward.friendBonusGold + battleResult.goldReward.legionBonusGold;
                if (otherBonusGold > 0)
                {
                    _goldText.Text += TextManager.Singleton.ParseAndFormat("BR_MoneyBonus", Math.Abs(otherBonusGold));
                }

                _goldHint.ToolTip.Text += battleResult.goldReward.otherBonusGold > 0 ?
                                TextManager.Singleton.ParseAndFormat("BR_MoneyBonusTip", Math.Abs(battleResult.goldReward.otherBonusGold)) :
                                TextManager.Singleton.ParseAndFormat("BR_MoneyZeroBonusTip");
                _goldHint.ToolTip.Text += battleResult.goldReward.onlyOneRaceBonusGold > 0 ?
                                TextManager.Singleton.ParseAndFormat("BR_MoneyOneRaceBonusTip", Math.Abs(battleResult.goldReward.onlyOneRaceBonusGold)) :
                                TextManager.Singleton.ParseAndFormat("BR_MoneyNoOneRaceBonusTip");
            }
            // The friend bonus line is added only for PvE or async PvP wins, and only when the API
            // supports the doubled-experience feature.
            if (mIsWin && isFriendBonusSupported)
            {
                if (battleResult.isPve || battleResult.isAsyncPvp)
                {
                    _goldHint.ToolTip.Text += battleResult.goldReward.friendBonusGold > 0 ?
                        TextManager.Singleton.ParseAndFormat("BR_MoneyFriendTip", Math.Abs(battleResult.goldReward.friendBonusGold)) :
                        TextManager.Singleton.ParseAndFormat("BR_MoneyFriendZeroTip");
                }
            }

            // The legion line is appended in every mode, even when its amount is zero.
            _goldHint.ToolTip.Text += TextManager.Singleton.ParseAndFormat("BR_MoneyLegionTip", Math.Abs(battleResult.goldReward.legionBonusGold));

            // In async PvP the sign of stolenGold picks between the stolen and lost texts, and
            // zero counts as stolen. Amounts are shown as absolute values.
            if (battleResult.battleMode == Battle1.BattleMode.AsyncPvp)
            {
                _goldText.Text += battleResult.goldReward.stolenGold >= 0 ?
                    TextManager.Singleton.ParseAndFormat("BR_MoneyStolen", Math.Abs(battleResult.goldReward.stolenGold)) :
                    TextManager.Singleton.ParseAndFormat("BR_MoneyLost", Math.Abs(battleResult.goldReward.stolenGold));
                _goldHint.ToolTip.Text += battleResult.goldReward.stolenGold >= 0 ?
                    TextManager.Singleton.ParseAndFormat("BR_RaidWinMoneyTip", Math.Abs(battleResult.goldReward.stolenGold)) :
                    TextManager.Singleton.ParseAndFormat("BR_RaidLoseMoneyTip", Math.Abs(battleResult.goldReward.stolenGold));
            }

            // PvP layout. Here the enemy's level, name and avatar are filled, followed by the
            // rated or duel sections, the hints and the item rewards.
            if (mIsPVP)
            {
                ulong enemyLevel = 0;
                // When several armies belong to other owners, the last one in the list sets the
                // level. It stays 0 when there are none.
                foreach (BattleResult.ArmyState state in battleResult.armiesState)
                {
                    if (state.ownerId != session.playerId)
                        enemyLevel = state.level;
                }
                mEnemyLevel.Text = TextManager.Singleton.ParseAndFormat("BR_Level", enemyLevel);

                // The aggressor sees the enemy on the right side of the arena form. The defender
                // sees the enemy on the left.
                if (arena.currPlayer.isAggressor)
                {
                    mEnemyName.Text = arena.arenaForm.GetRightPlayerName();
                    mEnemyAvatar.Image = arena.arenaForm.GetRightPlayerFace();
                }
                else
                {
                    mEnemyName.Text = arena.arenaForm.GetLeftPlayerName();
                    mEnemyAvatar.Image = arena.arenaForm.GetLeftPlayerFace();
                }

                if (mEnemyInTreatment.Visible) {
                    mEnemyInTreatment.showStacks();
                }
                if (mEnemyInTreatmentBig.Visible) {
                    mEnemyInTreatmentBig.showStacks();
                }
                if (mEnemyArmies.Visible) {
                    mEnemyArmies.showStacks();
                }

                // For rated PvP the duel panel is hidden. The new rating is published only when it
                // actually changed and an API exists.
                if (battleResult.isRatedPvp)
                {
                    mPvpDuel.Visible = false;
                    if (battleResult.deltaEloRating != 0 && sna != null)
                    {
                        sna.PublishScore(
                            (int)battleResult.newEloRating
                            );
                    }
                    string ratingTip = mIsWin ? "BR_RatingWinToolTip" : "BR_RatingLooseToolTip";
                    string ratingReamap = mIsWin ? "BR_RatingInc" : "BR_RatingDec";
                    // A zero delta always uses the zero colour token; otherwise the token follows
                    // the result. The rating text receives the legion for the new rating, the new
                    // rating, the colour token and the absolute delta, in that order.
                    string ratingColorToken = battleResult.deltaEloRating == 0 ? "BR_RatingZeroDeltaColor" :
                                                mIsWin ? "BR_RatingPositiveDeltaColor" : "BR_RatingNegtiveDeltaColor";

                    _ratingHint.ToolTip.Text = TextManager.Singleton.ParseAndFormat(ratingTip, battleResult.deltaEloRating);

                    _ratingText.Text = TextManager.Singleton.ParseAndFormat(ratingReamap,
                                                session.ratingsManagerData.getLegion(battleResult.newEloRating),
                                                battleResult.newEloRating,
                                                ratingColorToken,
                                                Math.Abs(battleResult.deltaEloRating));

                    // The lottery is armed only when the stolen creature record names this player
                    // as rogue. Otherwise the flag is cleared so OnUpdate never runs it.
                    if (battleResult.stolenCreature != null && battleResult.stolenCreature.rogue == session.playerId)
                    {
                        _mLotteryCreature = battleResult.stolenCreature;
                        _mIsLotteryUnit = true;
                    }
                    else
                    {
                        _mIsLotteryUnit = false;
                    }
                }
                else
                {
                    // Non-rated PvP: all casualty and lottery-side panels are hidden, and the two
                    // friend panels list each side's creatures with deaths, using the full dead
                    // counts.
                    mRatedPvp.Visible = false;
                    mEnemyArmies.Visible = false;
                    mEnemyInTreatment.Visible = false;
                    mEnemyInTreatmentBig.Visible = false;
                    mAlliesArmies.Visible = false;
                    mInTreatment.Visible = false;
                    mInTreatmentBig.Visible = false;
                    mFriendHero.Visible = true;
                    mFriendEnemy.Visible = true;
                    _rewards.Visible = false;
                    foreach (BattleResult.ArmyState state in battleResult.armiesState)
                    {
                        if (state.ownerId == session.playerId)
                        {
                            if (state.creatures != null)
                            {
                                foreach (BattleResult.ArmyState.CreatureDesc desc in state.creatures)
                                {
                                    var unitInfo = new UnitInfoWidget(UnitInfoWidget.SizeType.Big);
                                    if (desc.deadCountForClient > 0)
                                    {
                                        unitInfo.initStoreItem(desc.creatureId, (int)desc.deadCountForClient);
                                        mFriendHero.setCreature(unitInfo);
                                    }
                                }
                            }
                        }
                        else
                        {
                            if (state.creatures != null)
                            {
                                foreach (BattleResult.ArmyState.CreatureDesc desc in state.creatures)
                                {
                                    var unitInfo = new UnitInfoWidget(UnitInfoWidget.SizeType.Big);
                                    if (desc.deadCountForClient > 0)
                                    {
                                        unitInfo.initStoreItem(desc.creatureId, (int)desc.deadCountForClient);
                                        mFriendEnemy.setCreature(unitInfo);
                                    }
                                }
                            }
                        }
                    }
                    mFriendHero.showStacks();
                    mFriendEnemy.showStacks();
                    _rewards.Invalidate();
                    // The rating text is removed from its parent, since this layout has no rating.
                    _ratingText.DetachSelf();

                    //duel reward
                    if (battleResult.isFriendPvp && battleResult.heroBattleEndType == BattleEndType.WinHero &&
                        (battleResult.addItems == null || battleResult.addItems.Count == 0))
                    {
                        //calculate correct cooldown time
                        int time = arena.currPlayer.player.battleHeroDesc.recentPvFBattleRewardTime + session.baseCoefficients.friendsDuelRewardCooldownSeconds - ZENRAVIA.Server.Times.TimeManager.getUnixTime();
                        // Remaining cooldown = last duel reward time + cooldown − now, raised to
                        // at least 60 seconds. Example: 1000 + 3600 − 2000 = 2600 s, a TimeSpan of
                        // 43 min 20 s, shown as hours 0 and minutes "43".
                        mDuelIcon.ImageId = "textures/interface/battle_result/duel_none";
                        if (time < 60)
                            time = 60;
                        TimeSpan timeSpan = new TimeSpan(0, 0, time);
                        mDuelHint.Text = TextManager.Singleton.ParseAndFormat("BR_FriendPvPCooldownHint", timeSpan.Hours, timeSpan.Minutes.ToString("D2"));
                    }
                    else
                    {
                        // Without a pending cooldown the icon and hint are hidden, but the duel
                        // panel itself is still shown.
                        mDuelIcon.Visible = false;
                        mDuelHint.Visible = false;
                    }
                    mPvpDuel.Visible = true;
                }

                // The win hint, its tooltip and the lottery reward widget show only on a win. The
                // lose hint shows only on a loss.
                mHintLoose.Visible = !mIsWin;
                mHint.Visible = mIsWin;
                mHintToolTip.Visible = mIsWin;
                mLotteryUnit.Visible = mIsWin;

                // Reward items with the same itemId are merged by adding their counts, so each id
                // appears once in mRewardItems before paging. Without items, the reward label and
                // both arrows are hidden.
                if ((battleResult.isRatedPvp || battleResult.isFriendPvp) && battleResult.addItems != null)
                {
                    mReward.Visible = true;
                    foreach (var item in battleResult.addItems)
                    {
                        var inventoryItemDescription = item;
                        int index = mRewardItems.FindIndex(itm => itm.itemId == inventoryItemDescription.itemId);
                        if (index >= 0)
                        {
                            mRewardItems[index].count += item.count;
                        }
                        else
                        {
                            mRewardItems.Add(new InventoryItemDescription(item.itemId, item.count));
                        }
                    }
                    _fillRewards();
                }
                else
                {
                    mReward.Visible = false;
                    mLeftArrow.Visible = false;
                    mRightArrow.Visible = false;
                }
            }
            else
            {
                // On a PvE loss with challenge stats, the hint shows the wave reached (start wave
                // plus current wave number) and a suggested restart wave from _getStartWave.
                if (!mIsWin &&  battleResult.pveChallengeStat != null)
                {
                    mHint.Text = TextManager.Singleton.ParseAndFormat("BR_HintPveLose",
                                    _mArena.pveChallengeStartWave + _mArena.bl.waveModeData.currentWaveNum,
                                    _getStartWave(battleResult.pveChallengeStat.maxWinWave));
                }

                // The enemy side lists only creatures with deaths, using their full dead counts.
                foreach (BattleResult.ArmyState state in battleResult.armiesState)
                {
                    if (state.ownerId != session.playerId)
                    {
                        if (state.creatures != null)
                        {
                            foreach (BattleResult.ArmyState.CreatureDesc desc in state.creatures)
                            {
                                var unitInfo = new UnitInfoWidget(UnitInfoWidget.SizeType.Big);
                                if (desc.deadCountForClient > 0)
                                {
                                    unitInfo.initStoreItem(desc.creatureId, (int)desc.deadCountForClient);
                                    mEnemyArmies.setCreature(unitInfo);
                                }
                            }
                        }
                    }
                }
                mEnemyArmies.showStacks();

                mEnemyName.Text = arena.arenaForm.GetRightPlayerName();
                mEnemyAvatar.Image = arena.arenaForm.GetRightPlayerFace();

                ulong enemyLevel = 0;
                foreach (BattleResult.ArmyState state in battleResult.armiesState)
                {
                    if (state.ownerId != session.playerId)
                        enemyLevel = state.level;
                }
                mEnemyLevel.Text = TextManager.Singleton.ParseAndFormat("BR_Level", enemyLevel);


                // The enabled image appears when friend bonus gold is positive and the disabled
                // one when it is exactly zero. Neither appears without API support.
                mDoubledExpEnImg.Visible = battleResult.goldReward.friendBonusGold > 0 && isFriendBonusSupported;
                mDoubledExpDisImg.Visible = battleResult.goldReward.friendBonusGold == 0 && isFriendBonusSupported;

                mCreature.Visible = false;

                // On a win the no-reward image appears only when there are neither reward armies
                // nor items. The creature label appears whenever reward armies exist. On a loss
                // all of these stay hidden.
                if (mIsWin)
                {
                    if (battleResult.rewardArmyes == null && battleResult.addItems == null)
                    {
                        mCreature.Visible = false;
                        if (mNoRewardImage != null)
                        {
                            mNoRewardImage.Visible = true;
                        }
                    }
                    else
                    {
                        if (battleResult.rewardArmyes != null)
                        {
                            mCreature.Visible = true;
                        }
                        if (mNoRewardImage != null)
                        {
                            mNoRewardImage.Visible = false;
                        }
                    }
                }
                else
                {
                    mCreature.Visible = false;
                    if (mNoRewardImage != null)
                    {
                        mNoRewardImage.Visible = false;
                    }
                }

                if (battleResult.addItems != null)
                {
                    mReward.Visible = true;
                    foreach (var item in battleResult.addItems)
                    {
                        var inventoryItemDescription = item;
                        int index = mRewardItems.FindIndex(itm => itm.itemId == inventoryItemDescription.itemId);
                        if (index >= 0)
                        {
                            mRewardItems[index].count += item.count;
                        }
                        else
                        {
                            mRewardItems.Add(new InventoryItemDescription(item.itemId, item.count));
                        }
                    }
                    _fillRewards();
                }
                else
                {
                    mReward.Visible = false;
                    mLeftArrow.Visible = false;
                    mRightArrow.Visible = false;
                }

                // Up to three reward creatures are placed in one row. x steps by the widget's
                // Width, which is held in the variable named height, and y stays 0 because only
                // counts 0 to 2 reach the layout.
                int countCreature = 0;
                //Armies reward
                if (battleResult.rewardArmyes != null)
                {
                    foreach (ArmyStoreDescription unit in battleResult.rewardArmyes)
                    {
                        var armyUnit = ArmyUnit.getDescByCreatureId(unit.creature_id);
                        // An unknown creature id logs an error and leaves ShowBattleResult at
                        // once. The remaining layout, the sound, isReady and the statistics events
                        // are all skipped.
                        if (armyUnit == null)
                        {
                            _log.ErrorA("Unknown creature id '{0}' in rewards", unit.creature_id);
                            return;
                        }
                        if (countCreature < 3)
                        {
                            var y = countCreature / 3;
                            var x = countCreature % 3;

                            var unitInfo = new UnitInfoWidget(UnitInfoWidget.SizeType.Big);
                            int width = unitInfo.Height;
                            int height = unitInfo.Width;
                            unitInfo.Position = new Geom2d.Vector(x * height, y * width);
                            unitInfo.initStoreItem(armyUnit.uid, (int) unit.count, true, true, true);

                            mCreaturesPanel.AddChild(unitInfo);
                            countCreature++;
                        }
                    }
                }
                // Fewer than three creatures shift the panel right by 30 per missing slot.
                // Example: one creature moves it 60, none moves it 90.
                if (countCreature < 3)
                {
                    int half = (3 - countCreature) * 30;
                    mCreaturesPanel.X += half;
                }

                mStr.Visible = true;
                // The hint shows only for escape, loss or inactivity results that have no faction
                // reputation and no reward armies.
                mHint.Visible = (battleResult.heroBattleEndType == BattleEndType.EscapeHero || 
                                 battleResult.heroBattleEndType == BattleEndType.LooseHero ||
                                 battleResult.heroBattleEndType == BattleEndType.NotActiveHero)
                                    && battleResult.fractionReps == null && battleResult.rewardArmyes == null;

                // Async PvP builds the same rating tooltip and text as rated PvP. Every other
                // non-PvP result removes the rating text.
                if (battleResult.isAsyncPvp)
                {
                    string ratingTip = mIsWin ? "BR_RatingWinToolTip" : "BR_RatingLooseToolTip";
                    string ratingReamap = mIsWin ? "BR_RatingInc" : "BR_RatingDec";
                    string ratingColorToken = battleResult.deltaEloRating == 0 ? "BR_RatingZeroDeltaColor" :
                                                mIsWin ? "BR_RatingPositiveDeltaColor" : "BR_RatingNegtiveDeltaColor";

                    _ratingHint.ToolTip.Text = TextManager.Singleton.ParseAndFormat(ratingTip, battleResult.deltaEloRating);

                    _ratingText.Text = TextManager.Singleton.ParseAndFormat(ratingReamap,
                                                session.ratingsManagerData.getLegion(battleResult.newEloRating),
                                                battleResult.newEloRating,
                                                ratingColorToken,
                                                Math.Abs(battleResult.deltaEloRating));
                }
                else
                {
                    _ratingText.DetachSelf();
                }
            }

            // The rich text widgets inside the rewards stack are resized to their content before
            // the stack is re-laid out.
            foreach (var rw in _rewards.FindWidgets<RichTextWidget>())
            {
                rw.SetActualSize();
            }
            _rewards.Invalidate();

            Audio.SoundManager.Singleton.PlaySound(mIsWin ? "win" : "lose");
            // isReady is set only after every widget is filled. The statistics events that follow
            // do not affect it.
            isReady = true;

            if (sna != null)
            {
                // The JSON parameter string is built by hand, with doubled braces escaping
                // string.Format. The Elo rating uses the invariant culture so its decimal
                // separator is always a dot.
                string customEventName = _getCustomEventName(battleResult);
                string customEventKingdom = session.playerData.description.level.ToString();
                string customEventJSParams = string.Format("{{\"clientId\":{0},\"enemyId\":{1},\"startTime\":{2},\"endTime\":{3},\"eloRating\":{4},\"eloRatingDelta\":{5}}}",
                    battleResult.heroId,
                    battleResult.enemyId,
                    battleResult.startTime,
                    battleResult.endTime,
                    session.playerData.description.pvpHeroInfo.eloRating.ToString(System.Globalization.CultureInfo.InvariantCulture),
                    battleResult.deltaEloRating);

                // The mode argument is "PvE", "aPvP" or "PvP", checked in that order. "Rated" is
                // passed only for rated PvP, and the level is passed as the kingdom argument.
                sna.SendCustomEventStatisticsJS(customEventName,
                    "Fight",
                    battleResult.isPve ? "PvE" : battleResult.isAsyncPvp ? "aPvP" : "PvP",
                    battleResult.isRatedPvp ? "Rated" : null,
                    null,
                    customEventKingdom,
                    customEventJSParams);

                // The clan event is sent only when clanId is not UInt64.MaxValue and the short
                // name is non-empty. The clan level is derived from the clan's points.
                if (battleResult.clanId != UInt64.MaxValue && !String.IsNullOrEmpty(battleResult.clanShortName))
                {
                    string passiveClanEventJSParams = string.Format("{{\"clientId\":{0},\"clanId\":{1},\"clanShortName\":\"{2}\",\"clanCount\":{3},\"clanLevel\":{4}}}",
                    battleResult.heroId,
                    battleResult.clanId,
                    battleResult.clanShortName,
                    battleResult.clanCount,
                    session.baseCoefficients.clanLevelTable.getLevelByPoints(battleResult.clanPoints));
                    sna.SendCustomEventStatisticsJS(
                        "ActiveClan",
                        "Clan",
                        null,
                        null,
                        null,
                        null,
                        passiveClanEventJSParams);
                }
            }
        }

        /// <summary>
        /// Builds the statistics event name. A PvP win is reported from the enemy's side, using the
        /// enemy's end type with the "Enemy" prefix. Examples: a PvE loss gives "HeroLoose", a PvE
        /// win "HeroWin", and a rated win where the enemy escaped "EnemyEscape". Any end type not
        /// listed gives "Error".
        /// </summary>
        private string _getCustomEventName(BattleResult battleResult)
        {
            BattleEndType btlEndType = battleResult.heroBattleEndType;
            bool isDifferentKind = false;
            if ((battleResult.isRatedPvp || battleResult.isAsyncPvp || battleResult.isFriendPvp) && btlEndType == BattleEndType.WinHero)
            {
                isDifferentKind = true;
                btlEndType = battleResult.enemyBattleEndType;
            }

            string customEventName = isDifferentKind ? "Enemy" : "Hero";
            switch (btlEndType)
            {
                case BattleEndType.EscapeHero:
                    {
                        customEventName += "Escape";
                        break;
                    }
                case BattleEndType.LooseHero:
                    {
                        customEventName += "Loose";
                        break;
                    }
                case BattleEndType.NotActiveHero:
                    {
                        customEventName += "Disconnect";
                        break;
                    }
                case BattleEndType.WinHero:
                    {
                        customEventName += "Win";
                        break;
                    }
                default:
                    {
                        customEventName = "Error";
                        break;
                    }
            }
            return customEventName;
        }

        /// <summary>
        /// Rebuilds the visible reward page of up to three items starting at mRewardPos. It centres
        /// a short page and updates which arrows are enabled. It also permanently drops one item id
        /// from mRewardItems.
        /// </summary>
        void _fillRewards()
        {
            mRewardsPanel.RemoveAllChilds();
            // Entries with this itemId are removed from the stored list itself, not only from the
            // page.
            mRewardItems = mRewardItems.Where(r => r.itemId != 383138644).ToList();
            // The arrows are hidden here only when three or fewer items remain. This method never
            // makes them visible again.
            if (mRewardItems.Count <= 3)
            {
                mLeftArrow.Visible = false;
                mRightArrow.Visible = false;
            }
            var lootItemWidgetList = new List<LootItemWidget>();
            // Item i on the page is entry i + mRewardPos, placed at i times the widget width.
            for (int i = 0; i < Math.Min(3, mRewardItems.Count); i++)
            {
                var li = new LootItemWidget();
                mRewardsPanel.AddChild(li);
                int width = li.Width;
                li.Position = new Geom2d.Vector(i * width, 0);
                li.setItem(1.0f, mRewardItems[i + mRewardPos].itemId, false, true, true, mRewardItems[i + mRewardPos].count);
                lootItemWidgetList.Add(li);
            }

            // A short page is centred. Example: 2 items of width 80 shift right by (3−2)×80/2 = 40
            // each.
            if (lootItemWidgetList.Count < 3 && lootItemWidgetList.Count > 0)
            {
                var half = ((3 - lootItemWidgetList.Count) * lootItemWidgetList[0].Width) / 2;
                for (int i = 0; i < lootItemWidgetList.Count; i++)
                {
                    lootItemWidgetList[i].X += half;
                }
            }

            // Left is enabled past the first item. Right is enabled while more than three items
            // remain from the current position.
            mLeftArrow.Enabled = mRewardPos > 0;
            mRightArrow.Enabled = mRewardPos + 3 < mRewardItems.Count;
        }

        /// <summary>
        /// Leaves the battle. Clears isReady, asks the stored arena's helper to show the battle
        /// exit, and returns the session to the normal scene state.
        /// </summary>
        public void ExitArena()
        {
            isReady = false;
            _mArena.arenaHelper.showExitBattle();
            GameCore.getSession().setSceneState(SceneState.Normal);
        }

        /// <summary>
        /// Display time before OnUpdate closes the form, in the units of the frame delta.
        /// </summary>
        private const float ShowTimeDefault = 300;
        private const float LotteryItemTimeStart = 1.0f;
        /// <summary>
        /// Interval between lottery highlight steps after the first.
        /// </summary>
        private const float LotteryItemTimeDefault = 0.1f;
        /// <summary>
        /// Full highlight cycles the lottery must complete before a slot can stop it.
        /// </summary>
        private const int LotteryCycleMaxCount = 2;

        public const int MaxVisibleCount = 3;

        private Arena _mArena;

        /// <summary>
        /// Each BindWidget attribute names the layout widget the field is bound to. Fields the code
        /// checks for null (mRound, mNoRewardImage, the share and close buttons) may be absent from
        /// a layout.
        /// </summary>
        [BindWidget("BR_status")]
        private RichTextWidget mStatus;

        [BindWidget("BR_round")]
        private RichTextWidget mRound;

        [BindWidget("BR_str")]
        private ImageWidget mStr;

        [BindWidget("BR_inTreatment")]
        private UnitsInTreatmentWidget mInTreatment;
        [BindWidget("BR_inTreatmentBig")]
        private UnitsInTreatmentWidget mInTreatmentBig;
        [BindWidget("BR_enemy_inTreatment")]
        private UnitsInTreatmentWidget mEnemyInTreatment;
        [BindWidget("BR_enemy_inTreatmentBig")]
        private UnitsInTreatmentWidget mEnemyInTreatmentBig;
        /// <summary>
        /// Bound to BR_hero_dead, but used as the player's second treatment panel in the two-panel
        /// layout.
        /// </summary>
        [BindWidget("BR_hero_dead")]
        private UnitsInTreatmentWidget mAlliesArmies;
        [BindWidget("BR_enemy_dead")]
        private UnitsInTreatmentWidget mEnemyArmies;
        [BindWidget("BR_hero_friend")]
        private UnitsInTreatmentWidget mFriendHero;
        [BindWidget("BR_enemy_friend")]
        private UnitsInTreatmentWidget mFriendEnemy;

        [BindWidget("rewards")]
        private StackWidget _rewards;
        [BindWidget("exp_text")]
        private RichTextWidget _expText;
        [BindWidget("exp_hint")]
        private HintAreaWidget _expHint;
        [BindWidget("gold_text")]
        private RichTextWidget _goldText;
        /// <summary>
        /// May be replaced by _goldHintDuel for friend duels, after which all gold tooltip text is
        /// written to the duel widget.
        /// </summary>
        [BindWidget("gold_hint")]
        private HintAreaWidget _goldHint;
        [BindWidget("gold_hint_duel")]
        private HintAreaWidget _goldHintDuel;
        [BindWidget("rating_text")]
        private RichTextWidget _ratingText;
        [BindWidget("rating_hint")]
        private HintAreaWidget _ratingHint;
        [BindWidget("doubledExpEnImg")]
        private ImageWidget mDoubledExpEnImg;
        [BindWidget("doubledExpDisImg")]
        private ImageWidget mDoubledExpDisImg;

        [BindWidget("arrowLeft")]
        private ButtonWidget mLeftArrow;

        [BindWidget("arrowRight")]
        private ButtonWidget mRightArrow;

        //Win or lose plank
        [BindWidget("BR_plank")]
        private ImageWidget mWinLose;

        [BindWidget("BR_no_reward_image")]
        private ImageWidget mNoRewardImage;

        [BindWidget("BR_hint")]
        private RichTextWidget mHint;
        [BindWidget("BR_hint_tooltip")]
        private HintAreaWidget mHintToolTip;
        [BindWidget("BR_hint_loose")]
        private RichTextWidget mHintLoose;

        //PVP specific
        [BindWidget("BR_pvp_duel")]
        private Widget mPvpDuel;
        [BindWidget("BR_pvp_rating")]
        private Widget mRatedPvp;
        [BindWidget("BR_lottery_unit")]
        private UnitInfoWidget mLotteryUnit;
        [BindWidget("BR_lottery_animation")]
        private AnimationWidget mLotteryAnimation;
        [BindWidget("BR_lottery_locked")]
        private ImageWidget mLotteryLocked;
        [BindWidget("BR_lottery_fail")]
        private HintAreaWidget mLotteryFail;
        [BindWidget("BR_lottery_effect_good")]
        private ParticleEmitterWidget mLotteryEffectGood;
        [BindWidget("BR_lottery_effect_bad")]
        private ParticleEmitterWidget mLotteryEffectBad;

        [BindWidget("BR_duel_icon")]
        private ImageWidget mDuelIcon;
        [BindWidget("BR_duel_hint")]
        private RichTextWidget mDuelHint;

        [BindWidget("BR_creature")]
        private RichTextWidget mCreature;

        [BindWidget("BR_creature_panel")]
        private PanelWidget mCreaturesPanel;

        [BindWidget("BR_reward")]
        private RichTextWidget mReward;
        [BindWidget("BR_Rewards")]
        private PanelWidget mRewardsPanel;

        [BindWidget("BR_avatar")]
        private ImageWidget mAvatar;
        [BindWidget("BR_enemy_avatar")]
        private ImageWidget mEnemyAvatar;

        [BindWidget("BR_hero_name")]
        private RichTextWidget mHeroName;
        [BindWidget("BR_enemy_name")]
        private RichTextWidget mEnemyName;

        [BindWidget("BR_level")]
        private RichTextWidget mLevel;
        [BindWidget("BR_enemy_level")]
        private RichTextWidget mEnemyLevel;

        [BindWidget("BR_share")]
        private ButtonWidget mShareButton;
        [BindWidget("BR_closeBtn")]
        private ButtonWidget mCloseButton;


        /// <summary>
        /// Counted down each frame by OnUpdate; the form closes when it goes below zero.
        /// </summary>
        private float _mShowTime = ShowTimeDefault;
        /// <summary>
        /// The panel currently being highlighted. It is null until the first lottery step and then
        /// moves between the enemy panels.
        /// </summary>
        private UnitsInTreatmentWidget _mLotteryWidget;
        /// <summary>
        /// Completed highlight cycles. Stopping is only tested once this reaches
        /// LotteryCycleMaxCount.
        /// </summary>
        private int _mLotteryCycle;
        private float _mLotteryItemTime = LotteryItemTimeDefault;
        /// <summary>
        /// Merged reward items, one entry per itemId. Paged three at a time by _fillRewards.
        /// </summary>
        private List<InventoryItemDescription> mRewardItems = new List<InventoryItemDescription>();

        /// <summary>
        /// Index of the first reward shown on the current page, changed by the arrow buttons.
        /// </summary>
        private int mRewardPos = 0;

        private bool mIsPVP;
        private bool mIsWin;
        private bool mIsAsyncPVP;

        private bool mIsDungeon;


        /// <summary>
        /// Lottery active flag. Armed by ShowBattleResult and cleared by whichever branch of
        /// OnUpdate ends the lottery.
        /// </summary>
        private bool _mIsLotteryUnit;
        /// <summary>
        /// Set when any creature in the armies ShowBattleResult lists has deaths. With it false,
        /// the lottery fails on its first step.
        /// </summary>
        private bool _isSomeOneEnemyDead;
        /// <summary>
        /// The stolen creature record. Its creatureId, count and fromDead fields decide where and
        /// whether the lottery wins.
        /// </summary>
        private BattleResult.StolenCreature _mLotteryCreature;

        private static readonly Common.Logger.Logger _log = Common.Logger.Logger.@get(typeof(BattleResultForm));


        /// <summary>
        /// Last image passed to _setPlayerFace. It is null when no API exists or the load returned
        /// nothing.
        /// </summary>
        public Graphics.Image playerAvatarImage;
    }
}
