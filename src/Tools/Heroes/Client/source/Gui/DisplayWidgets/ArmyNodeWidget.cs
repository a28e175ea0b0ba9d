/*
 * Represents one army on a location node as a clickable map widget with an avatar, a level label,
 * a tooltip and a cooldown variant of its button. The army's kind comes either from the widget
 * type name, whose index in TypeNames matches ArmyType, or from an ArmyData built from a node army
 * description. update refreshes the visuals when the widget is added, and then again after every
 * 60 seconds of OnUpdate time. A click opens the army info form when the player stands on the
 * army's node. Otherwise it offers travel, and after arrival and the next armies update it opens
 * the form for the matching quest army there.
 */
using System;
using System.Collections.Generic;
using Logic;
using Common;
using Common.Logger;

namespace Gui
{
    public class ArmyNodeWidget : JointWidget, IBlinker
    {
        /// <summary>
        /// Index i names the node kind whose ArmyType value is i, so this order must follow the
        /// enum from Normal (0) to Challenge (5).
        /// </summary>
        public static string[] TypeNames = new []{"army_node_normal", "army_node_quest", "army_node_daily", "army_node_dungeon", "army_node_story", "army_node_challenge"};

        public ArmyData data { get; private set; }

        [BindWidget("army_image")]
        protected ImageWidget _armyAvatar;
        [BindWidget("army_button")]
        protected ButtonWidget _armyButton;
        [BindWidget("army_button_cooldown")]
        protected ButtonWidget _armyButtonCooldown;
        [BindWidget("army_level")]
        protected RichTextWidget _armyLevel;
        [BindWidget("army_glow")]
        protected MaterialDrawerWidget _armyGlowEffect;
        [BindWidget("effect_appearance")]
        protected ParticleEmitterWidget _armyAppearanceEffect;

        /// <summary>
        /// Seconds accumulated since the last periodic call to update.
        /// </summary>
        float _timeAccumulator;

        bool _blinking;

        protected Common.Logger.Logger _log = Common.Logger.Logger.get(typeof(ArmyNodeWidget));

        public ArmyNodeWidget(string typeName)
        {
            // A fresh ArmyData carries only the type here; armyDesc stays null until something
            // else sets it.
            data = new ArmyData();

            data.armyType = _DetermineArmyType(typeName);

            // An unsupported name is logged, but the widget is still built with the Invalid type,
            // for which GetTypeName returns an empty string.
            if (data.armyType == ArmyData.ArmyType.Invalid)
            {
                _log.Error("ArmyNodeWidget does not support typename \"{0}\".", typeName);
            }

            if (GetType() == typeof(ArmyNodeWidget))
            {
                Reset();
            }
        }

        public ArmyNodeWidget(ArmyData data)
        {
            this.data = data;

            if (GetType() == typeof(ArmyNodeWidget))
            {
                Reset();
            }
        }

        public ButtonWidget getArmyButton()
        { return _armyButton; }

        public bool blinking {
            get { return _blinking; }
            // The setter calls startBlink or stopBlink on every assignment, even when the value
            // has not changed.
            set {
                _blinking = value;
                if (_blinking)
                {
                    this.startBlink();
                }
                else
                {
                    this.stopBlink();
                }
            } 
        }

        public BlinkStrategy blinkStrategy {
            get;
            set;
        }

        public override string GetTypeName()
        {
            var typeName = string.Empty;
            // Invalid is -1, and this guard keeps it from being used as an array index.
            if (data.armyType != ArmyData.ArmyType.Invalid)
            {
                typeName = TypeNames[(int) data.armyType];
            }

            return typeName;
        }

        public static bool IsSupportedTypeName(string typeName)
        {
            return _DetermineArmyType(typeName) != ArmyData.ArmyType.Invalid;
        }

