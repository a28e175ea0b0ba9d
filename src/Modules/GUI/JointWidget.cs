/*
 * Keeps a widget pinned to the screen projection of a point on a scene object. OnUpdate watches
 * the camera's position and rotation and the object's position, and calls Invalidate only when one
 * of them has moved since the last frame. OnUpdateState projects the object position plus a
 * world-space anchor through the camera and converts it to the GUI's scaled, top-down coordinates
 * relative to the parent. It then centers the widget on that point, shifted by a screen offset.
 * Both the camera and the transform must be set for any positioning to happen.
 */
using UnityEngine;

using System;

using Common;
using Geom2d;

namespace Gui 
{
	/// <summary>
	/// Widget that follows a scene object on screen.
	/// </summary>
	public class JointWidget: CustomWidget
	{
		public const string TypeName = "joint";

		protected Camera mCamera;
		protected Transform mObjectTransform;    
		/// <summary>
		/// The camera pose seen at the last OnUpdate, compared each frame to detect movement.
		/// </summary>
		protected Vector3 mCameraPosition;          // for update
		protected Quaternion mCameraRotation;       // for update
		protected Vector3 mObjectPosition;          // for update

		/// <summary>
		/// World-space offset added to the object's position before projecting.
		/// </summary>
		protected Vector3 mAnchor;
		/// <summary>
		/// Shift in GUI pixels applied after the widget is centered on the projected point.
		/// </summary>
		protected Geom2d.Vector mOffset = Geom2d.Vector.Empty;		// on screen
	
		//_______________________________________________________ construct/destruct

		public JointWidget() : base()
		{
			if(GetType() == typeof(JointWidget))
			{
				Reset();
			}
		} // !JointWidget 

		protected static readonly string[] mAttrNames = new string[] { "offset" };

		public Transform ObjectTransform
		{
			get { return mObjectTransform; }
			set { mObjectTransform = value; }
		}

		public Camera Camera
		{
			get { return mCamera; }
			set { mCamera = value; }
		}

		public Geom2d.Vector Offset
		{
			get { return mOffset; }
			set { mOffset = value; }
		}

		public Vector3 Anchor
		{
			get { return mAnchor; }
			set { mAnchor = value; }
		}

		//_________________________________________________________________ Widget
		
		// Return widget type in string version.
		public override string GetTypeName() 
		{
			return TypeName;
		}

		public override Widget Copy(Widget theWidget)
		{
			base.Copy(theWidget);
			JointWidget aWidget = theWidget as JointWidget;
			if (aWidget != null)
			{
				// The camera and transform references are shared, so a clone follows the same
				// camera and object.
				mCamera = aWidget.Camera;
				mObjectTransform = aWidget.ObjectTransform;
				mOffset = aWidget.Offset;
				mAnchor = aWidget.Anchor;
			}
			return this;
		} // !Copy
		
		public override void Reset()
		{
			mObjectTransform = null;
			mCamera = null;
			mOffset = Geom2d.Vector.Empty;
			mAnchor = Vector3.zero;
			// Own fields are cleared first, then the base resets its part.
			base.Reset();
		} // !Reset
		
		public override Widget Clone()
		{
			return new JointWidget().Copy(this);
		}
		
		// for conpute position
		public override void OnUpdate(float theDelta)
		{
			base.OnUpdate(theDelta);

			if (mCamera != null)
			{
				// Unity's == on Vector3 and Quaternion is approximate, so tiny jitter does not
				// trigger an Invalidate.
				if (mCameraPosition != mCamera.transform.position || mCameraRotation != mCamera.transform.rotation)
                {
                    mCameraPosition = mCamera.transform.position;
                    mCameraRotation = mCamera.transform.rotation;
					Invalidate();
				}
			}

			if (mObjectTransform != null)
			{
				// Only the object's position is watched; its rotation does not cause an update.
				if (mObjectPosition != mObjectTransform.position)
				{
					mObjectPosition = mObjectTransform.position;
					Invalidate();
				}
			}
		} // !OnUpdate

		// computed
		public override void OnUpdateState()
		{
			// compute position
			if (mObjectTransform != null && mCamera != null)
			{
				// WorldToScreenPoint returns pixels with the origin at the bottom-left of the
				// screen. Multiplying by ScaleFactor moves them into the GUI's scaled space.
				Vector3 aRealPos = mCamera.WorldToScreenPoint(mObjectTransform.position + mAnchor) * Manager.Singleton.ScaleFactor;
                // Flips y to a top-down origin and truncates to int. For example, a scaled height
                // of 600 and a projected y of 450 give 150.
                Geom2d.Vector aPos = new Geom2d.Vector((int)aRealPos.x, Manager.Singleton.ScaledSize.height - (int)aRealPos.y);
                // mRect is kept in parent coordinates, so the parent's world origin is removed.
                if (Parent != null) aPos -= Parent.WorldOrigin;
				
				// Center minus pt00 is the center's offset from the corner, so the center lands on
				// aPos. For example, point (300,150) with a 40x20 rectangle gives position
				// (280,140) before mOffset is added.
				mRect.Position = aPos - mRect.Center + mRect.pt00 + mOffset;
				
			}

			// recompute children 
			base.OnUpdateState();
		} // !OnUpdateState

		//_____________________________________________________________ Attributes

        public override int GetAttributeIndex(string theName) // ~JointWidget
        {
            for (int i = 0; i < mAttrNames.Length; ++i)
                if (mAttrNames[i] == theName) return i + (int)AnchorWidgetAttributes.end;

            return base.GetAttributeIndex(theName);
        } // ~JointWidget

        public override string GetAttributeName(int theIndex) // ~JointWidget
        {
            if (theIndex >= (int)AnchorWidgetAttributes.end && theIndex < (int)JointWidgetAttributes.end)
                return mAttrNames[theIndex - (int)AnchorWidgetAttributes.end];

            return base.GetAttributeName(theIndex);
        } // ~JointWidget

        public override int GetAttrubuteCount()
        {
            return (int)JointWidgetAttributes.end;
        }

        public override bool SetAttribute(int theIndex, string theValue)  // ~JointWidget
        {
            JointWidgetAttributes index = (JointWidgetAttributes)theIndex;
            switch (index)
            {
                case JointWidgetAttributes.begin:
                    // The offset is the only attribute this class adds.
                    mOffset = Common.Convert.ToVector(theValue);
                    return true;
            }
            return base.SetAttribute(theIndex, theValue);
        } // !JointWidget

        public override bool GetAttribute(int theIndex, ref string theValue) // ~JointWidget
        {
            JointWidgetAttributes index = (JointWidgetAttributes)theIndex;
            switch (index)
            {
                case JointWidgetAttributes.begin:
                    theValue = Common.Convert.ToString(mOffset);
                    return true;
            }
            return base.GetAttribute(theIndex, ref theValue);
        }

        public override bool IsDefaultAttribute(int _index) // ~JointWidget
        {
            JointWidgetAttributes index = (JointWidgetAttributes)_index;
            switch (index)
            {
                case JointWidgetAttributes.begin:
                    return mOffset == Geom2d.Vector.Empty;
                default:
                    return base.IsDefaultAttribute(_index);
            }
        } // ~JointWidget

    } // !JointWidget 
} // !Gui
