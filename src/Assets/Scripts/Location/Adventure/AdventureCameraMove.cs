/*
 * Pans the camera across the ground while the left mouse button is dragged, then lets it glide to
 * a stop after release. Update raycasts the current and previous mouse positions onto the ground
 * collider and moves the camera by the difference between the two hits. It keeps that difference
 * as an impulse that fades out over decelerationTime. Moves made by dragging, gliding and moveTo
 * pass through onCameraMove, which pulls the camera back toward the bounds collider before
 * notifying the base camera. easingMoveTo instead runs a coroutine that interpolates to a target
 * over a time proportional to distance.
 */
using UnityEngine;

[UnityEngine.ExecuteInEditMode]
public class AdventureCameraMove : MovableCamera
{
	#region Constants

	private const float _cameraEasingMoveSpeed	= 8f;

	#endregion

	#region Variables

	private static Common.Logger.Logger	_Log		= Common.Logger.Logger.@get(typeof(AdventureCameraMove));

	public	bool	isDragging	{ get; private set; }
	/// <summary>
	/// Gliding lasts while a nonzero impulse is stored and less than decelerationTime has passed
	/// since the last nonzero drag step.
	/// </summary>
	public	bool	isInert		{ get { return ((_initialImpulse.magnitude != 0) && (_timeAccumulator < decelerationTime)); } }
	public	bool	isMoving	{ get { return ((isDragging && (_lastMousePos != Input.mousePosition)) || isInert); } }
	public	bool	alowDragging	= true;

	public	string	boundsColliderName	= "camera_yard";
	public	string	groundColliderName	= "camera_ground";
		
	private	Vector3	_lastMousePos;

	public	float	decelerationParam	= -1;
	public	float	decelerationTime	= 1;

	private	Vector3	_initialImpulse;
	private float	_timeAccumulator;

	private	Collider	_ground;
	private	Collider	_bounds;
	private	Camera		_camera;

	public	readonly float	sqrt3	= Mathf.Sqrt(3);

	#endregion

	#region MonoBehaviour methods

	private void Awake()
	{
		base.Awake();

		_camera = GetComponent<Camera>();
		
		if (collider == null)
		{
			_Log.Error("Camera collider is missing.");
		}

		GameObject boundsObj = GameObject.Find(boundsColliderName);
		if (boundsObj != null)
		{
			_bounds = boundsObj.collider;
		}
		else
		{
			_Log.Error(string.Format("Camera movement bounds collider \"{0}\" not found.", boundsColliderName));
		}

		GameObject groundObj = GameObject.Find(groundColliderName);
		if (groundObj != null)
		{
			_ground = groundObj.collider;
		}
		else
		{
			_Log.Error(string.Format("Camera ground collider \"{0}\" not found.", groundColliderName));
		}		
	}

	private void Start()
	{
		base.Start();
	}

	private void Update()
	{
		if (GameCore.isFBSDKShow) return;

		if (isDragging)
		{
			isDragging = Input.GetMouseButton(0);
		}
		else
		{
			// A drag starts only on the frame the button goes down, and only when there is no
			// location or the pointer is over the location's form.
			isDragging = alowDragging
				&& ((Location.instance == null) || (Gui.Manager.Singleton.OverWidget == Location.instance.form))
				&& Input.GetMouseButtonDown(0);

			if (isDragging)
			{
				var screenPos = new Geom2d.Vector((int)Input.mousePosition.x, (int)(Screen.height - Input.mousePosition.y));
				var normPos = screenPos * Gui.Manager.Singleton.ScaleFactor;
				Gui.Manager.Singleton.UpdateMousePosition(normPos);
				// Seeding the last position here makes the first drag step a zero move.
				_lastMousePos = Input.mousePosition;
			}
		}
		
		if (isDragging)
		{
			// Current ground hit minus previous ground hit gives how far the grabbed ground point
			// moved under the cursor this frame.
			_initialImpulse = _raycastFromScreen(Input.mousePosition) - _raycastFromScreen(_lastMousePos);

			if (_initialImpulse.magnitude != 0)
			{
				// Resetting the timer on each real drag step makes the glide start from the last
				// nonzero movement after release.
				_timeAccumulator = 0;
				move(_initialImpulse);
			}
			_lastMousePos = Input.mousePosition;
		}
		else
		if (isInert)
		{
			_timeAccumulator += Time.deltaTime;
			// Each frame moves by the last drag impulse scaled by one minus Ease.Exponential of
			// the elapsed fraction of decelerationTime.
			move(_initialImpulse * (1 - Ease.Exponential(decelerationParam, _timeAccumulator / decelerationTime)));
		}
	}

