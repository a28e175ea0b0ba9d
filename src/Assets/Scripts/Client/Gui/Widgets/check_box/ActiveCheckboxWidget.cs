namespace Gui
{
    /// <summary>
    /// Класс описывает тип виджета CheckboxWidget.
    /// </summary>
	public class ActiveCheckboxWidget : CheckboxWidget
	{
        /// <summary>
        /// Тип виджета.
        /// </summary>
        public const string TypeName = "active_checkbox";

        /// <summary>
        /// Not copied by Copy.
        /// </summary>
        protected bool mActive = false;

		/// <summary>
        /// Инициализирует новый экземпляр класса <see cref="ActiveCheckboxWidget"/>.
        /// </summary>
		public ActiveCheckboxWidget()
		{
			if (GetType() == typeof(ActiveCheckboxWidget))
			{
				Reset();
			}
		}

        /// <summary>
        /// Возвращает или задает значение, указывающее, что виджет является активным.
        /// </summary>
		public bool Active
		{
			get { return mActive; }
			set { mActive = value; }
		}

        /// <summary>
        /// Возвращает имя типа виджета.
        /// </summary>
        /// <returns>Имя типа.</returns>
		public override string GetTypeName()
		{
			return TypeName;
		}

        /// <summary>
        /// Копирует поля переданного в параметре виджета в текущий виджет.
        /// </summary>
        /// <param name="theWidget">Исходный виджет.</param>
        /// <returns>Виджет со скопированными свойствами исходного виджета.</returns>
		public override Widget Copy(Widget theWidget)
		{
			base.Copy(theWidget);
			var src = theWidget as ActiveCheckboxWidget;
			if (src != null) { }

			return this;
		}

        /// <summary>
        /// Создает экземпляр виджета.
        /// </summary>
        /// <returns>Экземпляр виджета.</returns>
		public override Widget Clone()
		{
			return new ActiveCheckboxWidget().Copy(this);
		}

        /// <summary>
        /// Обновляет внутреннее состояние виджета.
        /// </summary>
		public override void OnUpdateState()
		{
            base.OnUpdateState();

            if (Active)
            {
                // Active frames are stored 8 frames after the matching normal ones. Example: frame
                // 1 becomes frame 9. If the image lacks that frame, the normal frame is kept.
                uint active = mFrame + 8;

	            if (mImage.HasFrame(active))
	            {
	                mFrame = active;
	            }
	        }
		}
	}
}
