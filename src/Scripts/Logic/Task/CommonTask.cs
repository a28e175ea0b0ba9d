namespace Logic
{
    /// <summary>
    /// Задача, которая выполняется в любом режиме сцены (лобби, приключение, бой),
    /// но не во время загрузки сцены.
    /// </summary>
    public abstract class CommonTask : LogicTask
    {
        protected CommonTask()
        {
        }

        public override bool canHandle()
        {
            if (!base.canHandle())
            {
                return false;
            }

            LogicSession session = GameCore.getSession();
            return session != null && session.sceneState != SceneState.Loading;
        }
    }
}
