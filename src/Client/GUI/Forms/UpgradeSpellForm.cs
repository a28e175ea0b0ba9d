/*
 * Shows the next upgrade level of one spell: its name, image, level, parameter text, cost,
 * required hero level and a row of stars. Show activates the form, OnActivate calls _reset to
 * clear it and re-read the session, and setUpgradeData then fills it. A click on the upgrade
 * button deducts the cost locally, sends upgradeSpellRequest, sets the static _lock and starts the
 * two-stage effect in VisualProcessUpgrade. The static upgradeSpellAnswer clears the lock, updates
 * the hero description and the spellbook, and redraws the form if the effect has already finished.
 * If the effect is still playing, its end callback does the redraw instead.
 */
using System;
using System.Collections.Generic;

using System.Linq;

using Common;
using Common.Logger;
using Goto;

using RPG;
using Geom2d;
using Logic;

namespace Gui
{
    /// <summary>
    /// A form for buying one upgrade level of one spell, with static members that keep the open
    /// instance and the request lock.
    /// </summary>
    public class UpgradeSpellForm: Form
    {
        #region Public query

        /// <summary>
        /// Key passed to Gui.Manager to activate and deactivate this form; GetTypeName returns the
        /// same value.
        /// </summary>
        public const string TypeName = "UpgradeSpellForm";

        /// <summary>
        /// Sizes _starsImg, so valid star indices run from 0 to 4, and caps the star count that
        /// _fillStars will draw.
        /// </summary>
        public const int maxUpgradeLvl = 5;

        /// <summary>
        /// Set by Show and cleared by OnDeactivate, so it is null whenever no instance is open.
        /// </summary>
        public static UpgradeSpellForm form { get { return _form; } }

        public static bool isShow { get { return (null != form); } }

        /// <summary>
        /// Static, so it outlives the form: it is set on an upgrade click and cleared only in
        /// upgradeSpellAnswer, even if the form was closed in between.
        /// </summary>
        public static bool isLock { get { return _lock; } }

        #region Form logic

        public override string GetTypeName()
        {
            return TypeName;
        }

        /// <summary>
        /// Children named "star_N" fill _starsImg[N] when N is 0..4; for example "star_3" goes to
        /// index 3 and "star_7" is ignored. A suffix that is not a number, such as "star_a", makes
        /// Convert.ToInt32 throw FormatException.
        /// </summary>
        public override void OnBindWidget(Widget theChild)
        {
            base.OnBindWidget(theChild);
            if (theChild.Name.StartsWith(_starsName))
            {
                string starNumberStr = theChild.Name.Substring(_starsName.Length);
                if (!string.IsNullOrEmpty(starNumberStr))
                {
                    int starNumber = System.Convert.ToInt32(starNumberStr);
                    if (starNumber >= 0 && starNumber < maxUpgradeLvl)
                    { 
                        // The as cast stores null if the child is not an UpgradeSpellStarWidget,
                        // and _fillStars would then fail on that index.
                        _starsImg[starNumber] = theChild as UpgradeSpellStarWidget;
                    }
                }
                
            }
            else if(theChild.Name == "effect_process")
            {
                // The emitters are passed into _effectUpgrade, and start() dereferences
                // effectProcess, so both must be bound before any upgrade begins.
                _effectUpgrade.effectProcess = theChild as ParticleEmitterWidget;
            }
            else if (theChild.Name == "effect_final")
            {
                _effectUpgrade.effectFinal = theChild as ParticleEmitterWidget;
            }
        }

        public override void OnActivate()
        {
            base.OnActivate();
            // _reset is the only place _session is assigned, so it has to run before
            // setUpgradeData reads the session.
            _reset();

            GotoManager.instance.onShowUpgradeSpellForm(this);
        }

        public override void OnDeactivate()
        {
            base.OnDeactivate();
            // Clearing _form makes isShow false, but _lock is left as is, so a reopened form still
            // sees a pending request.
            _form = null;
        }

        public static UpgradeSpellForm Show()
        {
            // Any open instance is closed first, so at most one form is tracked in _form.
            if (isShow)
                Close();

            UpgradeSpellForm form = Gui.Manager.Singleton.ActivateForm(TypeName, true) as UpgradeSpellForm;
            _form = form;
            return form;
        }

