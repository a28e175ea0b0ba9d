/*
 * Shows a purchase notice for one item in the shared award dialog, translating the title and text
 * and deriving the icon path from the item's icon file name. The task waits while an award dialog
 * is already open. It then opens its own dialog and stays alive until the dialog's onClose removes
 * it.
 */
using UnityEngine;
using System;
using Common;
using Gui;

namespace Logic
{
    class ItemPurchasedMessageTask : AdventureTask
    {
        private static Common.Logger.Logger _log = Common.Logger.Logger.@get ( typeof ( ItemPurchasedMessageTask ) );

        private string _title;
        private string _text;
        private Loot.ItemDesc _item;

        /// <summary>
        /// Static, so all instances of this task type share one executing flag.
        /// </summary>
        protected static bool _isExecuting
        {
            get;
            set;
        }

        public override bool isExecuting {
            get { return _isExecuting; }
            set { _isExecuting = value; }
        }
        public ItemPurchasedMessageTask ( string title, string text, Loot.ItemDesc item )
        {
            _title = title;
            _text = text;
            _item = item;
        }
        public override bool canHandle ()
        {
            if ( !base.canHandle () )
                return false;

            // Waits so that this notice does not replace an award dialog already on screen.
            if ( Gui.AwardDialog.Active () )
                return false;

            return true;
        }

        private static readonly string _ImagesFolder = "textures/";

        public override bool handleTask ()
        {
            if ( base.handleTask () )
                return true;

            LogicSession logic = GameCore.getSession ();
            // A missing session or item ends the task without showing anything.
            if ( (null == logic) )
                return true;

            if ( (null == _item) )
            {
                _log.Error ( "Item is null." );
                return true;
            }

            // получаем перевод сообщения
            string text = TextManager.Singleton.IsText ( _text ) ? TextManager.Singleton.GetText ( _text ) : _text;
            string title = TextManager.Singleton.IsText ( _title ) ? TextManager.Singleton.GetText ( _title ) : _title;

            // путь к иконке итема
            string icon_path = string.Empty;
            if ( !string.IsNullOrEmpty ( _item.icon ) )
            {
                // The icon name is cut at its first dot and prefixed with the texture folder:
                // "sword.png" gives "textures/sword", and "a.b.png" gives "textures/a". The name
                // must contain a dot, because an IndexOf result of -1 makes Substring throw.
                icon_path = _item.icon.Substring ( 0, _item.icon.IndexOf ( "." ) );
                icon_path = _ImagesFolder + icon_path;
            }

            // показать сообщение
            // без маленькой кнопки, так как всё остальное не работает => (не можем вернуться в игру на момент центрирования замка)
            AwardDialog.Show ( title, text, icon_path, true, false, false, false, onClose );
            // False keeps the task open until onClose.
            return false;
        }
        /// <summary>
        /// колбек кнопки showAwardView
        /// </summary>
        public void onClose ( bool bApply )
        {
            // bApply is ignored; closing the dialog by any button only ends the task.
            removeTask ();
        }
    }
}
