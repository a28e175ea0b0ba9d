/*
 * Lets the player split a stack of runes between a runebook slot and a quick slot using a drum
 * control. show() stores the two slots and a result callback, then calls _init. _init works out
 * the total and the starting split, hooks the drum listener and fills the title from whichever
 * slot is the book rune. Drum changes move the split within 0 to iMaxValue. The okBuy button hands
 * the form to the callback, so it can read iCurrentValue, and then closes.
 */
namespace Gui
{
    using System;
    using Graphics;
    using Common;
    using RPG;using Common.Logger;

	/// <summary>Window for moving runes between slots with a drum selector.</summary>
	public class MovingRunesForm : Form
    {
		#region CLASS CONSTANTS

		/// <summary>Type of form.</summary>
		public const string TypeName = "MovingRunesForm";

		#endregion

		#region CLASS ATTRIBUTES

		[BindWidgetAttribute("movingScroll")]
		protected DrumWidget _movingScroll;

		[BindWidgetAttribute("left")]
		protected RichTextWidget _left;

		[BindWidgetAttribute("right")]
		protected RichTextWidget _right;

		[BindWidgetAttribute("globalCloseBtn")]
		protected ButtonWidget _closeBtn;

		[BindWidgetAttribute("titleImage")]
		protected ImageWidget _titleImage;

		[BindWidgetAttribute("titleText")]
		protected RichTextWidget _titleText;

		[BindWidgetAttribute("titleContent")]
		protected RichTextWidget _titleContent;

		[BindWidgetAttribute("okBuy")]
		protected ButtonWidget _okBuy;

		#endregion

		protected RunebookWidget.IRuneItem _source;
		protected RunebookWidget.IRuneItem _destination;

		/// <summary>
		/// Invoked only from okBuy, never from the close button.
		/// </summary>
		protected Action<MovingRunesForm> _actionResult;

		/// <summary>
		/// Total runes that can be distributed; iCurrentValue is the amount on the right-hand side
		/// and the left side shows the rest.
		/// </summary>
		public int iMaxValue
		{
			get;
			protected set;

		}

		public int iCurrentValue
		{
			get;
			protected set;
		}

		#region CTOR

		/// <summary>
		/// Reset runs only for an exact MovingRunesForm, not for a subclass.
		/// </summary>
		public MovingRunesForm()
		{
			if (GetType() == typeof(MovingRunesForm))
			{
				// сброс состояние окна
				Reset();
			}
		}

		#endregion

        private static readonly Logger _Log = Logger.@get(typeof(AdventurePanel));
		#region CLASS METHODS

		/// <summary> Показ окна. </summary>
		/// <returns>Вернет объект окна (null - если произошла ошибка)</returns>
		public static MovingRunesForm show(RunebookWidget.IRuneItem src, RunebookWidget.IRuneItem dest, Action<MovingRunesForm> actionResult)
		{
			// Fields are filled only when activation returns this form type; otherwise null is
			// returned and nothing is initialised.
			var result = Manager.Singleton.ActivateForm(TypeName, true) as MovingRunesForm;
			
			if (result != null)
			{
				result._source = src;
				result._destination = dest;
				result._actionResult = actionResult;
				result._init();
			}

			return result;
		}

		/// <summary>Закрытие окна.</summary>
		public void close() 
        {
			Manager.Singleton.DeactivateForm(GetTypeName());
		}

		#endregion

		#region OVERRIDED FORM METHODS

		public override string GetTypeName() { return TypeName; }

		public override void OnButtonEvent(ButtonWidget theButton, ButtonEvent theEvent, object theParam)
		{
			base.OnButtonEvent(theButton, theEvent, theParam);

			if (theEvent == ButtonEvent.Click)
			{
				if (theButton == _closeBtn)
				{
					close();
				}
				else if (theButton == _okBuy && _actionResult != null)
				{
					_actionResult(this);
					close();
				}
			}
		}

		protected void _init()
		{
            // The values have to be set first, because _updateValue below formats labels from
            // iCurrentValue and iMaxValue.
            _initValues();
			_movingScroll.Listener += this.ScrollBarListener;


            _updateValue(iCurrentValue);

            // The title comes from the book-side rune: the destination when it is the book,
            // otherwise the source.
            RunebookWidget.IRuneItem normalRune = (_destination.RuneType == RunebookWidget.RuneTypes.RT_BOOK) ? _destination : _source;
            var riw = normalRune as RuneItemWidget;
			
			if (riw != null && riw.ItemDesc != null)
			{
				Runes.Rune rid = riw.Rune;
				// Drops the file extension and adds a prefix, so "fire.png" becomes the image id
				// "textures/fire".
				_titleImage.ImageId = "textures/" + rid.runeBookImageName.Substring(0, rid.runeBookImageName.LastIndexOf("."));
				_titleText.Format(new object[] { riw.ItemDesc.name });
				_titleContent.Format(new object[] { riw.ItemDesc.textDescription });
				
				// Tooltip parameters in the description text are resolved against this rune's item
				// description and rune.
				_titleContent.Context = (string key, ref string value, ref bool result) => { Common.ItemTooltipHelper.OnContextParam(riw.ItemDesc, null, null, riw.Rune, key, ref value, ref result); };
			}
		}

		public void ScrollBarListener(DrumWidget theWidget, DrumEvent theEvent, object theParam)
		{
			if (theEvent == DrumEvent.Change)
			{
				// The drum parameter is a step added to the current value, and the result is
				// clamped to 0 to iMaxValue. For example, current 4, max 7 and step +5 give 9,
				// which is clamped to 7.
				int rawValue = iCurrentValue + (int)theParam;
				
				if (rawValue < 0)
					rawValue = 0;
				else if (rawValue > iMaxValue)
					rawValue = iMaxValue;

				_updateValue(rawValue);
			}

		}

		protected virtual void _updateValue(int iValue)
        {
            iCurrentValue = iValue > 0 ? iValue : 0;

			// With max 7 and current 4, the left label shows 3 and the right label shows 4.
			_left.Format(new object[] { iMaxValue - iCurrentValue });
			_right.Format(new object[] { iCurrentValue });
		}

        protected virtual void _initValues()
		{
            QuickRuneItemWidget qriw = null;
            RuneItemWidget riw = null;

            // Whichever slot is the book is treated as the inventory RuneItemWidget; the other is
            // treated as the QuickRuneItemWidget.
            if (_source.RuneType == RunebookWidget.RuneTypes.RT_BOOK)
            {
                riw = _source as RuneItemWidget;
                qriw = _destination as QuickRuneItemWidget;
            }
            else
            {
                riw = _destination as RuneItemWidget;
                qriw = _source as QuickRuneItemWidget;
            }
   
            var iMax = 0; 
            var iCurrent = 0;
			
            if(qriw.RuneItem != null && riw.InventoryItem != null) 
            {
                // The total is the inventory count, plus the quick slot's count when both hold the
                // same rune id.
                iMax = riw.InventoryItem.count;
                if(qriw.RuneItem.id == riw.InventoryItem.id)
                {
                    iMax += qriw.RuneItem.count;
                    iCurrent = qriw.RuneItem.count;
                }
			}
			else
			{
				_Log.Error("error in values");
			}

            // The starting split is half the total rounded up. For example, iMax 7 gives 3 + 1 =
            // 4, and iMax 6 gives 3.
            iCurrent = iMax >> 1;
            iCurrent += iMax % 2;

			iMaxValue = iMax;
			iCurrentValue = iCurrent;
		}
		#endregion
	}
}
