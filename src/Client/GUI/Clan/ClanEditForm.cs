/*
 * Lets the player pick a clan's full and short names, either to create a new clan or to rename the
 * current one, and hands the result to a caller-supplied callback. The static show method
 * activates the form, stores the callback and any existing names, picks the mode, then calls
 * _init. _init sets the price label on the action button and the input rules, and builds a live
 * preview of the short name and leader name. Clicking the action button trims and validates the
 * names, then calls the callback and closes the form. Invalid names leave the form open and show
 * an error message.
 */
using System;
using UnityEngine;
using AI;
using Logic;
using Gui;
using ZENRAVIAClient.UnityClient;
using Common.Logger;
using SharedTypes;
using Clans;

namespace Gui
{
    public class ClanEditForm : Form 
    {
        public const string TypeName = "ClanEditForm";
        private static readonly Logger _log = Logger.get(typeof(ClanEditForm));
        
        /// <summary>
        /// Receives the chosen names. In edit mode a name the player left unchanged arrives as an
        /// empty string.
        /// </summary>
        public delegate void ActionResult(string fullName, string smallName);

        /// <summary>
        /// Leader names longer than this are cut in the preview built in _init.
        /// </summary>
        private const int _nameLengthLimit = 25;

        [BindWidget("plank")]
        protected ImageWidget _plank;
        [BindWidget("globalCloseBtn")]
        protected ButtonWidget _closeBtn;
        [BindWidget("actionBtn")]
        protected ButtonWidget _actionBtn;
        [BindWidget("fullName")]
        protected EditWidget _fullName;
        [BindWidget("smallName")]
        protected EditWidget _smallName;
        [BindWidget("liderName")]
        protected RichTextWidget _liderName;



        /// <summary>
        /// The names passed to show in edit mode. The click handler compares the typed names
        /// against them to find out which ones actually changed.
        /// </summary>
        private string _fullNameParam = string.Empty;
        private string _smallNameParam = string.Empty;

        private enum EditMode
        {
            New,
            Edit
        }

        private ActionResult _action = null;
        /// <summary>
        /// Chosen by show on each opening. It decides which price lot and button text _init uses,
        /// and how names are validated and reported on click.
        /// </summary>
        private EditMode _iEditMode = EditMode.New;
   
        
        public ClanEditForm()
        {
            // Reset runs only when the instance is exactly this class, so derived types skip it
            // here.
            if (GetType() == typeof (ClanEditForm))
            {
                Reset();
            }
        }
        
        
        public override string GetTypeName()
        {
            return ClanEditForm.TypeName;
        }

        public void close()
        {
            Manager.Singleton.DeactivateForm(GetTypeName());
        }

        public static ClanEditForm show(ActionResult action)
        {
            return show(string.Empty, string.Empty, action);
        }

        /// <summary>
        /// ActivateForm can return something that is not a ClanEditForm, in which case nothing is
        /// set up and null is returned.
        /// </summary>
        public static ClanEditForm show(string fullName, string smallName, ActionResult action)
        {
            ClanEditForm form = Manager.Singleton.ActivateForm(ClanEditForm.TypeName, true) as ClanEditForm;

            if (form != null)
            {
                form._action = action;
                // Edit mode needs both names to be non-empty. If either is empty the form opens in
                // New mode, and the edit fields keep whatever text they already hold.
                if (fullName != string.Empty && smallName != string.Empty)
                {
                    form._fullName.Text = fullName;
                    form._smallName.Text = smallName;
                    form._fullNameParam = fullName;
                    form._smallNameParam = smallName;
                    form._iEditMode = EditMode.Edit;

                }
                else
                {
                    form._iEditMode = EditMode.New;
                }

                form._init();
            }

            return form;
        }

        