        /// <summary>
        /// Linear match against TypeNames: "army_node_dungeon" sits at index 3 and yields Dungeon,
        /// while any other string yields Invalid.
        /// </summary>
        static ArmyData.ArmyType _DetermineArmyType(string typeName)
        {
            for (var i = 0; i < TypeNames.Length; ++i)
            {
                if (TypeNames[i] == typeName)
                    return (ArmyData.ArmyType) i;
            }

            return ArmyData.ArmyType.Invalid;
        }

        public override void OnAddedToParent()
        {
            base.OnAddedToParent();
            _initialize();
            update();
        }
        void _initialize()
        {
            _armyButton.Listener += _onArmyButtonEvent;
            _armyButtonCooldown.Listener += _onArmyButtonEvent;
        }

        public override void OnUpdate(float delta)
        {
            base.OnUpdate(delta);

            // Once more than 60 seconds have accumulated, the node refreshes, so the end of a
            // cooldown shows within about a minute. The counter resets to zero, which discards any
            // leftover time.
            _timeAccumulator += delta;
            if (_timeAccumulator > 60.0f)
            {
                _timeAccumulator = 0.0f;
                update();
            }

            // The blink strategy advances only while blinking is on.
            if (blinking && this.blinkStrategy != null)
            {
                this.blinkStrategy.update(delta);
            }
        }

        void _onArmyButtonEvent(ButtonWidget theWidget, ButtonEvent theEvent, object theParam)
        {
            switch (theEvent)
            {
                case ButtonEvent.Click:
                    {
                        var session = GameCore.getSession();
                        if (session == null)
                        {
                            return;
                        }

                        // Both the army's parent node and the player's current node must be known;
                        // if either is missing, a click does nothing.
                        var isValidNode = ((data.parentNode != null)
                            && (session.location.currentNode != null));
                        if (isValidNode && (data.parentNode.uid == session.location.currentNode.uid))
                        {
                            ArmyInfoForm.Show(data);
                        }
                        else if (isValidNode)
                        {
                            _showTravelDialog();
                        }
                        break;
                    }
                case ButtonEvent.MouseEnter:
                    {
                        // The hover glow is skipped during cooldown, when the glow is hidden, and
                        // while blinking, when the blink strategy drives the same animation.
                        if (this._armyGlowEffect.Visible && !this.blinking)
                        {
                            _armyGlowEffect.StartAnimation(1);
                        }
                        break;
                    }
            }
        }

        void _showTravelDialog()
        {
            var session = GameCore.getSession();
            if (session == null)
            {
                return;
            }

            // When the army id has no template, an error is logged and no dialog is shown.
            var armyTemplate = session.armiesContainer.getArmy(data.armyDesc.army.armyId);
            if (armyTemplate == null)
            {
                UnityEngine.Debug.LogError("\nNot found army template:" + data.armyDesc.army.armyId);
                return;
            }

            var task = new InfoMessageTask(InfoMessageForm.DialogMode.YesNo, InfoMessageForm.BackType.Princess,
                    delegate(InfoMessageForm.InfoButton button)
                    {
                        if (button != InfoMessageForm.InfoButton.Yes)
                            return;
                        // The arrival handler is registered before travel is requested, so it is
                        // already in place when nodeReached fires.
                        _setOnNodeReachedActions();
                        session.location.tryNodeSelect(data.parentNode.uid, false);
                    });
            task.setText("AN_TravelToNodeText", armyTemplate.name, data.parentNode.label);
            task.setTitle("MT_WalkToNodTitle");
            session.addTask(task);
        }

        void _setOnNodeReachedActions()
        {
            var session = GameCore.getSession();
            if (session == null)
            {
                return;
            }

            // The variable is declared first so the lambda can unsubscribe itself. The handler
            // runs once, on the next nodeReached of any node, and then waits for the armies
            // update.
            Action<NodeDescription> onNodeReached = null;
            session.nodeReached += (onNodeReached = node =>
            {
                session.nodeReached -= onNodeReached;
                _setOnArmiesUpdatedActions();
            });
        }

