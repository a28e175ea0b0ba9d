/*
 * Keeps registered billboards turned toward the camera and maintains a depth-only quad, the
 * scissor plane, just beyond the near clip plane covering a bottom strip of the view. Awake
 * creates the plane, OnEnable and OnDisable show and hide it, and onCameraMove refreshes the
 * plane, the billboards and the fog-free camera's field of view in that order. ScriptToDisableFog
 * turns fog off for the rendering of the camera it is attached to.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System;

public class ScriptToDisableFog : MonoBehaviour
{
  private bool revertFogState;

  private void OnPreRender()
  {
    // Saves the global fog setting before this camera renders and restores it afterwards, so other
    // cameras keep fog.
    revertFogState = RenderSettings.fog;
    RenderSettings.fog = false;
  }
  private void OnPostRender()
  {
    RenderSettings.fog = revertFogState;
  }
}

public class MovableCamera : MonoBehaviour
{
  public static bool bEnableSplit = false;

  private List<GameObject>   vBillboards = new List<GameObject>();
  private Camera _cameraWithoutFog;
  private float _fogStartDistance;
  private float _fogEndDistance;

  public void Awake()
  {
    SplitCamera();
    CreateScissorPlane();
  }
  public void Start()
  {
  }
  public void OnEnable()
  {
    SplitCamera();
    if (null != mScissorPlane)
    {
      mScissorPlane.gameObject.active = true;
    }
  }

  public void OnDisable()
  {
    MergeCamera();
    if (null != mScissorPlane)
    {
      mScissorPlane.gameObject.active = false;
    }
  }

  public void onCameraMove()
  {       
    UpdateScissorPlane();
    updateBillboards();
    UpdateSplitedCamera();
  }

  public void clearBillboards()
  {
    vBillboards.Clear();
  }
  public void registerBillboard( GameObject billboard )
  {
    if (null != billboard)
    {
      vBillboards.Add(billboard);
    }
  }
  public void removeBillboard( GameObject billboard )
  {
    if (null != billboard)
    {
      vBillboards.Remove(billboard);
    }
  }

  private void updateBillboards()
  {  
    if (null != vBillboards)                                          
    {
      Vector3 vpos = transform.position;
      foreach( GameObject go in vBillboards )
      {
        Quaternion rot = Quaternion.identity;     
        // Rotates each billboard so its local -Z axis points from the billboard toward the camera.
        rot.SetFromToRotation(new Vector3(0, 0, -1), vpos - go.transform.position);
        go.transform.rotation = rot;
      }
    }
  }

  private string CameraName
  {
    get
    {
      return "CameraWithoutFog_" + GetInstanceID();
    }
  }
  private void SplitCamera()
  {
  }

  public void MergeCamera()
  {
    if (null != _cameraWithoutFog)
    {
      // Runs only when a fog-free camera exists: it restores the saved fog distances, sets the
      // near clip plane to 1 and destroys that camera.
      RenderSettings.fogStartDistance = _fogStartDistance;
      RenderSettings.fogEndDistance = _fogEndDistance;
      camera.nearClipPlane = 1f;
      UnityEngine.Object.Destroy(_cameraWithoutFog.gameObject);
      _cameraWithoutFog = null;
    }
  }

  private void UpdateSplitedCamera()
  {
    if (null != _cameraWithoutFog)
    {
      _cameraWithoutFog.fieldOfView = camera.fieldOfView;
    }
  }

  int mScisorPixelsWidth = 0;

  /// <summary>
  /// The count is taken as screen pixels in the vertical direction and divided by the camera's
  /// pixel height when the plane is laid out.
  /// </summary>
  public void SetScissorSize(int nPixelsHeight)
  {
    mScisorPixelsWidth = nPixelsHeight;
    UpdateScissorPlane();
  }

  private void UpdateScissorPlane()
  {
    if (null != mScissorPlane)
    {
      Camera camera = (_cameraWithoutFog == null) ? this.camera : _cameraWithoutFog.camera;
      // For example 200 scissor pixels on an 800-pixel-high view give a ratio of 0.25.
      float fScissorRatioWidth = ((float)mScisorPixelsWidth) / camera.pixelHeight;

      // The plane sits 1% beyond the near clip plane so the camera does not clip it.
      float maxD = camera.nearClipPlane * 1.01f;
      // The centre is moved down by (1 - ratio) of the half view height at that distance, so with
      // ratio 0.25 the strip's bottom edge meets the bottom of the view; the constant converts
      // degrees to radians.
      mScissorPlane.transform.localPosition = new Vector3(0, maxD * (fScissorRatioWidth - 1.0f) * Mathf.Tan(0.5f * camera.fieldOfView * 0.01745329252f), maxD );

      Quaternion q = Quaternion.identity; 
      mScissorPlane.transform.localRotation = q;

      float s;
      if (camera.orthographic)
      {
        s = 2.0f * camera.orthographicSize;
      }
      else
      {                                 
        // The tangent argument equals half the field of view in radians, so s is the full view
        // height at distance maxD.
        s = 2.0f * maxD * Mathf.Tan(90f * Mathf.Deg2Rad * camera.fieldOfView / 180.0f);
      }
      // Width is height times aspect, so the strip spans the whole view width.
      float sw = s * camera.aspect;
      mScissorPlane.transform.localScale = new Vector3( sw, s * fScissorRatioWidth, 1 );
    }
  }
  
  GameObject mScissorPlane;
  private string ScissorPlaneName
  {
    get
    {
      return "ScissorPlane_" + GetInstanceID();
    }
  }

  private void CreateScissorPlane()
  {
    // Reuses a plane already in the scene under this instance's name; otherwise it builds a unit
    // quad centred on its origin that is not saved with the scene.
    mScissorPlane = GameObject.Find(ScissorPlaneName);

    if (null == mScissorPlane)
    {
      mScissorPlane = new GameObject(ScissorPlaneName);
      mScissorPlane.hideFlags = HideFlags.DontSave; 

      Mesh nMesh = new Mesh();
      Vector3[] meshVertices = new Vector3[4];
      meshVertices[0] = new Vector3(-0.5f, -0.5f, 0f);
      meshVertices[1] = new Vector3(0.5f, -0.5f, 0f);
      meshVertices[2] = new Vector3(-0.5f, 0.5f, 0f);
      meshVertices[3] = new Vector3(0.5f, 0.5f, 0f);
      nMesh.vertices = meshVertices;
      int[] meshTriangles = new int[6];
      meshTriangles[0] = 0; meshTriangles[1] = 2; meshTriangles[2] = 1;
      meshTriangles[3] = 1; meshTriangles[4] = 2; meshTriangles[5] = 3;
      nMesh.triangles = meshTriangles;
      MeshFilter _meshFilter = mScissorPlane.AddComponent<MeshFilter>();
      _meshFilter.mesh = nMesh;

      // The shader writes depth only, without colour or fog, in the Background queue, so geometry
      // drawn later behind the plane fails the depth test in that strip.
      Material nMaterial =
      new Material(
        "Shader \"Hidden/ZWriteOnly\" {SubShader { Tags {\"Queue\"=\"Background\" \"RenderType\"=\"Opaque\"} Pass {   ColorMask 0 ZTest Always ZWrite On Fog { Mode Off }} } }");

      MeshRenderer _meshRenderer = mScissorPlane.AddComponent<MeshRenderer>();
      
      _meshRenderer.material = nMaterial;
    }
    mScissorPlane.GetComponent<MeshRenderer>().enabled = true;
    // Parenting makes the local position and scale camera-relative.
    mScissorPlane.transform.parent = transform;
  }
}
