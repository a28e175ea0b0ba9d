/*
 * Shows one achievement to the player, posts matching open-graph actions to the social network and
 * offers a wall share. canHandle holds the task back while level-up, daily-reward, booster or
 * lottery-box work is pending, so that work comes first. handleTask builds the texts and image
 * from the achievement id and opens the award dialog. onAddAchievement runs when the dialog
 * closes: it shares or reports the choice, advances the tutorial and removes the task. Achievement
 * 600 takes its own path through the tutorial-end form.
 */
using System;
using Common;
using Gui;
using UnityEngine;
using SharedTypes;
using SharedTypes.GlobalImpacts;

namespace Logic
{
    /// <summary>
    /// ☠ Задача отображения фомры достижения
    /// 
    /// ☛ Особенности:
    ///     0. Кеширует ссылку на данные достижения, для отображения.
    ///     1. Если есть наложенные задачи о левелапе или билетов, ожидает их снятия.
    ///
    /// ☠ убедиться:
    ///     - диалог об достижении ожидает наложенные задачи о левелапе и билетах,
    ///         не смотря на то был этот таск добавлен в начале очерэди, или в конце.
    /// </summary>
    class ShowAwardTask : AdventureTask
    {
        public const int AchievementWallRandomTextCount = 61; // меняется при изменении ДЭ
        /// <summary>
        /// {0} is the achievement id, so id 305 gives "itemmall/awards/award_305.png". This format
        /// is used only when no category image was chosen.
        /// </summary>
        public const string IMAGE_NEW_ACHIEVEMENT_FORMAT = "itemmall/awards/award_{0}.png";

        /// <summary>
        /// ссылка на данные
        /// </summary>
        private SharedTypes.AchievementData _data;
        /// <summary>
        /// Passed on with the wall post together with _data.
        /// </summary>
        private SharedTypes.AchievementInfo _a_Info;
        /// <summary>
        /// Category image chosen in handleTask. It stays empty for categories without one, and the
        /// same value is used as the wall post image.
        /// </summary>
        private string _image = string.Empty;

        /// <summary>
        /// Decided once in the constructor from the social network API. It gates the share button,
        /// the share-reward text and the wall post.
        /// </summary>
        private bool isSuportedShare;

        #region task
        /// <summary>
        /// Static, so all ShowAwardTask instances share one executing flag.
        /// </summary>
        protected static bool _executing
        {
            get;
            set;
        }

        public override bool isExecuting {
            get { return _executing; }
            set { _executing = value; }
        }

        public ShowAwardTask ( AchievementData data, AchievementInfo info )
        {
            _data = data;
            _a_Info = info;
            var api = GameCore.getSocialNetworkApi ();
            if ( api != null && api.IsSupportedShare () )
                isSuportedShare = true;
        }
        /// <summary>
        /// Может ли эта задача уже выполняться
        /// </summary>
        public override bool canHandle ()
        {
            if ( !base.canHandle () )
                return false;

            // левелап задачи
            bool levelUpTask = GameCore.getSession ().hasTaskOfType<ShowLeveUpTask> ( false ) || Gui.LevelUpForm.Active ();
            // A queued level-up task or an open level-up form keeps the award waiting, whether
            // this task was queued before or after it.
            if ( levelUpTask )
                return false;

            // награда от соц сети
            bool dailyReward = GameCore.getSession ().hasTaskOfType<ShowDailyRewardTask> ( false ) || Gui.DailyRewardForm.Active ();
            if ( dailyReward )
                return false;

            // бустер
            bool hasShowBoosterTask = GameCore.getSession ().hasTaskOfType<ShowBoosterFormTask> ( false );
            if ( hasShowBoosterTask )
            {
                return false;
            }
             // открытие пяточка
            if ( GameCore.getSession ().hasTaskOfType<ShowLotteryBoxFormTask> ( false ) )
            {
                return false;
            }

            // Only one award dialog is shown at a time, and item purchase notices use the same
            // dialog.
            var awardDialog = Gui.AwardDialog.Active ();
            if ( awardDialog )
                return false;

            return true;
        }

