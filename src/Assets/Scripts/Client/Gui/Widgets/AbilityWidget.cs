using Geom2d;
using Graphics;
using UnityEngine;

namespace Gui
{
    /// <summary>
    /// Класс описывает тип виджета AbilityWidget.
    /// </summary>
    public class AbilityWidget : RichTextWidget, IToolTipOwner
    {
        /// <summary>
        /// Тип виджета.
        /// </summary>
        public const string TypeName = "ability";

        /// <summary>
        /// Состояние виджета.
        /// </summary>
        protected AbilityState mState;

        /// <summary>
        /// Прослушиватель событий.
        /// </summary>
        protected AbilityListener mListener = null;

        /// <summary>
        /// Идентификатор изображения.
        /// </summary>
        protected string mImageId = string.Empty;

        /// <summary>
        /// Изображения.
        /// </summary>
        protected Image mImage = new Image();

        /// <summary>
        /// Идентификатор иконки.
        /// </summary>
        protected string mIconId = string.Empty;

        /// <summary>
        /// Иконка.
        /// </summary>
        protected Image mIcon = new Image();

        /// <summary>
        /// Данные всплывающей подсказки.
        /// </summary>
        protected ToolTipData mTip = new ToolTipData();

        /// <summary>
        /// Анимация замороженной способности.
        /// </summary>
        protected AnimationWidget mFrozenAnimation = null;

        /// <summary>
        /// Анимация нажатой способности.
        /// </summary>
        protected AnimationWidget mPressedAnimation = null;

        /// <summary>
        /// Способность слабо заморожена.
        /// </summary>
        protected bool mWeakFrozen = false;

        /// <summary>
        /// Способность заморожена.
        /// </summary>
        protected bool mFrozen = false;

        /// <summary>
        /// Способность нажата.
        /// </summary>
        protected bool mPressed = false;

        /// <summary>
        /// Found by the name "shot_count" on the first state update and cached afterwards.
        /// </summary>
        protected RichTextWidget _shotCountWidget = null;
        protected int _shotCount;

        public int slotIndex { get; set; }
        /// <summary>
        /// Инициализирует новый экземпляр класса <see cref="AbilityWidget"/>.
        /// </summary>
        public AbilityWidget()
        {
            // Reset runs here only for this exact type. A derived class is left to call it itself.
            if (GetType() == typeof(AbilityWidget)) Reset();
        }

        /// <summary>
        /// Возвращает или задаёт идентификатор изображения.
        /// </summary>
        [BindAttribute("image")]
        public string ImageId
        {
            get { return mImageId; }
            set
            {
                mImageId = value;
                // The image is copied into the existing instance, not shared with the resource
                // manager.
                mImage.Copy(ResourceManager.Singleton.GetImage(mImageId));
                Invalidate();
            }
        }

        /// <summary>
        /// Возвращает или устанавливает количество строк, на которое поделится текстура изображения, из 
        /// которых берется кадры для анимации этого изображения.
        /// </summary>
        [BindAttribute("image_rows")]
        public uint ImageRows
        {
            get { return mImage.Rows; }
            set { mImage.Rows = value; }
        }


        /// <summary>
        /// Возвращает или устанавливает количество колонок, на которое поделится текстура изображения, из 
        /// которых берется кадры для анимации этого изображения.
        /// </summary>
        [BindAttribute("image_cols")]
        public uint ImageCols
        {
            get { return mImage.Cols; }
            set { mImage.Cols = value; }
        }

        /// <summary>
        /// Возвращает или задаёт изображения виджета
        /// </summary>
        public Image Image
        {
            get { return mImage; }
            set
            {
                mImage.Copy(value);
                Invalidate();
            }
        }

        /// <summary>
        /// Возвращает или задаёт иконку.
        /// </summary>
        [BindAttribute("icon")]
        public string IconId
        {
            get { return mIconId; }
            set
            {
                mIconId = value;
                mIcon.Copy(ResourceManager.Singleton.GetImage(mIconId));
                Invalidate();
            }
        }

        /// <summary>
        /// Возвращает или устанавливает количество строк, на которое поделится текстура иконки, из 
        /// которых берется кадры для анимации этой иконки.
        /// </summary>
        [BindAttribute("icon_rows")]
        public uint IconRows
        {
            get { return mIcon.Rows; }
            set { mIcon.Rows = value; }
        }


