namespace Gui
{
    /// <summary> Стратегия подсвечивания, работающая путем переключения между выделенным и невыделенным состоянием. </summary>
    public abstract class ToggleBlinkStrategy : BlinkStrategy
    {
        private bool _highlighted;
        /// <summary>
        /// Time since the last toggle, in seconds.
        /// </summary>
        private float _timer;

        /// <summary> Период переключения между состояниями [c]. </summary>
        public float period = 0.3f;

        protected ToggleBlinkStrategy() { }
        /// <summary> Выделяет эффект. </summary>
        protected abstract void highlightImpl();
        /// <summary> Снимает выделение с эффекта. </summary>
        protected abstract void nohighlightImpl();

        /// <summary>
        /// Resetting the timer makes the first toggle come a full period after start.
        /// </summary>
        protected override void startImpl()
        {
            _timer = 0;
        }

        /// <summary>
        /// The blink always ends in the unhighlighted state, whatever phase it stopped in.
        /// </summary>
        protected override void stopImpl()
        {
            if (_highlighted)
                toggle();
        }

        public override void update(float delta)
        {
            // _started belongs to the base strategy. Updates before start or after stop are
            // ignored.
            if (!_started) return;

            _timer += delta;
            // The timer is reset to 0 rather than reduced by period, so any overshoot is dropped.
            // At most one toggle happens per update. Example: period 0.3 and delta 0.1 toggle on
            // every third update.
            if (_timer >= period)
            {
                toggle();
                _timer = 0;
            }
        }

        /// <summary> Переключает состояние на противоположное. </summary>
        protected void toggle()
        {
            // The old state is captured first, so the result is always the inverse of the state
            // before the call. This holds even if an override of toggleImpl calls highlight() or
            // nohighlight().
            var temp = _highlighted;
            toggleImpl();
            _highlighted = !temp;
        }

        /// <summary> Переключает состояние на противоположное. </summary>
        protected virtual void toggleImpl()
        {
            if (_highlighted) nohighlightImpl();
            else highlightImpl();
        }

        /// <summary> Подсвечивает эффект. </summary>
        protected void highlight()
        {
            highlightImpl();
            _highlighted = true;
        }

        /// <summary> Убирает подсветку эффекта. </summary>
        protected void nohighlight()
        {
            nohighlightImpl();
            _highlighted = false;
        }
    }
}
