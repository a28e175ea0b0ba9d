/*
 * A LogicTask built from two optional delegates: a readiness check that is added to the base
 * check, and an action run when the task is handled.
 */
using System;

namespace Logic
{
    /// <summary>Задача из двух делегатов: когда canHandle() вернёт true, выполняется action (один раз).</summary>
    public class CustomTask : LogicTask
    {
        private readonly Func<bool> _canHandle;
        private readonly Action _action;

        public CustomTask(Func<bool> canHandle, Action action)
        {
            _canHandle = canHandle;
            _action = action;
        }

        public override bool canHandle()
        {
            // The base check comes first; a null predicate means the task is ready whenever the
            // base allows it.
            return base.canHandle() && (_canHandle == null || _canHandle());
        }

        public override bool handleTask()
        {
            if (base.handleTask())
            {
                return true;
            }
            if (_action != null)
            {
                _action();
            }
            // True is returned even when the action is null.
            return true;
        }
    }
}
