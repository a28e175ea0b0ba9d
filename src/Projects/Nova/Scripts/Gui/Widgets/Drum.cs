/*
 * Shows a drum that cycles through the frames of a sprite sheet and reports a Change event each
 * time it completes one full turn. Touch scrolling, mouse drags and the two lazily created side
 * buttons all add to _moveDelta, a count of pending frame steps. OnUpdate uses up this count one
 * frame at a time, at most _ImageFps steps a second, advancing ImageState. Every _nImageFrames
 * steps it fires Listener with +1 or -1. The frame count comes from the image's rows and columns
 * and is recomputed by _resetDrumState, which also clears any pending motion.
 */
using System;

using UnityEngine;

namespace Gui
{
    public class DrumWidget : Widget, Gui.Interfaces.ITouchScrollWidget
    {
        public const string TypeName = "drum";

        public DrumWidget()
        {
            if (this.GetType() == typeof(DrumWidget))
                this.Reset();
        }

        /// <summary>
        /// Raised with DrumEvent.Change and a boxed int of +1 when a full turn came from positive
        /// _moveDelta, or -1 for negative.
        /// </summary>
        public event DrumListener Listener;
        
        #region Scrollable
        void Gui.Interfaces.ITouchScrollWidget.OnTouchScroll(Geom2d.Vector thePosDelta)
        {
            // Only horizontal motion turns the drum.
            if (0 == thePosDelta.X)
                return;
            // Example: X = 10, fSpeed 0.5, 8 frames and imageSpeed 1 give _moveDelta -= 40, which
            // is 40 pending steps, or five full turns.
            _moveDelta -= thePosDelta.X * (float)fSpeed * _nImageFrames / (float)imageSpeed;
        }
        #endregion

        #region Binded Data - Image
        [BindAttribute("image")]
        public string imageId
        {
            get
            {
                return _imageId;
            }
            protected set
            {
                // Changing the id drops the cached image, so the mImage getter reloads it on next
                // access.
                if (_imageId == value)
                    return;
                _imageId = value;
                _mImage = null;
            }
        }
        [BindAttribute("image_cols")]
        public ushort imageCols
        {
            get
            {
                // An unbound count reads as 1. The nullable field lets mImage tell an explicit
                // value from the resource's own layout.
                return _imageCols ?? 1;
            }
            protected set
            {
                if (_imageCols == value)
                    return;

                _imageCols = value;
            }
        }
        [BindAttribute("image_rows")]
        public ushort imageRows
        {
            get
            {
                return _imageRows ?? 1;
            }
            protected set
            {
                if (_imageRows == value)
                    return;

                _imageRows = value;
            }
        }
        [BindAttribute("change_speed")]
        protected float fSpeed = 0.5f;
        [BindAttribute("inc_image")]
        public string incImageId
        {
            get
            {
                return _incImageId;
            }
            protected set
            {
                if (_incImageId == value)
                    return;
                _incImageId = value;
            }
        }
        [BindAttribute("inc_image_cols")]
        public ushort incImageCols
        {
            get
            {
                return _incImageCols ?? 1;
            }
            protected set
            {
                if (_incImageCols == value)
                    return;

                _incImageCols = value;
            }
        }
        [BindAttribute("inc_image_rows")]
        public ushort incImageRows
        {
            get
            {
                return _incImageRows ?? 1;
            }
            protected set
            {
                if (_incImageRows == value)
                    return;

                _incImageRows = value;
            }
        }
        [BindAttribute("dec_image")]
        public string decImageId
        {
            get
            {
                return _decImageId;
            }
            protected set
            {
                if (_decImageId == value)
                    return;
                _decImageId = value;
            }
        }
        [BindAttribute("dec_image_cols")]
        public ushort decImageCols
        {
            get
            {
                return _decImageCols ?? 1;
            }
            protected set
            {
                if (_decImageCols == value)
                    return;

                _decImageCols = value;
            }
        }
        [BindAttribute("dec_image_rows")]
        public ushort decImageRows
        {
            get
            {
                return _decImageRows ?? 1;
            }
            protected set
            {
                if (_decImageRows == value)
                    return;

                _decImageRows = value;
            }
        }
        [BindAttribute("image_speed")]
        public ushort imageSpeed
        {
            get
            {
                // Bound from "image_speed"; it is the divisor in OnTouchScroll, so larger values
                // make scrolling slower. An unbound value reads as 1.
                return _imageSpeed ?? 1;
            }
            protected set
            {
                if (_imageSpeed == value)
                    return;

                _imageSpeed = value;
            }
        }

