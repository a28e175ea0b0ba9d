using System;

namespace Logic
{
    /// <summary>
    /// Задача очереди LogicSession. Каждый кадр сессия спрашивает canHandle(); если можно, вызывает handleTask().
    /// handleTask() == true - задача выполнена и удаляется (removeTask); false - задача продолжается
    /// (обычно ждёт ответа игрока или сервера) и сама вызовет removeTask(), когда закончит.
    /// Наследники переопределяют canHandle/handleTask, начиная с вызова базовых:
    /// "if (base.handleTask()) return true;".
    /// </summary>
    public abstract class LogicTask
    {
        /// <summary>Пока задача с этим флагом выполняется, смену сцены и другие такие задачи нужно отложить.</summary>
        public const uint BLOCK_LOAD_SCENE = 1U << 0;

        /// <summary>Флаги выполняющейся задачи (см. LogicSession.hasExecutingTask).</summary>
        protected CFlags _flags = new CFlags();

        private bool _isExecuting;
        private bool _started;
        private bool _removed;
        private Action<LogicTask> _removingCallback;

        protected LogicTask()
        {
        }

        /// <summary>
        /// Выполняется ли задача сейчас. Наследники могут хранить признак в статическом поле,
        /// тогда одновременно выполняется только одна задача этого типа.
        /// </summary>
        public virtual bool isExecuting
        {
            get { return _isExecuting; }
            set { _isExecuting = value; }
        }

        /// <summary>Задача удалена (выполнена или отменена) и больше не обрабатывается.</summary>
        public bool isRemoving
        {
            get { return _removed; }
        }

        public bool hasFlags(uint flags)
        {
            return _flags.Is(flags);
        }

        /// <summary>Кого известить, когда задача удаляется (очередь сессии).</summary>
        public void setRemovingCallback(Action<LogicTask> callback)
        {
            _removingCallback = callback;
        }

        /// <summary>Можно ли обработать задачу сейчас: она не удалена и ещё (или уже не) выполняется.</summary>
        public virtual bool canHandle()
        {
            return !_removed && !isExecuting;
        }

        /// <summary>
        /// Начинает выполнение. true - делать нечего (задача уже удалена), её надо убрать из очереди;
        /// false - задача отмечена выполняющейся, наследник делает свою работу.
        /// </summary>
        public virtual bool handleTask()
        {
            if (_removed)
            {
                return true;
            }
            _started = true;
            isExecuting = true;
            return false;
        }

        /// <summary>Завершает задачу: снимает признак выполнения и флаги и убирает её из очереди (один раз).</summary>
        public virtual void removeTask()
        {
            if (_removed)
            {
                return;
            }
            _removed = true;
            if (_started)
            {
                isExecuting = false;
            }
            _flags.Clear();

            if (_removingCallback != null)
            {
                _removingCallback(this);
            }
        }
    }
}