        public override bool handleTask ()
        {
            if ( base.handleTask () )
            {
                return true;
            }

            SocialNetworkApi api = GameCore.getSocialNetworkApi ();
            // Achievement 600 ends the tutorial. It notifies the API and shows the tutorial-end
            // form with the completion gifts and sharing flag, and that form closes through
            // onAddAchievement like the other awards.
            if ( _data.id == 600 )
            {
                if ( api != null )
                    api.OnTutorialEnd ();
                
                // показать сообщение о турориале через...
                TutorialBigForm.Show (
                    TextManager.Singleton.ParseAndFormat ( "TUT_End_Title" ),
                    TextManager.Singleton.ParseAndFormat ( "TUT_End_Text" ),
                    GameCore.getSession().baseCoefficients.tutorialCompleteGifts,
                    isSuportedShare,
                    false,
                    onAddAchievement ); 

                // When VideoChip.isTegra3 is set, an extra message is added to the session
                // informer.
                if ( VideoChip.isTegra3 )
                {
                    var message = TextManager.Singleton.ParseAndFormat("MESSAGE_TYPE_TUTORIAL_FINISH_TEGRA_3");
                    GameCore.getSession()._informer.addMessage(message);
                }

                // Unlike the normal path, this path returns true right after opening the form.
                return true;
            }

            bool sendToWall = false;
            bool imgOn = true;

            if ( api != null )
            {
                // Integer division gives the category: id 305 yields 3, which is compared with the
                // AchievementIds value cast to int.
                if ( _data.id / 100 == (int) AchievementIds.NewCreatures )
                {
                    // New-creature awards use the graduated image, and by clearing imgOn they skip
                    // the generic gain-achievement post below.
                    _image = "awards/graduated.png";
                    api.Publish ( new SharingInfo {
                        OpenGraphType = "unlock?newunit",
                        OpenGraphEventUID = _data.id.ToString(),
                        OpenGraphCallback = (string json_result) => {
                            UnityEngine.Debug.Log ( json_result );
                        },
                        SharingType = SharingInfo.Type.Implicit
                    } );
                    sendToWall = false;
                    imgOn = false;
                }

                if ( _data.id / 100 == (int) AchievementIds.NewCreaturesUpgrade )
                {
                    api.Publish ( new SharingInfo {
                        OpenGraphType = "custom?deckcreature",
                        OpenGraphEventUID = string.Empty + _data.id,
                        OpenGraphCallback = (string json_result) => {
                            UnityEngine.Debug.Log ( json_result );
                        },
                        SharingType = SharingInfo.Type.Implicit
                    } );
                    sendToWall = false;
                }

                if ( _data.id / 100 == (int) AchievementIds.LvlUp )
                {
                    api.Publish ( new SharingInfo {
                        OpenGraphType = "custom?level",
                        OpenGraphEventUID = string.Empty + _data.id,
                        OpenGraphCallback = (string json_result) => {
                            UnityEngine.Debug.Log ( json_result );
                        },
                        SharingType = SharingInfo.Type.Implicit
                    } );
                    sendToWall = false;
                }

                if ( _data.id / 100 == (int) AchievementIds.HonorChanged )
                {
                    api.Publish ( new SharingInfo {
                        OpenGraphType = "custom?title",
                        OpenGraphEventUID = string.Empty + _data.id,
                        OpenGraphCallback = (string json_result) => {
                            UnityEngine.Debug.Log ( json_result );
                        },
                        SharingType = SharingInfo.Type.Implicit
                    } );
                    sendToWall = false;
                }

                if ( _data.id / 100 == (int) AchievementIds.QuestDone )
                {
                    _image = "awards/quest_storyline.png";
                    api.Publish ( new SharingInfo {
                        OpenGraphType = "custom?quest",
                        OpenGraphEventUID = string.Empty + _data.id,
                        OpenGraphCallback = (string json_result) => {
                            UnityEngine.Debug.Log ( json_result );
                        },
                        SharingType = SharingInfo.Type.Implicit
                    } );
                    sendToWall = false;
                }

                // Every category except new creatures also publishes the generic achievement
                // action, including ids that match no branch.
                if ( imgOn )
                    api.Publish ( new SharingInfo {
                        OpenGraphType = "gain?achievement",
                        OpenGraphEventUID = string.Empty + _data.id,
                        OpenGraphCallback = (string json_result) => {
                            UnityEngine.Debug.Log ( json_result );
                        },
                        SharingType = SharingInfo.Type.Implicit
                    } );

                if ( _data.id / 100 == (int) AchievementIds.NewLocation )
                {
                    _image = "awards/visit_new_location.png";
                    api.Publish ( new SharingInfo {
                        OpenGraphType = "unlock?location",
                        OpenGraphEventUID = string.Empty + _data.id,
                        OpenGraphCallback = (string json_result) => {
                            UnityEngine.Debug.Log ( json_result );
                        },
                        SharingType = SharingInfo.Type.Implicit
                    } );
                    sendToWall = false;
                }

                if ( _data.id / 100 == (int) AchievementIds.EventDone )
                {
                    api.Publish ( new SharingInfo {
                        OpenGraphType = "custom?event",
                        OpenGraphEventUID = string.Empty + _data.id,
                        OpenGraphCallback = (string json_result) => {
                            UnityEngine.Debug.Log ( json_result );
                        },
                        SharingType = SharingInfo.Type.Implicit
                    } );
                    // Only event achievements set sendToWall.
                    sendToWall = true;
                }

                SocialNetworkApi.SocialNetworkId socialNetworkId = api.GetSocialNetworkId ();
                if ( sendToWall )
                {
                    // On Facebook and Facebook Canvas, event achievements end here without a
                    // dialog, after the implicit posts above have already been made.
                    if ( socialNetworkId == SocialNetworkApi.SocialNetworkId.SocialNetworkFacebook ||
                        socialNetworkId == SocialNetworkApi.SocialNetworkId.SocialNetworkFacebookCanvas )
                        return true;
                }
            }
            // Both the category key and the per-id key go through _checkText. For id 305 these are
            // AD_Achievement_Title_3 and AD_Achievement_Title_305.
            string title = TextManager.Singleton.ParseAndFormat( _checkText ( "AD_Achievement_Title_" + ( _data.id / 100 ) ),
                                                                _checkText ( "AD_Achievement_Title_" + _data.id ) );
            string description = TextManager.Singleton.ParseAndFormat( _checkText ( "AD_Achievement_Text_" + ( _data.id / 100 ) ),
                                                                    _checkText ( "AD_Achievement_Text_" + _data.id ) );

            LogicSession logic = GameCore.getSession();
            // The reward line naming the reward item is appended only when sharing is supported,
            // the gift id is positive and the item's defaults are found.
            if ( isSuportedShare && _data.giftId > 0 )
            {
                var sharingRewardExample = logic.getShareRewardInfo(_data.giftId);
                var itemId = sharingRewardExample.itemId;
                var itemDefaults = logic.itemsCollection.getItemDefaults(itemId);
                if (itemDefaults != null)
                {
                    description += TextManager.Singleton.ParseAndFormat(_checkText("AD_Achievement_Text_Share_Reward_" + _data.giftId), itemDefaults.name);
                }
            }

            string heroName = logic.playerData.description.name; // %!AD_AchievementText212  {hero_name}
            // Only the first word of the hero name replaces {hero_name}: "Red Knight" becomes
            // "Red".
            description = description.Replace ( "{hero_name}", heroName.Split ( ' ' ) [0] );
            // пытаемся получить строки
            string imgOff = string.IsNullOrEmpty ( _image ) ? string.Format ( IMAGE_NEW_ACHIEVEMENT_FORMAT, _data.id ) : _image;
            // The share button follows isSuportedShare; the reward flag also needs a nonzero gift
            // id.
            Gui.AwardDialog.Show ( Gui.AwardDialogReason.Achievement, title, description, imgOff, false, isSuportedShare, false, isSuportedShare && _data.giftId != 0, false, _data.achievementId.achievementType, onAddAchievement );

            // False keeps the task open until onAddAchievement removes it.
            return false;
        }

