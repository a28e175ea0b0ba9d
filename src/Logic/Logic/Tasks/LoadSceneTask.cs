using System;
using System.Collections;
using UnityEngine;
using Gui;

namespace Logic
{
    /// <summary>
    /// Loads the scene of an adventure location (LocationClient.enterToLocation) or of a battle arena
    /// (BattleClient.initBattle). While it runs the session's scene is Loading (CommonTasks wait) and the task
    /// carries BLOCK_LOAD_SCENE (message boxes wait); it waits itself for the message boxes that are open, and for
    /// the result of a battle that ended to be closed.
    /// It shows the loading screen, switches through the void scene (VoidSceneScript unloads the old scene's
    /// resources), loads the scene and sets the scene's mode and the state Normal once the scene's root object
    /// (Location or Arena) has started, or reports the failure (LogicSession.errorSceneLoading).
    /// </summary>
    public class LoadSceneTask : LogicTask
    {
        private static readonly Common.Logger.Logger _log = Common.Logger.Logger.@get(typeof(LoadSceneTask));

        /// <summary>The empty scene loaded between two scenes (its object has VoidSceneScript).</summary>
        public const string VoidSceneName = "void";

        protected static bool _executing { get; set; }
        public override bool isExecuting { get { return _executing; } set { _executing = value; } }

        private readonly string _sceneName;
        private readonly SceneMode _mode;
        private readonly uint _id;
        private readonly bool _isTutorial;
        private readonly string _gridName;

        /// <summary>The scene to load (location's client name or arena scene).</summary>
        public string sceneName { get { return _sceneName; } }

        /// <summary>Adventure or Battle.</summary>
        public SceneMode mode { get { return _mode; } }

        /// <summary>The location's id (0 for a battle).</summary>
        public uint id { get { return _id; } }

        /// <summary>The arena's grid (battle only).</summary>
        public string gridName { get { return _gridName; } }

        public LoadSceneTask(string sceneName, SceneMode mode, uint id, bool isTutorial)
            : this(sceneName, mode, id, isTutorial, null)
        {
        }

        public LoadSceneTask(string sceneName, SceneMode mode, uint id, bool isTutorial, string gridName)
        {
            _sceneName = sceneName;
            _mode = mode;
            _id = id;
            _isTutorial = isTutorial;
            _gridName = gridName;
        }

        public override bool canHandle()
        {
            if (!base.canHandle())
            {
                return false;
            }
            LogicSession session = GameCore.getSession();
            return session != null && !session.hasExecutingTask(BLOCK_LOAD_SCENE) && !_isBattleResultShown(session);
        }

        /// <summary>A battle that ended keeps its arena until the player has closed its result (BattleResultForm.ExitArena).</summary>
        private static bool _isBattleResultShown(LogicSession session)
        {
            Arena arena = session.arena;
            return arena != null && arena.bl != null && arena.bl.finished && arena.arenaForm != null
                && Manager.Singleton.FindForm(arena.arenaForm) != null;
        }

        public override bool handleTask()
        {
            if (base.handleTask())
            {
                return true;
            }

            LogicSession session = GameCore.getSession();
            if (string.IsNullOrEmpty(_sceneName))
            {
                _log.Error("LoadSceneTask: no scene name (mode {0}, id {1}).", _mode, _id);
                session.errorSceneLoading();
                return true;
            }

            _log.Info("Loading scene \"{0}\" ({1}, id {2})", _sceneName, _mode, _id);
            _flags.Init(BLOCK_LOAD_SCENE, true);
            session.setSceneState(SceneState.Loading);
            // no scene mode until the new scene's root object is there: the session's updates for the map or
            // the arena skip it meanwhile (the scene takes the state when it starts)
            session.setSceneMode(SceneMode.Undefined);
            // the old scene's objects go; a battle leaves the location, so that the server's next
            // enterToLocation loads the map again (it skips the location the session is in)
            session.Clear(_mode != SceneMode.Adventure);
            if (_mode == SceneMode.Battle)
            {
                Arena.loadingArenaGrid = _gridName;
            }

            _showLoadingForm();

            if (GameCore.instance != null)
            {
                GameCore.instance.StartCoroutine(_loadScene());
                return false;
            }

            // no root object to run the steps over frames: load at once
            if (_loadLevel(VoidSceneName) && _loadLevel(_sceneName))
            {
                _finish();
            }
            return true;
        }

        private void _showLoadingForm()
        {
            if (GameCore.loadingForm == null)
            {
                GameCore.loadingForm = Manager.Singleton.ActivateForm(LoadingForm.TypeName) as LoadingForm;
            }
            if (GameCore.loadingForm != null)
            {
                GameCore.loadingForm.StartShow(_sceneName, _isTutorial);
                GameCore.loadingForm.StartProgress(_sceneName, _isTutorial);
            }
        }

        private IEnumerator _loadScene()
        {
            // let the loading screen show
            yield return null;

            if (!_loadLevel(VoidSceneName))
            {
                removeTask();
                yield break;
            }
            // the void scene unloads the old scene's resources
            yield return null;

            if (!_loadLevel(_sceneName))
            {
                removeTask();
                yield break;
            }
            // the scene's objects start
            yield return null;

            _finish();
            removeTask();
        }

        private bool _loadLevel(string name)
        {
            try
            {
                Application.LoadLevel(name);
                return true;
            }
            catch (Exception exc)
            {
                _log.ErrorA("Failed to load scene \"" + name + "\".", exc);
                GameCore.getSession().errorSceneLoading();
                return false;
            }
        }

        /// <summary>The scene is ready when its root object came with it.</summary>
        private bool _isSceneReady()
        {
            if (Application.loadedLevelName != _sceneName)
            {
                return false;
            }
            switch (_mode)
            {
                case SceneMode.Adventure:
                    return Location.instance != null && GameCore.getSession().location == Location.instance;
                case SceneMode.Battle:
                    return UnityEngine.Object.FindObjectOfType(typeof(Arena)) != null;
                default:
                    return true;
            }
        }

        private void _finish()
        {
            LogicSession session = GameCore.getSession();
            if (!_isSceneReady())
            {
                _log.Error("Scene \"{0}\" ({1}) did not load.", _sceneName, _mode);
                session.errorSceneLoading();
                return;
            }
            _log.Info("Scene \"{0}\" loaded", _sceneName);
            session.setSceneMode(_mode);
            session.setSceneState(SceneState.Normal);
        }
    }
}
