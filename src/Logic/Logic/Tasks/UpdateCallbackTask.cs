using System;

namespace Logic
{
    /// <summary>
    /// Отложенный вызов через очередь задач сессии: callback выполняется, как только позволяет состояние
    /// сцены (CheckState) и условие (если задано), - например, обновить интерфейс после события сервера,
    /// когда карта приключения уже загружена.
    /// </summary>
    public class UpdateCallbackTask : LogicTask
    {
        public enum CheckState
        {
            /// <summary>В любой сцене, но не во время её загрузки.</summary>
            Any,
            /// <summary>Только на загруженной карте приключения.</summary>
            AdventureOnly
        }

        private readonly CheckState _checkState;
        private readonly Func<bool> _condition;
        private readonly Action _callback;

        public UpdateCallbackTask(Action callback)
            : this(CheckState.Any, null, callback)
        {
        }

        public UpdateCallbackTask(CheckState checkState, Action callback)
            : this(checkState, null, callback)
        {
        }

        public UpdateCallbackTask(CheckState checkState, Func<bool> condition, Action callback)
        {
            _checkState = checkState;
            _condition = condition;
            _callback = callback;
        }

        public override bool canHandle()
        {
            if (!base.canHandle())
            {
                return false;
            }

            LogicSession session = GameCore.getSession();
            if (session == null)
            {
                return false;
            }
            switch (_checkState)
            {
                case CheckState.AdventureOnly:
                    if (!AdventureTask.canHandle_AdventureTask())
                    {
                        return false;
                    }
                    break;
                default:
                    if (session.sceneState == SceneState.Loading)
                    {
                        return false;
                    }
                    break;
            }
            return _condition == null || _condition();
        }

        public override bool handleTask()
        {
            if (base.handleTask())
            {
                return true;
            }
            if (_callback != null)
            {
                _callback();
            }
            return true;
        }
    }
}