        #endregion

        #region custom
        /// <summary>
        /// Если доступны красивые тексты для Avocado, то будем использовать их.
        /// В противном случаем будем использовать обычные тексты.
        /// 
        /// Для этого нужно просто добавить окончание "_Avocado" в конец строки
        /// </summary>
        public static string _checkText ( string text )
        {
            // On the SocialNetworkAvocado network, the key with "_Avocado" appended is used when
            // that text exists, for example AD_Achievement_Title_3_Avocado. Otherwise, on any
            // other network or with no API, the key is returned unchanged.
            string result = text;

            if( GameCore._sn_api != null &&
                GameCore._sn_api.GetSocialNetworkId() == SocialNetworkApi.SocialNetworkId.SocialNetworkAvocado  )
            {
                result += "_Avocado";
                if ( !TextManager.Singleton.IsText ( result ) ) // not found
                {
                    result = text;
                }
            }
            return result;
        }

        public void addAchievement ( bool bApply )
        {
            UnityEngine.Debug.Log("Action on achievement ["+((SharedTypes.GlobalImpacts.AchievementIds)_data.id).ToString()+"], Supported share: "+ isSuportedShare.ToString()+"; Button Pressed: " + (bApply ? "Publish" : "Ignore"));
            // A wall post is made only when sharing is supported and the player pressed publish.
            // Every other outcome falls to the statistics branch.
            if ( isSuportedShare && bApply )
            {
                SharingInfo info = new SharingInfo ();
                // header
                info.Title = TextManager.Singleton.ParseAndFormat( _checkText ( "AD_Achievement_Wall_Title_" + ( _data.id / 100 ) ),
                                                                _checkText ( "AD_Achievement_Wall_Title_" + _data.id ) );
                info.Text = TextManager.Singleton.GetText( _checkText("AD_KB_Wall_Text") );
                // Categories without a chosen image post with an empty image string.
                info.Image = _image;

                // body
                info.Description = string.Empty;
                info.Description += TextManager.Singleton.ParseAndFormat( _checkText ( "AD_Achievement_Wall_Desc_" + ( _data.id / 100 ) ),
                                                                        _checkText ( "AD_Achievement_Wall_Desc_" + _data.id ) );
                // назначаем данные достижения для последующей публикации
                info.AchievementData = _data;
                info.AchievementInfo = _a_Info;
                info.SharingType = SharingInfo.Type.Achievement;
                // отправляем
                SocialNetworkApi api = GameCore.getSocialNetworkApi ();
                if ( api != null )
                {
                    api.Publish ( info );
                }
            }
            else
            {
                SocialNetworkApi api = GameCore.getSocialNetworkApi ();
                if ( api != null )
                {
                    bool sendEvent = true;
                    string eventName = null;
                    // Only ids 800, 601 and 600 report a declined share; all other ids send
                    // nothing.
                    switch ( _data.id )
                    {
                        case 800: eventName = "StartedPlay"; break;
                        case 601: eventName = "VsFightWin"; break;
                        case 600: eventName = "TutorialFinished"; break;
                        default: sendEvent = false; break;
                    }
                    if ( sendEvent )
                    {
                        LogicSession logic = GameCore.getSession();
                        // The player's level is sent as text, or null when there is no session.
                        api.SendCustomEventStatisticsJS("Ignore", "Basic", "Share", eventName, null, logic == null ? null : logic.playerData.description.level.ToString());
                    }
                }
            }
        }
        /// <summary>
        /// колбек кнопки showAwardView
        /// </summary>
        public void onAddAchievement ( bool bApply )
        {
            // Runs for every closed award, so the Post tutorial part is marked finished and
            // Quest_Army is shown each time, before the task is removed.
            addAchievement(bApply);
            TutorialManager.Singleton.SetFinished(TutorialPart.Post);
            TutorialManager.Singleton.Show(TutorialPart.Quest_Army);
            removeTask ();
        }
        #endregion
    }
}