	#endregion

	#region Methods

	public void move(Vector3 distance)
	{
		// Subtracting the ground delta moves the camera against the drag so the grabbed point
		// stays under the cursor, and height stays the same.
		transform.position = new Vector3(transform.position.x - distance.x, transform.position.y, transform.position.z - distance.z);

		onCameraMove();
	}

	public void moveTo(Vector3 position)
	{
		_initialImpulse = Vector3.zero;

		// Pulling z back by height over sqrt(3) centres the view on the point for a camera pitched
		// 60 degrees down; at height 10 the offset is about 5.77.
		transform.position = new Vector3(position.x, transform.position.y, position.z - (transform.position.y / sqrt3));
		
		onCameraMove();
	}

	public void onCameraMove()
	{
		_keepInBounds();

		base.onCameraMove();
	}

	#endregion

	#region Service methods

	private void _keepInBounds()
	{
		if ((_bounds != null) && (collider != null))
		{
			if (!collider.bounds.Intersects(_bounds.bounds))
			{
				// If the camera collider no longer touches the bounds, it snaps to the nearest
				// point on them, and the recursive call checks again and notifies the base.
				transform.position = _bounds.ClosestPointOnBounds(transform.position);
				
				onCameraMove();
			}
		}
	}

	private Vector3 _keepInBounds(Vector3 vec)
	{
		if ((_bounds != null) && (collider != null))
		{
			// The test uses the camera's current collider, not vec, so vec is clamped only when
			// the camera itself is already outside.
			if (!collider.bounds.Intersects(_bounds.bounds))
			{
				vec = _bounds.ClosestPointOnBounds(vec);
			}
		}
		return vec;
	}

	private Vector3 _raycastFromScreen(Vector3 screenCoordinates)
	{
		// создаем луч из камеры, через указанную точку на экране
		// если метод вернул на экран true (точка пересечения луча и коллайдера), возвращаем координаты этой точки
		// иначе возращаем нулевой вектор
		RaycastHit hit;
		
		if ((_ground != null) && (_ground.Raycast(_camera.ScreenPointToRay(screenCoordinates), out hit, float.PositiveInfinity)))
		{
			return hit.point;
		}
		
		return Vector3.zero;
	}
	
	private Vector3 _calcCenterViewPos(Vector3 vec)
	{
		Vector3 vectorForMove = new Vector3(vec.x,transform.position.y, vec.z - (transform.position.y / sqrt3));
		vectorForMove = _keepInBounds(vectorForMove);

		return vectorForMove;
	}

	public void easingMoveTo(Easing.Type easingType, Vector3 to, System.Action onFinishCallback)
	{
		to = _calcCenterViewPos(to);

		var from = transform.position;
		// Duration is distance over 8 units per second, so a target 16 units away takes 2 seconds.
		var time = (from - to).magnitude / _cameraEasingMoveSpeed;
		
		StartCoroutine(_processEasingMove(easingType, from, to, time, onFinishCallback));
	}

	private System.Collections.IEnumerator _processEasingMove(Easing.Type easingType, Vector3 from, Vector3 to, float time, System.Action onFinishCallback)
	{
		var easer = Easing.GetEaser(easingType);
		var elapsedTime = float.Epsilon;

		while (elapsedTime < time)
		{
			yield return null;

			elapsedTime += Time.deltaTime;
            transform.position = Vector3.Lerp(from, to, easer(0, 1, elapsedTime / time));
			// Only the base notification runs here, because the target was already clamped in
			// _calcCenterViewPos.
			base.onCameraMove();
		}

        // The last eased step can stop short of the target, so the position is set exactly before
        // the callback.
        transform.position = to;

        base.onCameraMove();

		if (onFinishCallback != null)
		{
			onFinishCallback();
		}
	}

	#endregion
}
