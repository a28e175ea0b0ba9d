using UnityEngine;

/// <summary>
/// Lets the player move the arena's camera (a component of the main camera): the arrow keys (or WASD) move the
/// camera's target object (CameraTargetName) over the arena, the mouse wheel brings the camera nearer or farther;
/// the camera keeps looking at the target from its starting direction. The target and the distance stay within
/// the limits unless bCameraLimitsOff (an admin console command). lockUserMoved keeps the camera still
/// (locked until the battle starts, and in tutorial battles).
/// </summary>
public class CameraFreeMove : MonoBehaviour
{
    public const string CameraTargetName = "CameraTarget";
    public const string MainCameraName = "Main Camera";

    /// <summary>The player can't move the camera.</summary>
    public bool lockUserMoved = true;

    /// <summary>The limits below are not applied.</summary>
    public bool bCameraLimitsOff = false;

    /// <summary>Units per second the target moves.</summary>
    public float moveSpeed = 10.0f;

    /// <summary>Units the distance changes per wheel step.</summary>
    public float zoomSpeed = 5.0f;

    /// <summary>How far the target may move from where it started, along X and Z.</summary>
    public float maxOffsetX = 5.0f;
    public float maxOffsetZ = 3.0f;

    /// <summary>The nearest and farthest distances of the camera from the target, as parts of the starting distance.</summary>
    public float minDistanceFactor = 0.6f;
    public float maxDistanceFactor = 1.2f;

    private Transform _target;
    private Vector3 _targetStart;
    private Vector3 _viewDir;
    private float _startDistance;
    private float _distance;
    private bool _inited;

    void Start()
    {
        _init();
    }

    private void _init()
    {
        GameObject targetGo = GameObject.Find(CameraTargetName);
        if (targetGo == null)
        {
            return;
        }
        _target = targetGo.transform;
        _targetStart = _target.position;
        Vector3 offset = transform.position - _target.position;
        _startDistance = offset.magnitude;
        if (_startDistance < 0.001f)
        {
            return;
        }
        _viewDir = offset / _startDistance;
        _distance = _startDistance;
        _inited = true;
    }

    void LateUpdate()
    {
        if (lockUserMoved)
        {
            return;
        }
        if (!_inited)
        {
            _init();
            if (!_inited)
            {
                return;
            }
        }

        Vector3 move = Vector3.zero;
        if (Input.GetKey(KeyCode.LeftArrow) || Input.GetKey(KeyCode.A))
        {
            move.x -= 1.0f;
        }
        if (Input.GetKey(KeyCode.RightArrow) || Input.GetKey(KeyCode.D))
        {
            move.x += 1.0f;
        }
        if (Input.GetKey(KeyCode.UpArrow) || Input.GetKey(KeyCode.W))
        {
            move.z += 1.0f;
        }
        if (Input.GetKey(KeyCode.DownArrow) || Input.GetKey(KeyCode.S))
        {
            move.z -= 1.0f;
        }
        float wheel = Input.GetAxis("Mouse ScrollWheel");
        if (move == Vector3.zero && wheel == 0.0f)
        {
            return;
        }

        Vector3 pos = _target.position + move * (moveSpeed * Time.deltaTime);
        float distance = _distance - wheel * zoomSpeed;
        if (!bCameraLimitsOff)
        {
            pos.x = Mathf.Clamp(pos.x, _targetStart.x - maxOffsetX, _targetStart.x + maxOffsetX);
            pos.z = Mathf.Clamp(pos.z, _targetStart.z - maxOffsetZ, _targetStart.z + maxOffsetZ);
            distance = Mathf.Clamp(distance, _startDistance * minDistanceFactor, _startDistance * maxDistanceFactor);
        }
        _distance = Mathf.Max(0.1f, distance);
        _target.position = pos;
        transform.position = pos + _viewDir * _distance;
        transform.LookAt(_target);
    }
}