        public static void Close()
        {
            Gui.Manager.Singleton.DeactivateForm(TypeName);
        }

        public override void OnButtonEvent(ButtonWidget theButton, ButtonEvent theEvent, object theParam)
        {
            base.OnButtonEvent(theButton, theEvent, theParam);

            switch (theEvent)
            {
                case ButtonEvent.Click:
                    {
                        // Only the Click event is handled.
                        if (theButton == _closeBtn)
                        {
                            Close();
                        }
                        else if ((theButton.Name == "upgrade_btn") && !isLock && _upgradeBtn.Enabled && 
                            _session != null && _session.serverLocation != null)
                        {
                            // The cost is checked against the Money balance. If it is short, the
                            // money minishop opens and nothing is sent.
                            if (_upgradeCost <= _session.playerData.description.GetMoney(SharedTypes.MoneyType.Money))
                            {
                                Goto.GotoManager.instance.onUpgradeSpell();

                                // The lock and the disabled button are set before the request, so
                                // repeat clicks are ignored until upgradeSpellAnswer clears the
                                // lock.
                                _lock = true;
                                _upgradeBtn.Enabled = false;

                                // The money is taken from the local description right away instead
                                // of waiting for the server answer.
                                _session.playerData.description.AddMoney(SharedTypes.MoneyType.Money, -_upgradeCost, false);

                                _session.serverLocation.upgradeSpellRequest(_upgradeAbilityId);
                                // Closing stays disabled while the effect plays; _reset turns it
                                // back on.
                                _closeBtn.Enabled = false;

                                _effectUpgrade.start();
                                SocialNetworkApi api = GameCore.getSocialNetworkApi();
                                api.SendCustomEventStatisticsJS("Upgrade_Spell", "GoldBuyPrice", "Scroll", null, _upgradeCost.ToString());
                            }
                            else
                            {
                                GameMoneyMinishopForm.show();
                            }
                        }
                    }
                    break;
            }
        }

        #endregion

        #region Methods for UpgradeSpellForm

        /// <summary>
        /// Передача контексту формы данных о спеллах, которые можно прокачать.
        /// </summary>
        /// <param name="abilityId">id способности(спелла)</param>
        /// <param name="imageId">id картинки спелла</param>
        /// <param name="abilityName">Название спелла</param>
        public void setUpgradeData(uint abilityId, string imageId, string abilityName)
        {
            // UInt32.MaxValue is the value _reset gives _upgradeAbilityId for "no ability", so it
            // is rejected here.
            if (abilityId == UInt32.MaxValue)
            {
                _log.Error("try set invalid 'abilityId'");
                return;
            }

            // если во время установки контекста произошла ошибка - закрыть форму
            if (!_fillCommonData(abilityId, imageId, abilityName))
            {
                // Missing session data, an unknown ability, a spell already at its maximum level
                // or missing level data all close the form.
                Close();
                return;
            }

            // When the form is reopened while a request is still pending, the button stays off and
            // the effect plays again. Its end callback returns early while the lock holds.
            if (isLock)
            {
                _upgradeBtn.Enabled = false;
                _effectUpgrade.start();
            }
            else 
            { 
                _onSpellAvailable(abilityId);
            }
        }

        /// <summary>
        /// Enables the upgrade button only when isCanNextUpgrade allows the next level for this
        /// ability in the hero description.
        /// </summary>
        private void _onSpellAvailable(uint abilityId)
        {
            if (!SharedTypes.UpgradeSpellDataList.isCanNextUpgrade(_session.playerData.description, abilityId, false, null))
            {
                _upgradeBtn.Enabled = false;
            }
            else
            {
                _upgradeBtn.Enabled = true;
            }
        }