        /// <summary>
        /// Возвращает или устанавливает количество колонок, на которое поделится текстура иконки, из 
        /// которых берется кадры для анимации этой иконки.
        /// </summary>
        [BindAttribute("icon_cols")]
        public uint IconCols
        {
            get { return mIcon.Cols; }
            set { mIcon.Cols = value; }
        }

        /// <summary>
        /// Возвращает или задаёт иконку виджета
        /// </summary>
        public Image Icon
        {
            get { return mIcon; }
            set
            {
                mIcon.Copy(value);
                Invalidate();
            }
        }

        /// <summary>
        /// Возвращает или задаёть идентификатор всплывающей подсказки.
        /// </summary>
        [BindAttribute("tooltip")]
        public string TooltipId
        {
            get { return mTip.TextId; }
            set { mTip.TextId = value; }
        }

        /// <summary>
        /// Возвращает данные всплывающей подсказки.
        /// </summary>
        public ToolTipData ToolTip
        {
            get { return mTip; }
        }

        /// <summary>
        /// Возвращает или задает прослушиватель событий.
        /// <see cref="AbilityEvent"/>
        /// <see cref="AbilityListener"/>
        /// </summary>
        public AbilityListener Listener
        {
            get { return mListener; }
            set { mListener = value; }
        }

        /// <summary>
        /// Возвращает или устанавливает значение указывающее на то что, способность слабо заморожена.
        /// </summary>
        public bool WeakFrozen
        {
            get { return mWeakFrozen; }
            set
            {
                if (mWeakFrozen != value)
                {
                    mWeakFrozen = value;
                    Invalidate();
                }
            }
        }

        /// <summary>
        /// Возвращает или устанавливает значение указывающее на то что, способность заморожена.
        /// </summary>
        public bool Frozen
        {
            get { return mFrozen; }
            set
            {
                if (mFrozen != value)
                {
                    mFrozen = value;
                    Invalidate();
                }
            }
        }

        /// <summary>
        /// Возвращает или устанавливает значение указывающее на то, что способность нажата.
        /// </summary>
        public bool Pressed
        {
            get { return mPressed; }
            set
            {
                if (mPressed != value)
                {
                    mPressed = value;
                    Invalidate();
                }
            }
        }

        /// <summary>
        /// Возвращает или задает значение степени заморозки(прогрессбара).
        /// </summary>
        public float FrozenValue
        {
            get
            {
                return mFrozenAnimation != null ? mFrozenAnimation.Value : 0.0f;
            }
            // Values above 1 are cut to 1, and lower values pass unchanged. The write is dropped
            // while the "frozen" animation has not yet been found, which happens on the first
            // OnUpdateState.
            set
            {
                if (mFrozenAnimation != null)
                {
                    float v = value;
                    if (v > 1.0f)
                    {
                        v = 1.0f;
                    }
                    mFrozenAnimation.Value = v;
                }
            }
        }
        
        public int ShotCount
        {
            get { return _shotCount; }
            set
            {
                if(_shotCount != value)
                {
                    _shotCount = value;
                    Invalidate();
                }
            }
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
            // Copies the image and the icon but not their ids. The shot-count child is copied only
            // when both widgets have already found one.
            base.Copy(theWidget);
            AbilityWidget src = theWidget as AbilityWidget;
            if (src != null)
            {
                mImage.Copy(src.Image);
                mIcon.Copy(src.Icon);
                if (_shotCountWidget != null && src._shotCountWidget != null)
                    _shotCountWidget.Copy(src._shotCountWidget); 
            }
            return this;
        }

        /// <summary>
        /// Сбрасывает параметры виджета.
        /// </summary>
        public override void Reset()
        {
            // Own fields are cleared before base.Reset runs.
            mImageId = string.Empty;
            mImage.Reset();

            mIconId = string.Empty;
            mIcon.Reset();

            TextHorzAlign = HorzAlign.center;
            TextVertAlign = VertAlign.center;

            mState = AbilityState.Normal;
            mListener = null;

            mFrozen = false;
            mPressed = false;

            base.Reset();
        }

        /// <summary>
        /// Создает экземпляр виджета.
        /// </summary>
        /// <returns>Экземпляр виджета.</returns>
        public override Widget Clone()
        {
            return new AbilityWidget().Copy(this);
        }

