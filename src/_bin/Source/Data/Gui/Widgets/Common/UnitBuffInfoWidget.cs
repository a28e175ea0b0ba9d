/*
 * Shows one ability effect on a unit: the ability icon on a background button, a rounds-left
 * counter and a tooltip built from an ability template. setAffectedAbility takes the remaining
 * rounds from the effect and passes them to setAbility. setAbility hides the widget when the
 * ability is null.
 */
using Common;


using Logic;


using Battle;



using Battle1;



using RPG;



namespace Gui

{
	public class UnitBuffInfoWidget : CustomWidget

	{

		private static Common.Logger.Logger _log = Common.Logger.Logger.get(typeof(UnitBuffInfoWidget));

		// public constant for UnitBuffInfoWidget

		public new const string TypeName = "unitBuffInfoWidget";



		#region Окна

		#region Фиеьды



		[BindWidgetAttribute("btnBackground")] protected Gui.ButtonWidget _btnBackground= null;



		[BindWidgetAttribute("txtRoundsLeft")] protected Gui.RichTextWidget _txtRoundsLeftText = null;

		#endregion

		#endregion



		#region Конструкторы

		public UnitBuffInfoWidget()

		{

			if ( GetType() == typeof( UnitBuffInfoWidget ) ) Reset();

		}

		#endregion

		#region Публичные методы



		#region Устанавливает AffectedAbility.

		/// <summary>

		/// Устанавливает AffectedAbility.

		/// </summary>

		/// <param name="be">EffectBase.</param>
		public void setAffectedAbility(BaseEffect be)

		{

			// be must not be null. Its remaining count sets both the tooltip context and the
			// counter text.
			int remainTime = be.remain;

			setAbility(be.ability, remainTime);

			if (_txtRoundsLeftText != null)

			{

			// Values of 1 or less show empty text, so the counter appears only from 2 upward.
			// Example: remain 3 shows "3", remain 1 shows nothing.
			if (remainTime <= 1)

					_txtRoundsLeftText.Format(string.Empty);

				else

					_txtRoundsLeftText.Format(remainTime);

			}

		}

		#endregion



		/// <summary>

		/// Устанавливает способность.

		/// </summary>

		/// <param name="ability">Способность.</param>

		/// <param name="remainTime">Оставшееся время.</param>

		public void setAbility(AbilityBase ability, int remainTime)

		{

			// For a null ability the widget is hidden and the button keeps its previous icon and
			// tooltip.
			Visible = !(null == ability);



			if (_btnBackground != null && ability != null)

			{

				_btnBackground.ImageId = ability.iconPath;



				// The context carries the ability and the remaining time for the tooltip's
				// placeholders. The tooltip uses the DigitsFormat wrapper's resolver, which is
				// built around this context's resolver.
				AbilityButtonContext context = new AbilityButtonContext();

				context.ability = ability;

				context.remainTime = remainTime;



				_btnBackground.ToolTip.TextId = UnitFullInfoForm.abilityBuffTemplate;

				DigitsFormat resolver = new Common.DigitsFormat(context.OnContextParam);

				_btnBackground.ToolTip.Context = resolver.OnContextParam;

			}



		}



		#endregion



		#region Перекрытые методы



		#region Базовые



		public override string GetTypeName() { return TypeName; }



		#endregion







		#endregion

	} //UnitBuffInfoWidget

}
