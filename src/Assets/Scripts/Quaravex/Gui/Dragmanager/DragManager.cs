/*
 * Runs at most one drag-and-drop operation at a time through a shared instance. Start records the
 * source and data, requests render geometry, sets up the dragged image and notifies the listener.
 * Drop or Cancel then notifies as well, clears that state and frees the geometry. While a drag is
 * active, GUI manager events move the image with the mouse and set the cursor by whether the
 * hovered widget accepts drops. They also end the drag on button release once the pointer has left
 * the source, and redraw the image on each render.
 */
using System.Collections.Generic;
using Common;
using Geom2d;
using Graphics;

namespace Gui
{
    public class DragManager
    {
        public static DragManager Singleton = new DragManager();
        
        protected DragListener mListener;
        protected IDragDropElement mSource;
        protected object mData;
        protected bool mDrag;
        /// <summary>
        /// Set when the hovered widget changes after Start. Until then a button release is ignored,
        /// so releasing over the starting widget does not end the drag.
        /// </summary>
        protected bool mLeaveSource;
        /// <summary>
        /// True from Start until the posted OnDelayStartDrag runs. While it is true, a mouse press
        /// only moves the image and neither drops nor cancels.
        /// </summary>
        protected bool mFrigid = true;
        /// <summary>
        /// -1 means no geometry is held. Drop and Cancel free the geometry and reset this to -1.
        /// </summary>
        protected int mGeometryId = -1;
        protected ImageRect mImage = ImageRect.Empty;
        protected ImageRect mBackgroundImage = ImageRect.Empty;
        /// <summary>
        /// Half the image size, subtracted from the mouse position so the image is centred on the
        /// cursor.
        /// </summary>
        protected Vector mHotSpot = Vector.Empty;

        protected DragManager()
        {
            // Subscribes once for the shared instance's lifetime. OnManagerEvent ignores every
            // event while no drag is active.
            Manager.Singleton.Listener += OnManagerEvent;
        }

        public bool IsDrag
        {
            get { return mDrag; }
        }

        public object DragData
        {
            get { return mData; }
        }

        /// <summary>
        /// Слушатель событий драг-н-дропа
        /// </summary>
        public DragListener Listener
        {
            get { return mListener; }
            set { mListener = value; }
        }

        protected void OnManagerEvent(Manager theManager, ManagerEvent theEvent, object theParam0, object theParam1)
        {
            if (!mDrag) return;

            switch (theEvent)
            {
                case ManagerEvent.OverWidgetChanged:
                    UpdateCursor(theParam0 as IDragDropElement);
                    mLeaveSource = true;
                    break;
                case ManagerEvent.MouseButtonUp:
                    if (!mLeaveSource) break;
                    var target = theManager.OverWidget as IDragDropElement;
                    if (target != null && target.AllowDrop)
                    {
                        Drop(target);
                    }
                    else
                    {
                        Cancel();
                    }
                    break;
                case ManagerEvent.MouseButtonDown:
                    // Repositions before the frigid check, so even a press that is ignored keeps
                    // the image under the cursor.
                    mImage.Position = theManager.ScaledMousePosition - mHotSpot;
                    if (mFrigid) break;
                    target = theManager.OverWidget as IDragDropElement;
                    if (target != null && target.AllowDrop)
                    {
                        Drop(target);
                    }
                    else
                    {
                        Cancel();
                    }
                    break;
                case ManagerEvent.MouseMove:
                    mImage.Position = theManager.ScaledMousePosition - mHotSpot;

                    // The background frame is 4 units larger than the image in each dimension, so
                    // it sits 2 units up and left of the image to frame it evenly.
                    if (mBackgroundImage != ImageRect.Empty)
                    {
                        mBackgroundImage.Position = mImage.Position;
                        mBackgroundImage.Position -= new Vector(2, 2);
                    }
                    break;
                case ManagerEvent.Render:
                    var images = new List<ImageRect>();
                    images.Add(mImage);
                    if (mBackgroundImage != ImageRect.Empty)
                    {
                        images.Add(mBackgroundImage);
                    }
                    // Sends the whole image list again on every render, with the background after
                    // the image.
                    BatchedRender.Instance.SetImageRectList(mGeometryId, images, Rect.Empty);
                    break;
            }
        }