        void _setOnArmiesUpdatedActions()
        {
            var session = GameCore.getSession();
            if (session == null)
            {
                return;
            }

            Action<List<SharedTypes.NodeArmyDescription>, List<SharedTypes.NodeArmyDescription>> onNodeArmiesSet = null;
            session.armiesChanged += (onNodeArmiesSet = (normalArmies, dungeonArmies) =>
                {
                    // Unsubscribing first makes this a one-shot reaction to the first armies
                    // update after arrival.
                    session.armiesChanged -= onNodeArmiesSet;

                    ArmyData newArmyData = null;

                    // Picks the first of the clicked army's quests whose template is primary; the
                    // army at the destination must carry this same quest id.
                    var curretArmyQuestId = data.armyDesc.army.quests.Find(questId =>
                        {
                            var quest = session.questTemplates.Find(questId);
                            return quest != null && quest.IsPrimary();
                        });

                    Predicate<SharedTypes.NodeArmyDescription> armyPred = army =>
                        {
                            if (army == null)
                            {
                                return false;
                            }

                            // A match is a quest army with the same node id and army id as the
                            // clicked one that also includes that primary quest.
                            return (army.army.isQuestArmy
                                    && (army.nodeId == data.armyDesc.nodeId)
                                    && (army.army.armyId == data.armyDesc.army.armyId)
                                    && army.army.quests.Contains(curretArmyQuestId));
                        };

                    SharedTypes.NodeArmyDescription nodeArmyDesc = null;
                    // Normal armies are searched first; dungeon armies are searched only when no
                    // normal army matches.
                    if (normalArmies != null
                        && normalArmies.Count > 0)
                    {
                        nodeArmyDesc = normalArmies.Find(armyPred);
                    }
                    if (nodeArmyDesc == null
                        && dungeonArmies != null
                        && dungeonArmies.Count > 0)
                    {
                        nodeArmyDesc = dungeonArmies.Find(armyPred);
                    }

                    if (nodeArmyDesc != null)
                    {
                        newArmyData = new ArmyData(nodeArmyDesc);
                    }

                    if (newArmyData != null)
                    {
                        ArmyInfoForm.Show(newArmyData);
                    }
                    else
                    {
                        // When nothing matches, no form opens and only an error is logged.
                        _log.Error(string.Format(
                            "Failed to find same army in destination node for story quest {0}.", curretArmyQuestId));
                    }
                });
        }

        public virtual void playAppearanceEffect()
        {
            _armyAppearanceEffect.StartEffectEx();
        }