        /// <summary>
        /// Created on first access and added as a child. Its image settings are read only then, so
        /// changing incImageId afterwards does not restyle an existing button.
        /// </summary>
        protected ButtonWidget incButton
        {
            get
            {
                if(null == _incButton)
                {
                    _incButton = new ButtonWidget();
                    _incButton.ImageId = incImageId;
                    _incButton.ImageCols = incImageCols;
                    _incButton.ImageRows = incImageRows;
                    _incButton.SetActualSize();
                    _incButton.Listener += OnButtonEvent;
                    AddChild<ButtonWidget>(_incButton);
                }
                return _incButton;
            }
        }
        protected ButtonWidget decButton
        {
            get
            {
                if(null == _decButton)
                {
                    _decButton = new ButtonWidget();
                    _decButton.ImageId = decImageId;
                    _decButton.ImageCols = decImageCols;
                    _decButton.ImageRows = decImageRows;
                    _decButton.SetActualSize();
                    _decButton.Listener += OnButtonEvent;
                    AddChild<ButtonWidget>(_decButton);
                }
                return _decButton;
            }
        }
        /// <summary>
        /// Built on first access by copying the resource image for imageId, so changing Cols or
        /// Rows does not touch the shared resource. Without an id it stays null.
        /// </summary>
        protected Graphics.Image mImage
        {
            get
            {
                if (null == _mImage)
                {
                    if (null != _imageId)
                    {
						_mImage = new Graphics.Image();
						_mImage.Copy(ResourceManager.Singleton.GetImage(imageId));
						
                        // Rows and columns are overridden only when bound; otherwise the copied
                        // image keeps its own frame layout.
                        if (null != _imageCols)
                            _mImage.Cols = imageCols;
                        if (null != _imageRows)
                            _mImage.Rows = imageRows;
                    }
                    Invalidate();
                }
                return _mImage;
            }
        }
        public uint ImageState
        {
            get
            {
                return _imageState;
            }
            protected set
            {
                _imageState = value;
                Invalidate();
            }
        }

        /// <summary>
        /// Pending frame steps: positive values advance ImageState, negative values move it back.
        /// OnUpdate brings it toward zero by one per step.
        /// </summary>
        private float _moveDelta = 0;
        private uint _imageState = 0;
        /// <summary>
        /// Frame count, rows times columns of mImage. Zero blocks all motion in OnUpdate.
        /// </summary>
        private uint _nImageFrames = 0;

        private int _nMovedFrames = 0;
        private float _cashedUpdateDelta = 0f;
        private const uint _ImageFps = 90;
        /// <summary>
        /// Per-tick growth rate of _fPressingFactor, so holding a button spins the drum ever
        /// faster.
        /// </summary>
        private const float _fPressingFactorD = 0.1f;
        private float _fPressingFactor = 0f;

        protected string _imageId = null;
        protected ushort? _imageCols = null;
        protected ushort? _imageRows = null;

        protected string _incImageId = null;
        protected ushort? _incImageCols = null;
        protected ushort? _incImageRows = null;

        protected string _decImageId = null;
        protected ushort? _decImageCols = null;
        protected ushort? _decImageRows = null;

        protected ushort? _imageSpeed = null;

        protected ButtonWidget _incButton = null;
        protected ButtonWidget _decButton = null;

        protected Graphics.Image _mImage = null;
        #endregion
		
        public override string GetTypeName()
        {
            return TypeName;
        }
        public override void OnUpdateState()
        {
            base.OnUpdateState();
            UpdateButtons();
        }

        public override void OnUpdateSequence()
        {
            if (null != mImage && mImage.IsValid)
            {
                Geom2d.Rect frame = mImage.GetFrameRect(_imageState);
                Geom2d.Rect area = WorldRect;

                // The frame is centred in the widget when the widget is larger. A 100-high area
                // with a 60-high frame is shifted down by 20 and narrowed to height 60.
                if (area.Height > frame.Height)
                {
                    int delta = area.Height - frame.Height;
                    delta >>= 1;

                    area.Height = frame.Height;
                    area.Position = new Geom2d.Vector(area.Position.X, area.Position.Y + delta);
                }
                if (area.Width > frame.Width)
                {
                    int delta = area.Width - frame.Width;
                    delta >>= 1;

                    area.Width = frame.Width;
                    area.Position = new Geom2d.Vector(area.Position.X + delta, area.Position.Y);
                }
                Graphics.Sequencer.PushImage(mSequence, area, mImage, frame);
            }
            base.OnUpdateSequence();
        }

        public override void Reset()
        {
            base.Reset();
            this.WantFocus = true;
        }