        /// <summary>
        /// Обновляет внутреннее состояние виджета.
        /// </summary>
        public override void OnUpdateState()
        {
            base.OnUpdateState();

            AbilityState state = GetState();

            // The 2-pixel text shift is applied on entering Pressed and removed on leaving it.
            // Both checks compare against the previous mState, so the shift is never applied
            // twice. mState must be updated only after both checks.
            if (state == AbilityState.Pressed && mState != AbilityState.Pressed)
            {
                Geom2d.RectIndent ind = TextIndent;
                ind.Left += 2;
                ind.Top += 2;
                TextIndent = ind;
            }

            if (state != AbilityState.Pressed && mState == AbilityState.Pressed)
            {
                Geom2d.RectIndent ind = TextIndent;
                ind.Left -= 2;
                ind.Top -= 2;
                TextIndent = ind;
            }

            mState = state;

            // Child animations are looked up by name until found, then cached.
            if (mFrozenAnimation == null)
            {
                mFrozenAnimation = FindWidget("frozen") as AnimationWidget;
            }

            if (mPressedAnimation == null)
            {
                mPressedAnimation = FindWidget("pressed") as AnimationWidget;
            }

            switch (mState)
            {
                case AbilityState.Pressed:
                    if (mPressedAnimation != null && !mPressedAnimation.Visible)
                    {
                        mPressedAnimation.Visible = true;
                        mPressedAnimation.Start();
                    }

                    if (mFrozenAnimation != null && mFrozenAnimation.Visible)
                    {
                        mFrozenAnimation.Visible = false;
                    }
                    break;
                case AbilityState.Frozen:
                    if (mPressedAnimation != null && mPressedAnimation.Visible)
                    {
                        mPressedAnimation.Visible = false;
                        mPressedAnimation.Stop();
                    }

                    if (mFrozenAnimation != null && !mFrozenAnimation.Visible)
                    {
                        mFrozenAnimation.Visible = true;
                    }

                    break;
                default:
                    if (mPressedAnimation != null && mPressedAnimation.Visible)
                    {
                        mPressedAnimation.Visible = false;
                        mPressedAnimation.Stop();
                    }

                    if (mFrozenAnimation != null && mFrozenAnimation.Visible)
                    {
                        mFrozenAnimation.Visible = false;
                    }

                    break;
            }
            if (_shotCountWidget == null)
                _shotCountWidget = FindWidget("shot_count") as RichTextWidget;
            // int.MaxValue means "no count" and shows empty text.
            if (_shotCount == int.MaxValue)
                _shotCountWidget.Format(string.Empty);
            else
                _shotCountWidget.Format(_shotCount);
        }

        /// <summary>
        /// Обновляет внутреннее состояние виджета в данной цепочки.
        /// </summary>
        /// <param name="theDelta">Дельта времени <see cref="Time"/></param>
        public override void OnUpdate(float theDelta)
        {
            base.OnUpdate(theDelta);

            // DownTick is sent every frame for as long as the state stays Pressed. Disable, Frozen
            // and WeakFrozen rank above Pressed, so they stop it even while mPressed is set.
            if (mState == AbilityState.Pressed && mListener != null)
            {
                mListener(this, AbilityEvent.DownTick, theDelta);
            }
        }

        /// <summary>
        /// Обновляет данные препроцесса отрисовки.
        /// </summary>
        public override void OnUpdateSequence()
        {
            if (mIcon.IsValid)
            {
                // The icon is pushed to the sequence before the image. Both use the frame that
                // matches the current state.
                Graphics.Sequencer.PushImage(mSequence, WorldRect, mIcon, GetIconStateRect(mState));
            }

            if (mImage.IsValid)
            {
                Graphics.Sequencer.PushImage(mSequence, WorldRect, mImage, GetStateRect(mState));
            }

            base.OnUpdateSequence();
        }

        /// <summary>
        /// Вызывается при движении курсора в зоне виджета.
        /// </summary>
        /// <param name="thePos">Позиция курсора.</param>
        public override void MouseMove(Vector thePos)
        {
            base.MouseMove(thePos);
            if (mListener != null)
            {
                mListener(this, AbilityEvent.MouseMove, thePos);
            }
        }

        /// <summary>
        /// Вызывается при перемещения курсора в зоне виджета с нажатой кнопкой мыши.
        /// </summary>
        /// <param name="thePos">Позиция курсора.</param>
        public override void MouseDrag(Vector thePos)
        {
            base.MouseDrag(thePos);
            if (mListener != null)
            {
                mListener(this, AbilityEvent.MouseDrag, thePos);
            }
        }

        /// <summary>
        /// Вызывается при входе в зону виджета.
        /// </summary>
        public override void MouseEnter()
        {
            base.MouseEnter();
            Invalidate();
            if (mListener != null)
            {
                mListener(this, AbilityEvent.MouseEnter, null);
            }
        }

