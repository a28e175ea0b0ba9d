/*
 * Slides a widget between its laid-out position and a position offset by -Shift, animated over
 * _fTimerLimit seconds. ActualTranslocate switches between the resting states Showed and Hided by
 * way of Showing or Hiding. It starts a coroutine that advances _fTimer each frame and sets the
 * resting state once the time limit is passed. UpdateAnchorState lays the widget out from its
 * default rect and then offsets the position by an amount that depends on the state and the
 * elapsed time. When sys_key is set, the resting state is read from PlayerPrefs on attach and
 * saved whenever State reaches Showed or Hided.
 */
using System;

using System.Collections.Generic;

using System.Collections;

using Common;

using UnityEngine;



namespace Gui

{

	public class TranslocateWidget : AnchorWidget

	{

		// public constant for TranslocateWidget

		public new const string TypeName = "translocate";



		#region Фиеьды

		protected float _fTimer= 0f;



		[BindAttribute("shift")] protected Geom2d.Vector _shift = Geom2d.Vector.Empty;

		[BindAttribute("state")] protected TranslocateStates _state = TranslocateStates.Showed;



		[BindAttribute("sys_key")] protected string _sysKey = string.Empty;

        [BindAttribute("timer_limit")] protected float _fTimerLimit = 0.4f;



		protected Geom2d.Rect _defaultRect = Geom2d.Rect.Empty;

		protected Geom2d.Rect _updatedRect = Geom2d.Rect.Empty;



		#endregion



		#region Конструкторы

		public TranslocateWidget()

		{

			if (GetType() == typeof( TranslocateWidget ) ) Reset();

		} // TranslocateWidget

		#endregion



		#region Свойства



		/// <summary>
		/// Only resting states are saved, so a change to Showing or Hiding only invalidates.
		/// </summary>
		public TranslocateStates State { get { return _state; } set { if(_state != value) { _state = value; Invalidate(); if(_state == TranslocateStates.Hided || _state == TranslocateStates.Showed) { _updateState(false); } } } }



		public Geom2d.Vector Shift { get { return _shift; } set { if (_shift != value) { _shift = value; Invalidate(); } } }



		/// <summary>
		/// The timer as a fraction of the limit, clamped to 0..1. Example: a timer of 0.2 with a
		/// limit of 0.4 gives 0.5.
		/// </summary>
		public float TimeFactor

		{

			get

			{

				float result = _fTimer / _fTimerLimit;



				if (result < 0.0f)

				{

					result = 0.0f;

				}

				else if (result > 1.0f)

				{

					result = 1.0f;

				}



				return result;

			}

		}

		

		#endregion



		#region Публичные методы

		public void ActualTranslocate()

		{

			switch (State)

			{

				case TranslocateStates.Showing:

				case TranslocateStates.Hiding:

				{

					// Requests made during an animation are ignored, so a second coroutine is not
					// started for them.
					return;

				}



				case TranslocateStates.Hided:

				{

					State = TranslocateStates.Showing;

					

					_fTimer = 0;

									

					break;

				}



				case TranslocateStates.Showed:

				{

					State = TranslocateStates.Hiding;



					_fTimer = 0;



					break;

				}



				default:

				{

					throw new Exception("not valid value");

				}

			}



			GameCore.instance.StartCoroutine(_movementCoroutine());

		}

		#endregion

		#region Приватные методы

		private System.Collections.IEnumerator _movementCoroutine()

		{

			while (true)

			{

				_fTimer = _fTimer + Time.deltaTime;



				// Once the limit is passed, the moving state becomes its resting state. The State
				// setter invalidates and saves that state, and the loop ends.
				if (_fTimer > _fTimerLimit )

				{

					switch (State)

					{

						case TranslocateStates.Hiding:

						{

							State = TranslocateStates.Hided;



							break;

						}



						case TranslocateStates.Showing:

						{

							State = TranslocateStates.Showed;



							break;

						}



						default:

						{

							throw new Exception("not valid value");

						}

					}



					

					break;



				}



				Invalidate();



				yield return null;

			}



			yield return null;



		}



		public override void UpdateAnchorState()

		{

			// Starts from the default rect, so the anchor layout does not include last frame's
			// offset. The anchored rect is then kept in _updatedRect as the base for the shift.
			mRect = _defaultRect;

			base.UpdateAnchorState();



			_updatedRect = mRect;

			_updatePosition();

		}



		protected virtual void _updatePosition()

		{

			// A timer at zero or past the limit is set to the limit, so TimeFactor reads 1 outside
			// an animation.
			if (_fTimer <= 0.0f || _fTimer > _fTimerLimit)

			{

				_fTimer = _fTimerLimit;

			}



			mRect = _updatedRect;



			Geom2d.Vector shift = Shift;



			// Example with Shift (0,100): Hided moves the widget by -100 in y. Hiding at
			// TimeFactor 0.25 moves it by -25. Showing at 0.25 moves it by -75. Showed does not
			// move it.
			switch (State)

			{

				case TranslocateStates.Hided:

				{

					shift = -Shift;



					break;

				}



				case TranslocateStates.Hiding:

				{

					shift = -Shift * TimeFactor;



					break;

				}



				case TranslocateStates.Showed:

				{

					shift = Geom2d.Vector.Empty;



					break;

				}



				case TranslocateStates.Showing:

				{

					shift = -Shift * (1.0f - TimeFactor);



					break;

				}

			}



			mRect.Position += shift;



		}

		/// <summary>
		/// Writes the field directly, so there is no Invalidate and nothing is saved to
		/// PlayerPrefs.
		/// </summary>
		public void forceHide()
		{
			_state = TranslocateStates.Hided;
		}

		public void forceShow()
		{
			_state = TranslocateStates.Showed;
		}

		public override void OnAddedToParent()

		{

			base.OnAddedToParent();

			// The rect at attach time becomes the default for every later anchor update.
			_defaultRect = mRect;

			_updatedRect = mRect;



			_updateState(true);

		}



		private void _updateState(bool bRead)

		{

			if (_sysKey == string.Empty)

			{

				return;

			}



			string key = _sysKey;



			if (bRead)

			{

				// If the key is missing, Showed is used. A stored value that is not positive is
				// ignored, and any positive value other than Showed or Hided throws.
				int value = PlayerPrefs.GetInt(key, (int)TranslocateStates.Showed);



				if (value > 0)

				{

					TranslocateStates state = (TranslocateStates)value;



					switch (state)

					{

						case TranslocateStates.Showed:

						case TranslocateStates.Hided:

						{

							break;

						}

						default:

						{

							throw new Exception("not valide value");

						}

					}



					if (State != state)

					{

						// Set on the field, not through State, so reading the saved state neither
						// writes it back nor invalidates.
						_state = state;

					}

				}

			}

			else

			{

				switch (State)

				{

					case TranslocateStates.Showed:

					case TranslocateStates.Hided:

					{

						break;

					}

					default:

					{

						return;

					}

				}



				int value = System.Convert.ToInt32(State);

				PlayerPrefs.SetInt(key, value);

				PlayerPrefs.Save();

			}

		}

		#endregion

	} //TranslocateWidget

}