        /// <summary>
        /// Static, so the answer is applied to the hero description and the spellbook even when the
        /// form is closed. Only the low byte of result is compared with 1.
        /// </summary>
        public static void upgradeSpellAnswer(int result, uint abilityId, uint level)
        {
            _lock = false;
            if ((byte)result == 1) //uspr_Ok
            {
                _updateHeroDescription(abilityId, level);
                SpellbookForm.upgradeSpell(abilityId, level);
                // The form is redrawn here only if it shows the same ability and the effect has
                // stopped. Otherwise _onEndPlayEffectUpgrade redraws it when the effect ends.
                if (isShow && form._upgradeAbilityId == abilityId && !form._effectUpgrade.isPlay)
                {
                    // Image, name and id are read before _reset, because _reset clears the name
                    // text and the ability id.
                    string imageId = form._leftScrollImg.ImageId;
                    string name = form._spellNameTxt.TextId;
                    uint id = form._upgradeAbilityId;

                    form._reset();
                    form.setUpgradeData(id, imageId, name);
                }
            }
            else
            {
                // On any other result, the form is closed only if it shows the ability the answer
                // refers to.
                if (isShow && form._upgradeAbilityId == abilityId)
                {
                    Close();
                }
            }
        }

        #endregion

        #endregion

        #region Implementation

        /// <summary>
        /// Filled by OnBindWidget; any index with no matching "star_N" child stays null.
        /// </summary>
        private UpgradeSpellStarWidget[] _starsImg = new UpgradeSpellStarWidget[maxUpgradeLvl];
        [BindWidget("globalCloseBtn")]
        private ButtonWidget _closeBtn = null;
        [BindWidget("upgrade_btn")]
        private ButtonWidget _upgradeBtn = null;
        [BindWidget("spell_name")]
        private RichTextWidget _spellNameTxt = null;
        [BindWidget("upgrade_level")]
        private RichTextWidget _spellLevelTxt = null;
        [BindWidget("upgrade_param")]
        private RichTextWidget _spellDescTxt = null;
        [BindWidget("upgrade_cost")]
        private RichTextWidget _spellCostTxt = null;
        [BindWidget("access_level")]
        private RichTextWidget _spellAccessLvlTxt = null;
        [BindWidget("left_scroll")]
        private ImageWidget _leftScrollImg = null;
        [BindWidget("right_scroll")]
        private ImageWidget _rightScrollImg = null;
        [BindWidget("stars")]
        private Widget _starsWidget = null;

        /// <summary>
        /// Created in the constructor with _onEndPlayEffectUpgrade as its end callback.
        /// </summary>
        private VisualProcessUpgrade _effectUpgrade = null;
        private LogicSession _session = null;

        static private UpgradeSpellForm _form = null;
        /// <summary>
        /// UInt32.MaxValue marks that no ability is loaded.
        /// </summary>
        private uint _upgradeAbilityId = UInt32.MaxValue;

        /// <summary>
        /// Set only through setUpgradeCost; the click handler compares it with the money balance
        /// and deducts it.
        /// </summary>
        private long _upgradeCost = 0;
        /// <summary>
        /// Static, like _form, so it is shared across instances.
        /// </summary>
        static private bool _lock = false;

        const string _starsName = "star_";

        static private Logger _log = Logger.@get(typeof(UpgradeSpellForm));

        public UpgradeSpellForm()
        {
            // Reset() is called only when the object is exactly this type, not a subclass.
            if (GetType() == typeof(UpgradeSpellForm))
            {
                Reset();
            }

            _effectUpgrade = new VisualProcessUpgrade( _onEndPlayEffectUpgrade );
            
        }

        /// <summary>
        /// Returns the form to an empty state: no ability, cost 0, close enabled, upgrade disabled
        /// and blank texts.
        /// </summary>
        private void _reset()
        {
            _upgradeAbilityId = UInt32.MaxValue;

            setUpgradeCost(0);
            _session = GameCore.getSession();
            _closeBtn.Enabled = true;
            _upgradeBtn.Enabled = false;
            _spellNameTxt.Text = string.Empty;
            // Format("0") on the cost text replaces the money text that setUpgradeCost(0) has just
            // written.
            _spellLevelTxt.Format("0");
            _spellDescTxt.Text = string.Empty;
            _spellCostTxt.Format("0");
            _spellAccessLvlTxt.Format("0");
        }