        /// <summary>
        /// Update image and label texts of this node.
        /// </summary>
        public virtual void update()
        {
            if (data == null)
            {
                return;
            }

            // Use with caution. Once do this - all events aimed to previous widget name will be lost. 
            Name = "army_node_" + data.armyId;

            // The rename above happens before this check, so Name follows the army id even when
            // the rest of the refresh stops early.
            var session = GameCore.getSession();
            if (session == null)
            {
                return;
            }

            var armyTemplate = session.armiesContainer.getArmy(data.armyId);
            if (armyTemplate == null)
            {
                _log.Error("Army template {0} not found.", data.armyId);
                return;
            }

            _armyAvatar.ImageId = "textures/units_avatars/" + armyTemplate.icon;

            // The level label compares this army's weight with the weight of the player's active
            // army, together with the army's own level.
            var armyLevel = Helper.getArmyLevel(data.armyDesc.army);
            var playerArmyWeight = Helper.getArmyWeight(session.playerData.description.activeArmyDescription);
            var armyWeight = Helper.getArmyWeight(data.armyDesc.army);
            _armyLevel.TextId = "AN_ArmyLevelTmpl";
            _armyLevel.Format(Helper.getArmyWeightLevelLabel(armyWeight, playerArmyWeight, armyLevel));

            var tooltip = TextManager.Singleton.ParseAndFormat("AN_TooltipArmyName", armyTemplate.name);
            tooltip += TextManager.Singleton.GetText("AN_TooltipLine");
            // The enum name is appended to the key, so a Dungeon army uses the text
            // "AN_TooltipArmyDungeon".
            tooltip += TextManager.Singleton.GetText("AN_TooltipArmy" + data.armyType);
            if (data.armyDesc.army.isQuestArmy)
            {
                var isPrimary = false;
                var questNames = string.Empty;
                // Quests without a template are skipped, and the names of the rest are joined with
                // the delimiter text. Any primary quest switches the heading icon to the story
                // variant.
                foreach (var questId in data.armyDesc.army.quests)
                {
                    var quest = session.questTemplates.Find(questId);
                    if (quest == null)                     
                    {
                        continue;
                    }

                    if (quest.IsPrimary())
                    {
                        isPrimary = true;
                    }

                    if (!string.IsNullOrEmpty(questNames))
                    {
                        questNames += TextManager.Singleton.GetText("AN_TooltipQuestNameDelimeter");
                    }
                    questNames += TextManager.Singleton.ParseAndFormat("AN_TooltipQuestName", quest.NameLabel);
                }
                tooltip += TextManager.Singleton.ParseAndFormat("AN_TooltipQuests",
                    isPrimary ? "quest_icon_story_normal" : "quest_icon_normal_normal") + questNames;
            }

            // Cooldown is active while its end time lies after server time. The cooldown tooltip
            // line is added only for Normal armies, but the button swap below applies to every
            // type.
            var cooldown = data.cooldownEnd > session.serverTime;
            if(cooldown && data.armyType == ArmyData.ArmyType.Normal)
            {
                tooltip += TextManager.Singleton.GetText("AN_TooltipArmyCooldown");
            }

            _armyButton.ToolTip.Text = tooltip;

            // During cooldown, the cooldown button replaces the normal one and the glow is hidden;
            // both buttons share the same click handler.
            _armyButtonCooldown.Visible = cooldown;
            _armyButton.Visible = !cooldown;
            _armyGlowEffect.Visible = !cooldown;
            
            this.updateButtonState();
        }

        /// <summary>
        /// Update state of army button
        /// </summary>
        public virtual void updateButtonState()
        {
            LogicSession session = GameCore.getSession();
            if (session != null)
            {
                if (_armyButton != null)
                {
                    // Both buttons are disabled while the session waits for a battle to start;
                    // buttons that are not bound are skipped.
                    _armyButton.Enabled = !session.waitingForStartBattle;
                }
                if (_armyButtonCooldown != null)
                {
                    _armyButtonCooldown.Enabled = !session.waitingForStartBattle;
                }
            }
        }

        public BlinkStrategy makeDefaultBlinkStrategy()
        {
            // Each highlight restarts the glow animation, while starting and stopping toggle the
            // army button's own blinking.
            return new GenericToggleBlinkStrategy() {
                highlightAction = () => { _armyGlowEffect.StartAnimation(1); },
                onStarting = () => { _armyButton.blinking = true; },
                onStopped = () => { _armyButton.blinking = false; }
            };
        }

        /// <summary>
        /// Data that holds information about army.
        /// </summary>
        public class ArmyData
        {
            public enum ArmyType
            {
                Invalid = -1,
                Normal = 0,
                Quest = 1,
                DailyQuest = 2,
                Dungeon = 3,
                StoryQuest = 4,
                Challenge = 5,
            }
            
            public ArmyType armyType { get; set; }

            public SharedTypes.NodeArmyDescription armyDesc { get; set; }

            public NodeArmyInfo normalArmyInfo { get; set; }

            public NodeDungeonArmyInfo dungeonArmyInfo { get; set; }
            
            public NodeDescription parentNode { get; set; }

            public uint armyId
            {
                get { return armyDesc != null
                            ? armyDesc.army.armyId
                            : UInt32.MaxValue; }
            }

