using System;

namespace Gui
{
    /// <summary>
    /// Стратегия подсвечивания виджета (IBlinker): start/stop включают и выключают подсвечивание, update ведёт его
    /// по времени. onStarting вызывается перед запуском, onStopped - после остановки (виджеты фиксируют в них своё
    /// визуальное состояние).
    /// </summary>
    public abstract class BlinkStrategy
    {
        /// <summary> Подсвечивание запущено. </summary>
        protected bool _started;

        /// <summary> Вызывается перед запуском подсвечивания. </summary>
        public Action onStarting;
        /// <summary> Вызывается после остановки подсвечивания. </summary>
        public Action onStopped;

        protected BlinkStrategy() { }

        /// <summary> Запускает эффект. </summary>
        protected abstract void startImpl();
        /// <summary> Останавливает эффект. </summary>
        protected abstract void stopImpl();
        /// <summary> Обновляет эффект, delta - прошедшее время [c]. </summary>
        public abstract void update(float delta);

        /// <summary> Запускает подсвечивание (повторный запуск ничего не делает). </summary>
        public void start()
        {
            if (_started)
            {
                return;
            }
            if (onStarting != null)
            {
                onStarting();
            }
            _started = true;
            startImpl();
        }

        /// <summary> Останавливает подсвечивание (если оно не запущено, ничего не делает). </summary>
        public void stop()
        {
            if (!_started)
            {
                return;
            }
            stopImpl();
            _started = false;
            if (onStopped != null)
            {
                onStopped();
            }
        }
    }
}