        /// <summary>
        /// Looks up the current upgrade level and shows data for level lvl + 1. For example, with
        /// lvl = 2 and maxLvl = 5 it shows level 3, the cost and minimum hero level of level 3, and
        /// stars with the big one in third place. It disables the button and returns false at the
        /// first missing piece.
        /// </summary>
        private bool _fillCommonData(uint abilityId, string imageId, string abilityName)
        {
            if (_session == null || _session.playerData == null || _session.playerData.description == null)
            {
                _upgradeBtn.Enabled = false;
                return false;
            }

            _upgradeAbilityId = abilityId;
            _spellNameTxt.TextId = abilityName;
            _leftScrollImg.ImageId = imageId;
            _rightScrollImg.ImageId = imageId;

            // Определение текущего усиления спелла
            SharedTypes.UpgradeSpellDataList upgradeData = _session.playerData.description.listUpgradeSpells;
            uint lvl;
            uint maxLvl;
            
            // The last argument, UInt32.MaxValue, is passed through to
            // getInstanceAbilityByUpgradeData as is; lvl and maxLvl come back through out
            // parameters.
            RPG.AbilityBase ab = RPG.UpgradeSpellManager.getInstanceAbilityByUpgradeData(_upgradeAbilityId, upgradeData, out lvl, out maxLvl, UInt32.MaxValue);
            if (ab == null)
            {
                _upgradeBtn.Enabled = false;
                return false;
            }

            // At the top level, for example lvl = 5 and maxLvl = 5, there is nothing to buy, and
            // setUpgradeData closes the form.
            if (lvl >= maxLvl)
            {
                _upgradeBtn.Enabled = false;
                return false;
            }

            // Заполнение информации о спелле
            _spellLevelTxt.Format(lvl + 1);

            RPG.UpgradeSpellData usd = RPG.UpgradeSpellManager.getDataForAbility(_upgradeAbilityId);
            if (usd == null)
            {
                _log.Error("try get 'UpgradeSpellData' for unknown abilityId={0}", _upgradeAbilityId);
                _upgradeBtn.Enabled = false;
                return false;
            }

            // Fetches the data for the level being bought, one above the current level.
            RPG.UpgradeSpellData.OneLevel usdl = usd.getUpgradeDataByLevel(lvl + 1);
            if (usdl == null)
            {
                _log.Error("try get 'UpgradeSpellData.OneLevel' for abilityId={0}, upgradeLevel={1}", _upgradeAbilityId, lvl + 1);
                _upgradeBtn.Enabled = false;
                return false;
            }

            _spellDescTxt.Text = getUpgradeParamDescr(usdl);
            _spellCostTxt.Format(usdl.cost);
            // The cost is stored through setUpgradeCost, so the click check and the deduction use
            // this level's price.
            setUpgradeCost((long)usdl.cost);
            _spellAccessLvlTxt.Format(usdl.minLevel);

            // отобразить звёзды
            _fillStars(lvl + 1, maxLvl, usd);
            return true;
        }