        /// <summary>
        /// Callback for the command that Start posts. From this point a press can end the drag, and
        /// the cursor is set for the widget currently under the mouse.
        /// </summary>
        protected void OnDelayStartDrag(object theSender, object theData)
        {
            mFrigid = false;
            UpdateCursor(Gui.Manager.Singleton.OverWidget as IDragDropElement);
        }

        public bool Start(IDragDropElement theSource, object theData, string theImageId, bool needBorder)
        {
            return Start(theSource, theData, theImageId, Geom2d.Size.Empty, needBorder);
        }

        public bool Start(IDragDropElement theSource, object theData, string theImageId, Geom2d.Size theSize, bool needBorder)
        {
            // Refuses null source or data, and any second drag while one is active. In these cases
            // it returns false without changing any state.
            if (theSource == null || theData == null || mDrag) return false;

            mSource = theSource;
            mData = theData;
            mDrag = true;
            mLeaveSource = false;
            mGeometryId = BatchedRender.Instance.RequestGeometryId("DragManger");
            // SetImage's result is not checked, so a missing image still starts the drag with
            // empty image rects.
            SetImage(theImageId, theSize, needBorder);

            if (mListener != null)
                mListener(DragEvent.Start, theData);

            // Reset here because a previous drag's delayed callback leaves it false, and neither
            // Drop nor Cancel resets it.
            mFrigid = true;
            CommandManager.Singleton.Post(OnDelayStartDrag, this);

            // While a tutorial runs, its tooltip form is closed; the arrow form is closed only
            // when no tooltip was closed.
            if (TutorialManager.Singleton.Started)
            {
                bool tutClosed = TutorialToolTipForm.Close();
                if(!tutClosed)
                    TutorialArrowForm.Close();
            }

            return true;
        }


        /// <summary>
        /// Returns false when no drag is active. Otherwise it calls Cancel and reports true, even
        /// if Cancel declined because a tutorial is running.
        /// </summary>
        public bool Stop()
        {
            if (!mDrag) return false;

            Cancel();
            return true;
        }

        /// <summary>
        /// Calls the target first, so OnDragDrop can still read DragData and IsDrag. The listener
        /// gets the saved droppedData because mData is null by then. AllowDrop and mDrag are not
        /// checked here; the event handler checks AllowDrop before calling.
        /// </summary>
        public bool Drop(IDragDropElement theTarget)
        {
            theTarget.OnDragDrop(mData);

            var droppedData = mData;
            mSource = null;
            mData = null;
            mImage = ImageRect.Empty;
            mDrag = false;
            if (mGeometryId != -1)
            {
                BatchedRender.Instance.FreeGeometryId(mGeometryId);
                mGeometryId = -1;
            }

            if (mListener != null)
                mListener(DragEvent.Drop, droppedData);

            Manager.Singleton.UpdateCursor();

            if (TutorialManager.Singleton.Started)
            {
                bool tutClosed = TutorialToolTipForm.Close();
                if (!tutClosed)
                    TutorialArrowForm.Close();
            }
            return true;
        }

        /// <summary>
        /// While a tutorial runs, the cancel is refused and the drag stays active. The source is
        /// notified first, then the listener, and then state is cleared. mSource must be non-null,
        /// which holds whenever a drag is active.
        /// </summary>
        protected bool Cancel()
        {
            if (TutorialManager.Singleton.Started) return false;

            mSource.OnDragCancel(mData);

            if (mListener != null)
                mListener(DragEvent.Cancel, mData);

            mSource = null;
            mData = null;
            mImage = ImageRect.Empty;
            mDrag = false;
            if (mGeometryId != -1)
            {
                BatchedRender.Instance.FreeGeometryId(mGeometryId);
                mGeometryId = -1;
            }

            Manager.Singleton.UpdateCursor();
            return true;
        }

