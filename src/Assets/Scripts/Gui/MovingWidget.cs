/*
 * Animates a widget's position from one point to another over a given time along the selected
 * easing curve. move starts a coroutine on the shared game core object. The coroutine updates
 * Position each frame, keeps isMoving true while it runs and calls the optional callback on
 * arrival.
 */
using System;
using System.Collections;
using UnityEngine;

namespace Gui
{
	public class MovingWidget : Widget
	{
		public const string TypeName = "moving";

		[BindAttribute("ease_type")]
		Easing.Type _easeType;
		
		//-------------------
		public MovingWidget()
		{
		}

		//-------------------
		public override string GetTypeName()
		{
			return TypeName;
		}
		
		//-------------------
		public Easing.Type easeType
		{
			get{	return _easeType;}
			set{	_easeType = value;}
		}
	
		//-------------------
		public bool isMoving
		{
			get; private set;
		}
	
		//-------------------
		public void move(Geom2d.Vector from, Geom2d.Vector to, float time)
		{
			move(from, to, time, null);
		}
		public void move(Geom2d.Vector from, Geom2d.Vector to, float time, Action<MovingWidget> onComplete)
		{
			GameCore.instance.StartCoroutine(_movementCoroutine(from, to, time, onComplete));
		}
		/// <summary>
		/// Eases a 0-to-1 progress equal to elapsed time over total time. With a time at or below
		/// zero the loop is skipped and the widget jumps straight to the target. After the loop
		/// Position is set to the exact target.
		/// </summary>
		IEnumerator _movementCoroutine(Geom2d.Vector from, Geom2d.Vector to, float time, Action<MovingWidget> onComplete)
		{
			Easing.Easer easer = Easing.GetEaser(easeType);
			Position = from;
			isMoving = true;
			
			float timeAcc = 0.0f;
			while(timeAcc < time)
			{
				yield return null;
				timeAcc += UnityEngine.Time.deltaTime;
				
				Position = Geom2d.Vector.Lerp(from, to, easer(0, 1, timeAcc/time));
			}
			Position = to;
			isMoving = false;
			if(onComplete != null)
				onComplete(this);
		}
	}
}