        /// <summary>
        /// Hides all five stars, then lays out maxStars of them left to right around the centre of
        /// _starsWidget. Levels below bigStarPos are complete, bigStarPos is the big current star,
        /// and later levels are incomplete.
        /// </summary>
        private void _fillStars(uint bigStarPos, uint maxStars, RPG.UpgradeSpellData usd)
        {
            uint heroLvl = GameCore.getSession().playerData.description.level;

            for (int i = 0; i < UpgradeSpellForm.maxUpgradeLvl; i++)
            {
                _starsImg[i].Visible = false;
            }
            
            // Bad input is logged and leaves every star hidden; for example bigStarPos = 6 with
            // maxStars = 5.
            if (bigStarPos == 0 || bigStarPos > maxStars || maxStars == 0 || maxStars > maxUpgradeLvl)
            {
                _log.Error("bigStarPos={0}, maxStars={1}, maxUpgradeLvl={2}", bigStarPos, maxStars, maxUpgradeLvl);
                return;
            }

            var center = _starsWidget.LocalRect.Center;

            // Used only to centre the row, for example maxStars = 5 gives 4*32+42 = 170, so x
            // starts 85 left of the centre. Each star then moves x on by its actual Width.
            int starsFullWidth = ((int)maxStars - 1) * 32 + 42;
            int x = center.X - starsFullWidth / 2;
            int smallStarY = center.Y - 15;
            // The big star is placed 4 pixels higher than the small ones (-19 against -15).
            int bigStarY = center.Y - 19;

            for (int level = 1; level <= maxStars; level++)
            {
                UpgradeSpellStarWidget starWidget = _starsImg[level - 1];
                var data = usd.getUpgradeDataByLevel((uint)level);
                if (level < bigStarPos)
                {
                    starWidget.setStar(false, true, data, "USDS_Tool_AlreadyComplete");
                    starWidget.Position = new Vector(x, smallStarY);
                    starWidget.Visible = true;
                    x += starWidget.Width;
                }
                else if (level == bigStarPos)
                {
                    // The current star counts as available when the hero's level is at least the
                    // level's minLevel. For example, hero level 10 with minLevel 12 gives the "not
                    // available" tooltip.
                    bool isAccess = (data.minLevel <= heroLvl);
                    starWidget.setStar(true, isAccess, data, isAccess ? "USDS_Tool_Curr_Available" : "USDS_Tool_Curr_NotAvailable");
                    starWidget.Position = new Vector(x, bigStarY);
                    starWidget.Visible = true;
                    x += starWidget.Width;
                }
                else
                {
                    starWidget.setStar(false, false, data, "USDS_Tool_NotComplete");
                    starWidget.Position = new Vector(x, smallStarY);
                    starWidget.Visible = true;
                    x += starWidget.Width;
                }
            }
        }

        /// <summary>
        /// Joins the formatted parameter lines with "&lt;br&gt;", so lines "a", "b", "c" become
        /// "a&lt;br&gt;b&lt;br&gt;c". Null data or an empty parameter list gives an empty string.
        /// </summary>
        static public string getUpgradeParamDescr(RPG.UpgradeSpellData.OneLevel data)
        {
            if ( (data == null) || (data.listParams == null) || data.listParams.Count == 0 )
            {
                return string.Empty;
            }

            // Each parameter's sign, value and name are put into the "US_SpellUpgradeDescr" text
            // template.
            List<string> description = RPG.UpgradeAbilityManager.getUpgradeParamDescr(data.listParams, (string sign, string value, string name) =>
                { return TextManager.Singleton.ParseAndFormat("US_SpellUpgradeDescr", sign, value, name); });

            if ( (null == description) || (0 == description.Count) )
            {
                return string.Empty;
            }

            // firstLine makes sure "<br>" goes only between lines, never before the first one.
            bool firstLine = true;
            string result = string.Empty;
            description.ForEach(d =>
                {
                    if (firstLine)
                    {
                        firstLine = false;
                    }
                    else
                        result += "<br>";
                    result += d;
                });

            return result;
        }

        /// <summary>
        /// Keeps the local upgrade list in step with a successful answer. A missing entry is added
        /// only for level 1, the same level is a no-op, and a rise of one is applied. Any other
        /// jump is logged and closes the form; for example, stored level 2 with answer 4.
        /// </summary>
        static private void _updateHeroDescription(uint abilityId, uint level)
        {
            LogicSession session = GameCore.getSession();
            if (session != null && session.playerData != null && session.playerData.description != null)
            {
                SharedTypes.HeroDescription hDesc = session.playerData.description;
                if (hDesc.listUpgradeSpells == null)
                {
                    hDesc.listUpgradeSpells = new SharedTypes.UpgradeSpellDataList();
                }
                else if(hDesc.listUpgradeSpells.listUpgrade == null)
                {
                    hDesc.listUpgradeSpells.listUpgrade = new List<SharedTypes.UpgradeSpellData>(1);
                }

                var oldUpgradeData = SharedTypes.UpgradeSpellData.findUpgradeByAbilityId(hDesc.listUpgradeSpells.listUpgrade, abilityId);
                if (oldUpgradeData == null)
                {
                    if (level == 1)
                    {
                        hDesc.listUpgradeSpells.listUpgrade.Add(new SharedTypes.UpgradeSpellData { abilityId = abilityId, level = level });
                    }
                    else
                    {
                        _log.Error("new upgrade level should be equal 1, spellAbilityId={0}", abilityId);
                        Close();
                    }
                    
                    return;
                }

                if (oldUpgradeData.level == level)
                {
                    return;
                }

                if (oldUpgradeData.level + 1 == level)
                {
                    oldUpgradeData.level++;
                    return;
                }

                _log.Error("increment upgrade level more than 1, spellAbilityId={0}", abilityId);
                Close();
                return;
            }
        }

