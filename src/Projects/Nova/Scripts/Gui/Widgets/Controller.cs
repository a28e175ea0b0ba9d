/*
 * Shows, inside the widget, a prefab rendered off-screen by a dedicated camera. StartController
 * loads the prefab named by PrefabName and builds an orthographic camera that draws only layer 8
 * into a RenderTexture the size of the widget. It parents the prefab under that camera and hooks
 * the prefab's Controller component, if it has one. Controller events update mRun and are passed
 * on to the widget's Listener. ReleaseController, which also runs on widget release, a PrefabName
 * change or a Release command, tears down the camera, hooks and texture. While a controller is
 * live, OnUpdateState rebuilds the texture whenever the widget size changes.
 */
using UnityEngine;
using System;

namespace Gui
{
	public class ControllerWidget : ImageWidget
	{
		public const string TypeName = "controller";
		
		public override string GetTypeName() { return TypeName; }
		
		public override Widget Copy(Widget theWidget)
		{
			base.Copy(theWidget);
			ControllerWidget aControllerWidget = theWidget as ControllerWidget;
			if (aControllerWidget != null)
			{
				this.mPrefabName = aControllerWidget.PrefabName;
			}
			return this;
		}

        public ControllerWidget()
        {
            // Reset runs here only for an exact ControllerWidget, so a subclass is not reset by
            // this constructor before its own setup.
            if (this.GetType() == typeof(ControllerWidget))
                this.Reset();
        }

        public override void Reset()
        {
            this.mPrefabName = string.Empty;
            this.mListener = null;
            base.Reset();
        }
		
		public override Widget Clone() { return (new ControllerWidget()).Copy(this); }
				
		#region PrefabName
		protected string mPrefabName = string.Empty;
		public string PrefabName
		{
			get { return this.mPrefabName; }
			set
			{
				// Changing the prefab tears down any live camera and texture, so StartController
				// has to be called again to show the new prefab.
				this.mPrefabName = value;
				this.ReleaseController();				
			}
		}
		#endregion/* !PrefabNamePath */
		#region IsValidController
		/// <summary>
		/// A controller counts as live while its camera object exists. The prefab may have no
		/// Controller component at all.
		/// </summary>
		public  bool IsValidController { get { return mCameraObject != null; } }
		#endregion /* !IsValidController */
        #region Listener
        public ControllerListener Listener
        {
            get { return this.mListener; }
            set { this.mListener = value; }
        }
        #endregion /* !Listener */
        #region Command
        public override void OnUpdateState()
        {
            base.OnUpdateState();
            this.UpdateControllerState();
        }
        public override void OnRelease()
        {
            base.OnRelease();
            ReleaseController();
        }
        #endregion /* !Command */
        #region Property

