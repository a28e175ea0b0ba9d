using UnityEngine;

namespace Gui
{
	/// <summary>
	/// The script on the root object of a controller prefab that a ControllerWidget shows in its render texture.
	/// It tells the widget when it starts, stops or changes (Listener) and asks the widget to do what only the widget
	/// can do, such as releasing the controller (Command, the widget sets theResult).
	/// </summary>
	public class Controller : MonoBehaviour
	{
		public delegate void ControllerEventListener(Controller theComponent, ControllerEvent theEvent);
		public delegate void ControllerCommandListener(Controller theComponent, ControllerEvent theEvent, ref bool theResult);

		private static readonly Common.Logger.Logger _Log = Common.Logger.Logger.get(typeof(Controller));

		public event ControllerEventListener Listener;
		public event ControllerCommandListener Command;

		private bool mRun = false;

		public bool IsRunning
		{
			get { return mRun; }
		}

		/// <summary>Starts the controller; false when it already runs.</summary>
		public virtual bool StartController()
		{
			if (mRun)
			{
				_Log.Warn("Controller.StartController(): '{0}' already runs", new object[] { name });
				return false;
			}
			mRun = true;
			SendEvent(ControllerEvent.Start);
			return true;
		}

		/// <summary>Stops the controller; false when it does not run.</summary>
		public virtual bool StopController()
		{
			if (!mRun)
			{
				return false;
			}
			mRun = false;
			SendEvent(ControllerEvent.Stop);
			return true;
		}

		/// <summary>Tells the widget that the state of the controller changed.</summary>
		public void NotifyChanged()
		{
			SendEvent(ControllerEvent.Changed);
		}

		/// <summary>Asks the widget to release the controller (its camera, texture and this object).</summary>
		public bool ReleaseController()
		{
			return SendCommand(ControllerEvent.Release);
		}

		protected void SendEvent(ControllerEvent theEvent)
		{
			if (Listener != null)
			{
				Listener(this, theEvent);
			}
		}

		protected bool SendCommand(ControllerEvent theEvent)
		{
			bool aResult = false;
			if (Command != null)
			{
				Command(this, theEvent, ref aResult);
			}
			return aResult;
		}

		protected virtual void OnDestroy()
		{
			if (mRun)
			{
				StopController();
			}
			SendEvent(ControllerEvent.Release);
		}
	}
}