        #region VisualProcessUpgrade stuff

        /// <summary>
        /// While the lock still holds, the answer has not arrived, and upgradeSpellAnswer will do
        /// the redraw. Otherwise the shown spell is reloaded with its refreshed level.
        /// </summary>
        private void _onEndPlayEffectUpgrade()
        {
            if (isLock)
                return;

            string imageId = form._leftScrollImg.ImageId;
            string name = form._spellNameTxt.TextId;
            uint id = _upgradeAbilityId;

            _reset();
            setUpgradeData(id, imageId, name);
        }

        #endregion

        #region Blinkers

        /// <summary>
        /// Exposes the upgrade button as an IBlinker.
        /// </summary>
        public IBlinker upgradeBlinker
        {
            get { return _upgradeBtn; }
        }

        #endregion

        #region Cost

        public void setUpgradeCost(long value)
        {
            _upgradeCost = value;
            if (_spellCostTxt != null)
            {
                // The cost is shown through the "UCF_MoneyImageName" template, with the amount
                // cast to uint for formatting.
                _spellCostTxt.Format("UCF_MoneyImageName", Helper.GetFormattedMoneyString((uint)_upgradeCost));
            }
        }

        #endregion

        #endregion
    }

    /// <summary>
    /// Plays effectProcess, then effectFinal when it stops, then calls the end callback. The
    /// callback is also called at once if either stage fails to start.
    /// </summary>
    public class VisualProcessUpgrade
    {
        public ParticleEmitterWidget effectProcess = null;
        public ParticleEmitterWidget effectFinal = null;


        /// <summary>
        /// True while either stage is running; isPlay exposes it to the form.
        /// </summary>
        private bool _played = false;

        static private Logger _log = Logger.@get(typeof(VisualProcessUpgrade));

        public VisualProcessUpgrade(Action onEndPlay)
        {
            _onEnd = onEndPlay;
        }
        public bool isPlay 
        { 
            get { return _played; } 
        }

        public void start()
        {
            // The listener is attached only after a successful start. On failure _onEnd runs
            // straight away, so the form does not wait for a Stop that will never come.
            _played = effectProcess.StartEffectEx();
            if (_played)
            {
                effectProcess.Listener += onParticleEmitterEvent;
            }
            else
            {
                _log.Error("Can't start effect 'Process upgrade spell'");
                _onEnd();
            }
        }

        #region Implementation

        private Action _onEnd;

        #endregion

        /// <summary>
        /// Only Stop events that arrive while playing count; stray events from either emitter are
        /// ignored otherwise.
        /// </summary>
        public void onParticleEmitterEvent(ParticleEmitterWidget theWidget, ParticleEmitterEvent theEvent)
        {
            if (isPlay && theEvent == ParticleEmitterEvent.Stop)
            {
                if (theWidget == effectProcess)
                {
                    // Loop is switched on for the process emitter when it stops and switched back
                    // off when the final stage ends.
                    effectProcess.Loop = true;
                    // The listener is moved from the process emitter to the final one, so each
                    // stage is handled once.
                    effectProcess.Listener -= onParticleEmitterEvent;
                    _played = effectFinal.StartEffectEx();
                    if (_played)
                    {
                        effectFinal.Listener += onParticleEmitterEvent;
                    }
                    else
                    {
                        _log.Error("Can't start effect 'Final upgrade spell'");
                        _onEnd();
                    }
                }
                else if (theWidget == effectFinal)
                {
                    // Both emitters are stopped and the flag is cleared before _onEnd, so the
                    // callback sees isPlay as false.
                    _played = false;

                    effectFinal.Listener -= onParticleEmitterEvent;
                    effectProcess.StopEffect();
                    effectFinal.StopEffect();
                    effectProcess.Loop = false;

                    _onEnd();
                }
            }
        }
    }
}