        protected bool SetImage(string theImageId, Geom2d.Size theSize, bool needBorder)
        {

            var image = ResourceManager.Singleton.GetImage(theImageId);
            if (image == null)
            {
                mImage = ImageRect.Empty;
                mBackgroundImage = ImageRect.Empty;
                return false;
            }
            Geom2d.Rect texRect = image.GetFrameRect(0);
            if (theSize.IsEmpty) theSize = texRect.Size;
            // An empty theSize takes the frame's size. The hotspot halves each dimension with >>
            // 1; for example, 64x48 gives 32,24.
            mHotSpot.Set(theSize.Width >> 1, theSize.Height >> 1);

            mImage.Texture = image.Texture;
            mImage.TexRect = texRect;
            mImage.NormalizeTexCoords();
            mImage.color = UnityEngine.Color.white;
            mImage.Size = theSize;
            if (!needBorder)
            {
                mImage.Position = Gui.Manager.Singleton.ScaledMousePosition - mHotSpot;
                mBackgroundImage = ImageRect.Empty;
                return true;
            }
            if (Gui.Manager.Singleton.OverWidget != null)
            {
                mImage.Position = Gui.Manager.Singleton.OverWidget.Position;
                for (Widget aWidget = Gui.Manager.Singleton.OverWidget.Parent; aWidget != null; aWidget = aWidget.Parent)
                {
                    mImage.Position += aWidget.Position;
                }
            }
            else
            {
                mImage.Position = Gui.Manager.Singleton.ScaledMousePosition - mHotSpot;

            }


            // The drag_background image is loaded only when no background is held. Later bordered
            // drags reuse it and only resize and move it; a drag without a border clears it.
            if (mBackgroundImage == ImageRect.Empty)
            {
                var image1 = ResourceManager.Singleton.GetImage("drag_background");
                if (image1 == null)
                {
                    mBackgroundImage = ImageRect.Empty;
                }
                else
                {
                    Geom2d.Rect texRect1 = image1.GetFrameRect(0);
                    if (theSize.IsEmpty) theSize = texRect.Size;

                    mBackgroundImage.Texture = image1.Texture;
                    mBackgroundImage.TexRect = texRect1;
                    mBackgroundImage.NormalizeTexCoords();
                    mBackgroundImage.color = UnityEngine.Color.white;
                    mBackgroundImage.Size = theSize;
                    mBackgroundImage.Position = mImage.Position;
                    // Growing the background by 4 in each dimension matches the 2-unit shift up
                    // and left, giving an even 2-unit margin on every side.
                    mBackgroundImage.Width += 4;
                    mBackgroundImage.Height += 4;
                    mBackgroundImage.Position -= new Vector(2, 2);
                }

            }
            else
            {
                mBackgroundImage.Size = theSize;
                mBackgroundImage.Position = mImage.Position;
                mBackgroundImage.Width += 4;
                mBackgroundImage.Height += 4;
                mBackgroundImage.Position -= new Vector(2, 2);
            }


            // On the bordered path, the image finally sits at the mouse position minus the
            // hotspot, with the background 2 units up and left of it.
            mImage.Position = Gui.Manager.Singleton.ScaledMousePosition - mHotSpot;
            mBackgroundImage.Position = mImage.Position;
            mBackgroundImage.Position -= new Vector(2, 2);

            return true;
        }

        /// <summary>
        /// Shows the take cursor over a widget that accepts drops. Elsewhere it shows the cancel
        /// cursor, including when no widget is under the mouse (null).
        /// </summary>
        protected void UpdateCursor(IDragDropElement theElement)
        {
            if (theElement != null && theElement.AllowDrop)
            {
                CursorManager.Singleton.SetCursor("kg_take");
            }
            else
            {
                CursorManager.Singleton.SetCursor("cancel");
            }
        }
    }
}
