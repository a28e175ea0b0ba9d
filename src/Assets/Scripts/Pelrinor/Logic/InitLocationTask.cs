using System;
using ZENRAVIA.Server.Location.CastleManager;

using Common;
using Logic;

using Object = UnityEngine.Object;
using Gui;

namespace Logic
{
	/// <summary>
	/// При запуске, когда уже зашли на сервер локации,
	/// после получения от сервера данных о текущей локации,
	/// эта задача инициализирует эту локацию на клиенте
	/// </summary>
	class InitLocationTask : CommonTask
	{
		/// <summary>
		/// Информация о локации с сервера
		/// </summary>
		private AI.RAILocation _location;
		public InitLocationTask(AI.RAILocation location)
		{
			_location = location;
		}

		protected static bool _executing { get; set; }
		public override bool isExecuting { get { return _executing; } set { _executing = value; } }

		public override bool handleTask()
		{
            if (base.handleTask())
            {
                return true;
            }

			// The location is set before launch arguments are processed, and both happen within
			// this single handleTask call.
			GameCore.getSession().setServerLocation(_location);

			GameCore.getInstance().processApplicationLaunchArguments();

			return true;
		}
	}
}
