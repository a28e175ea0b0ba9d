/// <summary>
/// Empty behaviour that also runs in edit mode; Start and Update do nothing.
/// </summary>
[UnityEngine.ExecuteInEditMode]
public class Board : UnityEngine.MonoBehaviour
{
	private void Start() { }
	private void Update() { }
}