        public void UpdateButtons()
        {
            // Reading the properties creates both buttons on the first state update.
            incButton.SetActualSize();
            decButton.SetActualSize();
            int toppy = Height - incButton.Height;
            int lowy = Height - decButton.Height;
            decButton.Position = new Geom2d.Vector(0, toppy > 0 ? toppy >> 1 : 0);
            incButton.Position = new Geom2d.Vector(Width - decButton.Width, lowy > 0 ? lowy >> 1 : 0);
        }

        /// <summary>
        /// A click queues exactly one full turn in its direction. DownTick while held adds an
        /// ever-growing amount. Pressing or releasing the mouse stops any pending motion.
        /// </summary>
        private void OnButtonEvent(ButtonWidget theButton, ButtonEvent theEvent, object theParam)
        {
            if (ButtonEvent.Click == theEvent)
            {
                if (theButton == incButton)
                {
                    this._resetDrumState();
                    _moveDelta = _nImageFrames;
                }
                else if(theButton == decButton)
                {
                    this._resetDrumState();
                    _moveDelta = -_nImageFrames;
                }
            }
            else if (ButtonEvent.DownTick == theEvent)
            {
                if (theButton == incButton)
                {
                    _moveDelta += _nImageFrames * _fPressingFactor;
                }
                else if(theButton == decButton)
                {
                    _moveDelta += -_nImageFrames * _fPressingFactor;
                }
                // theParam is unboxed as a float here, so DownTick must carry a boxed float or the
                // cast throws.
                _fPressingFactor += _fPressingFactorD * (float)theParam;
            }
            else if ((ButtonEvent.MouseUp == theEvent) || (ButtonEvent.MouseDown == theEvent))
            {
                _moveDelta = 0;
                _fPressingFactor = 0f;
            }
        }
        /// <summary>
        /// Clears all motion and recomputes the frame count from the current image. Because
        /// ImageState goes back to 0, each new interaction starts from the first frame.
        /// </summary>
        private void _resetDrumState()
        {
            this.ImageState = 0;
            this._moveDelta = 0;
            this._nImageFrames = (null == this.mImage) ? 0u : (uint)(this.mImage.Rows * this.mImage.Cols);
            this._nMovedFrames = 0;
            this._cashedUpdateDelta = 0f;
        }

        private Geom2d.Vector? _lastPos = null;
        public override void MouseButtonDown(KeyCode theKey, Geom2d.Vector thePos)
        {
            // A press stops the drum and starts drag tracking from this point.
            base.MouseButtonDown(theKey, thePos);
            this._lastPos = thePos;

            this._resetDrumState();
        }
        public override void MouseDrag(Geom2d.Vector thePos)
        {
            base.MouseDrag(thePos);

            if (null != this._lastPos)
            {
                // Dragging right gives a negative X, so _moveDelta grows and the drum advances.
                this.onScroll(this._lastPos.Value - thePos);
            }

            this._lastPos = thePos;
        }

        private int _cacheChange = 0;
        public override void OnUpdate(float theDelta)
        {
            base.OnUpdate(theDelta);
            // Until an image with frames exists this keeps re-reading the frame count each update
            // and does nothing else.
            if (0 == this._nImageFrames)
            {
                this._resetDrumState();
                return;
            }
            Int16 change = 0;
            // Only a full pending step counts: values between -1 and 1 are left as they are.
            if (_moveDelta >= 1)
                change = -1;
            else if (_moveDelta <= -1)
                change = 1;

            if (change != 0)
            {
                _cashedUpdateDelta += theDelta;
                // Time builds up until 1/90 s has passed, so at most one frame step happens per
                // update and at most 90 a second.
                if (_cashedUpdateDelta < (1f / _ImageFps))
                    return;
                _cashedUpdateDelta = 0f;

                _moveDelta += change;
                ++this._nMovedFrames;
                // After _nImageFrames steps in a row the drum has made a full turn, and the
                // listener hears the direction, the opposite of change.
                if(this._nImageFrames == this._nMovedFrames)
                {
                    this._nMovedFrames = 0;
                    if (Listener != null)
                        Listener(this, DrumEvent.Change, -change);
                }

                // Adding _nImageFrames before the modulo keeps the unsigned value from wrapping.
                // With 8 frames, state 0 and change 1 gives (0+8-1)%8 = 7.
                ImageState = (ushort)((ImageState + _nImageFrames - change) % _nImageFrames);
            }
        }

        private void onScroll(Geom2d.Vector thePos)
        {
            // The scroll handler is an explicit interface implementation, so it can only be
            // reached through the interface.
            var scrollable = this as Gui.Interfaces.ITouchScrollWidget;
            scrollable.OnTouchScroll(thePos);
        }

        public delegate void DrumListener(DrumWidget theWidget, DrumEvent theEvent, object theParam);
    }
}