            public int subNodeIndex
            {
                // Prefers the index of the normal-army entry, then that of the dungeon entry, and
                // falls back to 0 when neither is set.
                get { return normalArmyInfo != null 
                            ? normalArmyInfo.index
                            : dungeonArmyInfo != null
                                ? dungeonArmyInfo.index
                                : 0; }
            }

            public DateTime cooldownEnd
            {
                // Without a description the end is DateTime.MaxValue, which is later than any
                // server time, so the army counts as on cooldown.
                get { return armyDesc != null 
                            ? DateTime.FromBinary(armyDesc.cooldownTime)
                            : DateTime.MaxValue; }
            }

            public TimeSpan cooldown
            {
                get { return armyDesc != null 
                            ? TimeSpan.FromSeconds(armyDesc.cooldownPeriod)
                            : TimeSpan.Zero; }
            }

            public ArmyData()
            { }

            public ArmyData(SharedTypes.NodeArmyDescription nodeArmy)
                : this()
            {
                parseArmy(nodeArmy);
            }

            public void parseArmy(SharedTypes.NodeArmyDescription nodeArmy)
            {
                // Without a location instance or a session, nothing is parsed and every property
                // keeps its default, including armyType, whose default 0 is Normal.
                if (Location.instance == null)
                {
                    return;
                }

                var session = GameCore.getSession();
                if (session == null)
                {
                    return;
                }

                // The description is stored before the null check, so passing null also clears a
                // previously parsed one.
                armyDesc = nodeArmy;
                if (armyDesc == null)
                {
                    return;
                }

                // If the node is found but lists this army in neither its normal nor its dungeon
                // entries, parsing stops before the type is set. If the node is not found,
                // classification continues with both entries null, so only a challenge id can set
                // the type.
                parentNode = Location.instance.nodes.getNodeInfo(nodeArmy.nodeId);
                if (parentNode != null)
                {
                    normalArmyInfo = parentNode.armyInfo == null
                        ? null : parentNode.armyInfo.Find(a => a.armyId == nodeArmy.army.armyId);
                    dungeonArmyInfo = parentNode.dungeonArmyInfo == null
                        ? null : parentNode.dungeonArmyInfo.Find(a => a.armyId == nodeArmy.army.armyId);
                    if (normalArmyInfo == null
                        && dungeonArmyInfo == null)
                    {
                        return;
                    }
                }

                var isQuestArmy = nodeArmy.army.isQuestArmy;
                var isDaily = false;
                var isPrimary = false;
                // A primary quest marks the army as story; daily is recorded only for quests that
                // are not primary.
                if (isQuestArmy)
                {
                    foreach (var questId in nodeArmy.army.quests)
                    {
                        var quest = session.questTemplates.Find(questId);
                        if (quest == null)
                        {
                            continue;
                        }

                        if (quest.IsPrimary())
                        {
                            isPrimary = true;
                        }
                        else if (quest.isDaily)
                        {
                            isDaily = true;
                        }
                    }
                }

                // A challenge id wins. Otherwise, an army listed among the node's normal entries
                // becomes StoryQuest, DailyQuest, Quest or Normal, in that order. Only after that
                // does a dungeon entry give Dungeon.
                if (nodeArmy.pveChallengeId != 0)
                {
                    armyType = ArmyType.Challenge;
                } 
                else if (normalArmyInfo != null)
                {
                    if (isPrimary)
                    {
                        armyType = ArmyType.StoryQuest;
                    }
                    else if (isDaily)
                    {
                        armyType = ArmyType.DailyQuest;
                    }
                    else if (isQuestArmy)
                    {
                        armyType = ArmyType.Quest;
                    }
                    else
                    {
                        armyType = ArmyType.Normal;
                    }
                }
                else if (dungeonArmyInfo != null)
                {
                    armyType = ArmyType.Dungeon;
                }
            }
        }
    }
}