        protected static readonly string[] mAttrNames = new string[] { "prefab" };
		/// <summary>
		/// Indices are offset by ControllerWidgetAttributes.begin, so "prefab" maps to that value
		/// rather than to 0.
		/// </summary>
		public override int GetAttributeIndex(string theName) { for (int i = 0; i < mAttrNames.Length; i++) if (mAttrNames[i] == theName) return i + (int)ControllerWidgetAttributes.begin; return base.GetAttributeIndex(theName); }
		public override string GetAttributeName(int theIndex) { if (theIndex >= (int)ControllerWidgetAttributes.begin && theIndex < (int)ControllerWidgetAttributes.end) return mAttrNames[theIndex - (int)ControllerWidgetAttributes.begin]; return base.GetAttributeName(theIndex); }
		public override int GetAttrubuteCount() { return (int)ControllerWidgetAttributes.end; }
		/// <summary>
		/// Unlike the PrefabName setter, this writes the field without releasing a live controller.
		/// </summary>
		public override bool SetAttribute(int theIndex, string theValue)
		{
			ControllerWidgetAttributes aAttribute = (ControllerWidgetAttributes)theIndex;
			switch (aAttribute)
			{
			case ControllerWidgetAttributes.begin: this.mPrefabName = theValue; return true;
			}
			return base.SetAttribute(theIndex, theValue);
		}
        public override bool GetAttribute(int theIndex, ref string theValue)
        {
            ControllerWidgetAttributes aAttribute = (ControllerWidgetAttributes)theIndex;
            switch (aAttribute)
            {
            case ControllerWidgetAttributes.begin: theValue = this.mPrefabName; return true;
            }
            return base.GetAttribute(theIndex, ref theValue);
        }
        public override bool IsDefaultAttribute(int theIndex)
        {
            ControllerWidgetAttributes aAttribute = (ControllerWidgetAttributes)theIndex;
            switch (aAttribute)
            {
            case ControllerWidgetAttributes.begin: return this.mPrefabName == string.Empty;
            }
            return base.IsDefaultAttribute(theIndex);
        }
        #endregion
        #region Controller
        /// <summary>
        /// Routes notifications from the prefab's Controller: Start and Stop update mRun and notify
        /// the listener. Release is handled by an empty method, since teardown comes through
        /// OnControllerCommand or ReleaseController.
        /// </summary>
        protected void OnControllerEvent(Controller theComponent, ControllerEvent theEvent)
        {
            switch (theEvent)
            {
            case ControllerEvent.Start: OnStartController(); break;
            case ControllerEvent.Stop: OnStopController(); break;
            case ControllerEvent.Release: this.OnReleaseController(); break;
            }
        }
        /// <summary>
        /// A Release command from the prefab tears down the whole setup and reports through
        /// theResult whether there was anything to release.
        /// </summary>
        protected void OnControllerCommand(Controller theComponent, ControllerEvent theEvent, ref bool theResult)
        {
            switch (theEvent)
            {
            case ControllerEvent.Release: theResult = this.ReleaseController(); break;
            }
        }
        protected void OnStartController()
        {
            mRun = true;
            if (mListener != null)
                mListener(this, ControllerEvent.Start);
        }
        protected void OnStopController()
        {
            mRun = false;
            if (mListener != null)
                mListener(this, ControllerEvent.Stop);
        }
        protected void OnReleaseController()
        {
        }
        /// <summary>
        /// Does nothing until StartController has built the camera. After that it recreates the
        /// texture if it is missing, has lost its GPU resource, or no longer matches the widget
        /// size, and repoints the camera at it.
        /// </summary>
        protected void UpdateControllerState()
        {
            if (!this.IsValidController)
                return;
            if (this.mTexture == null || !this.mTexture.IsCreated() || this.mTexture.width != this.Width || this.mTexture.height != this.Height)
            {
                CreateTexture();
                this.mCameraObject.camera.targetTexture = this.mTexture;
            }
        }
        /// <summary>
        /// Returns false when the prefab cannot be loaded or instantiated; in that case any
        /// existing controller stays untouched. It returns true when no Controller component is
        /// found, leaving just the camera and the rendered prefab.
        /// </summary>
        public bool StartController()
        {
            GameObject aPrefab = ResourcesEx.LoadResources<GameObject>(mPrefabName);
            if (aPrefab == null)
                return false;
            GameObject aMainObject = UnityEngine.Object.Instantiate(aPrefab, Vector3.forward, Quaternion.identity) as GameObject;
            if (aMainObject == null)
                return false;
            // The old controller is released only after the new instance exists.
            if (this.IsValidController)
                this.ReleaseController();
            CreateTexture();
            aMainObject.name = "Controller";
            mCameraObject = new GameObject("Controller Camera");
            mCameraObject.AddComponent<Camera>();
            // The camera clears to fully transparent black, so only the prefab's pixels cover the
            // widget.
            mCameraObject.camera.clearFlags = CameraClearFlags.SolidColor;
            mCameraObject.camera.backgroundColor = new Color(0, 0, 0, 0);
            mCameraObject.camera.orthographic = true;
            // An orthographic size of 1 makes the view two world units high. The aspect below sets
            // the width from the widget's proportions.
            mCameraObject.camera.orthographicSize = 1;
            mCameraObject.camera.cullingMask = 1 << 8;
            mCameraObject.camera.aspect = (float)this.Width / (float)this.Height;
            mCameraObject.camera.nearClipPlane = 0;
            mCameraObject.camera.farClipPlane = 2;
            mCameraObject.camera.targetTexture = this.mTexture;
            // Assigning the parent keeps the prefab at world (0,0,1), and moving the camera
            // afterwards carries it along. It therefore ends one unit in front of the camera,
            // inside the clip range of 0 to 2.
            aMainObject.transform.parent = mCameraObject.transform;
            mCameraObject.transform.position = (Vector2)this.WorldRect.Center;
            this.mController = aMainObject.GetComponent<Controller>();
            if (this.mController != null)
            {
                this.mController.Listener += this.OnControllerEvent;
                this.mController.Command += this.OnControllerCommand;
                // If the component refuses to start, everything just built is torn down and the
                // call fails.
                if (!this.mController.StartController())
                {
                    this.ReleaseController();
                    return false;
                }
            }
            return true;
        }
        public bool StopController()
        {
            // Only a running controller can be stopped. mRun is cleared by the Stop event coming
            // back from the component, not here.
            if (!this.mRun)
                return false;
            if (this.mController == null)
                return false;
            this.mController.StopController();
            return true;
        }
        /// <summary>
        /// Returns false when there is no camera, meaning nothing is live. Destroying the camera
        /// object also destroys the prefab parented under it. The hooks are removed before the
        /// texture is dropped and the listener hears Release.
        /// </summary>
        public bool ReleaseController()
        {
            if (this.mCameraObject == null)
                return false;
            UnityEngine.Object.Destroy(this.mCameraObject);
            this.mCameraObject = null;
            if (this.mController != null)
            {
                this.mController.Listener -= this.OnControllerEvent;
                this.mController.Command -= this.OnControllerCommand;
                this.mController = null;
            }
            DestroyTexture();
            if (this.mListener != null)
                this.mListener(this, ControllerEvent.Release);
            return true;
        }
        #endregion
        #region Texture
        protected GameObject mCameraObject = null;
        protected Controller mController = null;
        protected RenderTexture mTexture = null;
        protected bool mRun = false;
        protected ControllerListener mListener = null;
        /// <summary>
        /// Frees any previous GPU texture, then allocates one with a 24-bit depth buffer at the
        /// current widget rect size and shows it as the widget image.
        /// </summary>
        protected bool CreateTexture()
        {
            if (mTexture != null && mTexture.IsCreated())
                mTexture.Release();
            mTexture = new RenderTexture(mRect.Width, mRect.Height, 24);
            mTexture.isPowerOfTwo = false;
            this.Image = new Graphics.Image(mTexture);
            return true;
        }
        /// <summary>
        /// Also clears Image, so the widget stops drawing the released texture.
        /// </summary>
        protected void DestroyTexture()
        {
            if (this.mTexture == null)
                return;
            if (this.mTexture.IsCreated())
                this.mTexture.Release();
            this.mTexture = null;
            this.Image = null;
        }
        #endregion
	}
	
}