        protected void _init()
        {
            Logic.LogicSession session = GameCore.getSession();


            SharedTypes.ItemForCredits2 itemForCredits = null;

            switch(_iEditMode)
            {
                case EditMode.Edit:
                    {
                        // Looks up the rename lot for the player's level and last payment time.
                        // New mode looks up the create lot the same way.
                        itemForCredits = session.playerData.itemsForCredits.getLotDataByItemId(session.baseCoefficients.clan_renameItemId, session.playerData.description.level, session.playerData.description.payLastUnixTime);
                        _actionBtn.TextId = "CEFT_BtnActionRename";
                    } break;
                case EditMode.New:
                    {
                        itemForCredits = session.playerData.itemsForCredits.getLotDataByItemId(session.baseCoefficients.clan_createItemId, session.playerData.description.level, session.playerData.description.payLastUnixTime);
                        _actionBtn.TextId = "CEFT_BtnActionBuy";
                    } break;
            }

            if (itemForCredits != null)
            {
                // The price icon depends on the lot's credits flag. With no lot found, the
                // fallback is the non-credits icon with a price of 0.
                _actionBtn.Format(new object[] { ShopHelper.getPriceIconId(itemForCredits.credits), itemForCredits.actualPrice });
            }
            else
            {
                _actionBtn.Format(new object[] { ShopHelper.getPriceIconId(false), 0 });
            }

            // Clears the preview until the listener below fills it in.
            _liderName.Format(new object[] { string.Empty, string.Empty });



            // Rebuilds the preview on every change of the short name, for example "[AB]" followed
            // by the leader name.
            EditListener smallNameListner = (EditWidget theEdit, EditEvent theEvent, object theParam) =>
            {
                if (theEvent == EditEvent.Changed)
                {
                    string leaderName = session.playerData.description.name;

                    // Example: a 30-character name is longer than 25, so it becomes its first 22
                    // characters plus "...", which is 25 characters in total.
                    if (leaderName.Length > _nameLengthLimit)
                    {
                        leaderName = leaderName.Substring(0, 22);
                        leaderName += "...";
                    }

                    _liderName.Format(new object[] {
                        string.Format("[{0}]", _smallName.Text),
                        leaderName});
                }

                return true;
            };

            // Only the short-name field drives the preview. Changes to the full name do not update
            // it.
            _smallName.Listener += smallNameListner;


            // Both maximum lengths come from the session's base coefficients, the same values that
            // appear in the validation error message.
            _fullName.LengthLimit = session.baseCoefficients.clan_fullNameSymbolsMaxCount;
            _smallName.LengthLimit = session.baseCoefficients.clan_shortNameSymbolsMaxCount;

            // The same filter serves both fields. checkChar is called with false here, while the
            // message-of-the-day form calls it with true.
            EditCheckSymbol CheckSymbol = (EditWidget theEdit, char symbol) =>
            {
                if (!SharedTypes.CheckClanSymbols.checkChar(symbol, false))
                    return false;
                return true;
            };

            _fullName.CheckSymbol = CheckSymbol;
            _smallName.CheckSymbol = CheckSymbol;

            // Calls the listener by hand so the preview is filled at once, before the player types
            // anything.
            smallNameListner(_smallName, EditEvent.Changed, null);
        }

        
        public override void OnButtonEvent(ButtonWidget theButton, ButtonEvent theEvent, object theParam)
        {
            base.OnButtonEvent(theButton, theEvent, theParam);
            Logic.LogicSession session = GameCore.getSession();

            

            if (theEvent == ButtonEvent.Click)
            {
                if (theButton == _closeBtn)
                {
                    close();
                }
                else if (theButton == _actionBtn)
                {
                    // Without a callback the action button does nothing and the form stays open.
                    if (_action != null)
                    {
                        string fullName = _fullName.Text.Trim();                        
                        string smallName = _smallName.Text.Trim();

                        // Writes the trimmed text back, so the player sees exactly what was
                        // validated.
                        _fullName.Text = fullName;
                        _smallName.Text = smallName;

                        

                        // The third argument tells the check whether this is a new clan (true) or
                        // a rename (false).
                        if (CheckClanSymbols.checkClanNames(fullName, smallName, _iEditMode == EditMode.New))
                        {
                            if (_iEditMode == EditMode.Edit)
                            {
                                // Example: the form opened with "Alpha" and "AB", and the player
                                // changes only the short name to "XY". The callback then receives
                                // ("", "XY").
                                fullName = fullName == _fullNameParam ? string.Empty : fullName;
                                smallName = smallName == _smallNameParam ? string.Empty : smallName;
                            }

                            // If neither name changed, no callback is made, but the form still
                            // closes.
                            if (fullName != string.Empty || smallName != string.Empty)
                                _action(fullName, smallName);

                            close();
                        }
                        else
                        {
                            // Passes the full-name and short-name min/max counts as format values
                            // for the error text.
                            showError("CEFT_ErrorMessageL",
                                session.baseCoefficients.clan_fullNameSymbolsMinCount, session.baseCoefficients.clan_fullNameSymbolsMaxCount,
                                session.baseCoefficients.clan_shortNameSymbolsMinCount, session.baseCoefficients.clan_shortNameSymbolsMaxCount);
                        }
                    }
                }
            }
        }


        /// <summary>
        /// Shows an OK-only message box with a fixed title. msg holds the text id followed by its
        /// format values.
        /// </summary>
        protected void showError(params object[] msg)
        {
            InfoMessageForm form = InfoMessageForm.show();
            form.setTitle("CEFT_ErrorMessageTitle");
            form.setText(msg);

            form.init(InfoMessageForm.DialogMode.OkOnly, InfoMessageForm.BackType.Princess,
                (InfoMessageForm.InfoButton btn) =>
                {
                    Debug.LogError("ok");
                    return;
                },
                null);
        }

    }
}