        /// <summary>
        /// Вызывается при покидании зоны виджета.
        /// </summary>
        public override void MouseLeave()
        {
            base.MouseLeave();
            Invalidate();
            if (mListener != null)
            {
                mListener(this, AbilityEvent.MouseLeave, null);
            }
        }

        /// <summary>
        /// Вызывается при нажатие кнопки мыши в зоне виджета.
        /// </summary>
        /// <param name="theKey">Нажатая клавиша мыши.</param>
        /// <param name="thePos">Позиция курсора.</param>
        public override void MouseButtonDown(KeyCode theKey, Vector thePos)
        {
            base.MouseButtonDown(theKey, thePos);
            Invalidate();
            // MouseDown is reported only while the widget is enabled in the world.
            if (mWorldEnabled && mListener != null)
            {
                mListener(this, AbilityEvent.MouseDown, thePos);
            }
        }

        /// <summary>
        /// Вызывается при отпускании кнопки мыши в зоне виджета.
        /// </summary>
        /// <param name="theKey">Отпускаемая клавиша мыши.</param>
        /// <param name="thePos">Позиция курсора.</param>
        public override void MouseButtonUp(KeyCode theKey, Vector thePos)
        {
            base.MouseButtonUp(theKey, thePos);
            Invalidate();
            if (!mWorldEnabled) return;

            // A press is registered on release, not on mouse down. It needs the cursor still over
            // the widget, no freeze of either kind, and no press already latched. Press is sent
            // before MouseUp. Pressed then stays set until something clears it.
            if (!mFrozen && !mWeakFrozen && mIsMouseOver && !mPressed)
            {
                Pressed = true;
                if (mListener != null)
                {
                    mListener(this, AbilityEvent.Press, thePos);
                }
            }

            if (mListener != null)
            {
                mListener(this, AbilityEvent.MouseUp, thePos);
            }
        }

        /// <summary>
        /// Вызывается при прокручивания колеса мыши в зоне виджета.
        /// </summary>
        /// <param name="theValue">Дельта вращения колесика.</param>
        public override void MouseWheel(float theValue)
        {
            base.MouseWheel(theValue);
            if (mListener != null)
            {
                mListener(this, AbilityEvent.MouseWheel, theValue);
            }
        }

        /// <summary>
        /// Вычисляет текущее состояние виджета.
        /// </summary>
        /// <returns>Текущее состояние виджета.</returns>
        protected AbilityState GetState()
        {
            // Priority order: Disable, then Frozen, WeakFrozen, Pressed, Active, Normal. A latched
            // mPressed counts as Pressed even with the mouse away.
            if (!mWorldEnabled)
            {
                return AbilityState.Disable;
            }

            if (mFrozen)
            {
                return AbilityState.Frozen;
            }

            if (mWeakFrozen)
            {
                return AbilityState.WeakFrozen;
            }

            if ((mIsMouseDown && mIsMouseOver) || mPressed)
            {
                return AbilityState.Pressed;
            }

            if (mIsMouseOver)
            {
                return AbilityState.Active;
            }

            return AbilityState.Normal;
        }

        /// <summary>
        /// Возвращает область кадра в изображении соответствующего переданному состоянию.
        /// </summary>
        /// <param name="theState">Состояние кнопки.</param>
        /// <returns>Область кадра в изображении.</returns>
        private Geom2d.Rect GetStateRect(AbilityState theState)
        {
            // The numeric state value is used as the frame index. A zero-sized frame falls back to
            // frame 0, so an image with fewer frames than states still draws.
            var frame = mImage.GetFrameRect((uint)theState);
            if (frame.Width == 0 || frame.Height == 0)
            {
                return mImage.GetFrameRect(0);
            }

            return frame;
        }

        /// <summary>
        /// Возвращает область кадра в иконке соответствующего переданному состоянию.
        /// </summary>
        /// <param name="theState">Состояние кнопки.</param>
        /// <returns>Область кадра в иконке.</returns>
        private Geom2d.Rect GetIconStateRect(AbilityState theState)
        {
            Geom2d.Rect rect = mIcon.GetFrameRect((uint)theState);

            if (rect.IsEmpty)
            {
                return mIcon.GetFrameRect(0);
            }

            return rect;
        }

        bool IToolTipOwner.IsMouseOver { get { return IsMouseOver; } }
    }
}
