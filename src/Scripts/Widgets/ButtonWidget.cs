/*
 * Turns a rich-text widget into a button. It derives a state from the enabled, mouse and Pressed
 * flags, draws the matching frame of its image before the text, and reports input as ButtonEvents.
 * Mouse overrides invalidate the widget and raise events through raiseButtonEvent, which calls the
 * form first and then Listener. Each state update recomputes the state with GetState. On entering
 * or leaving Pressed, it shifts the text indent, and optionally the children, by the press offset
 * before storing the state in mState. While blinking, a blink strategy can override the drawn
 * state through visualState.
 */
namespace Gui {
using Common;
using Geom2d;
using Graphics;
using UnityEngine;
using Rect = Geom2d.Rect;

public class ButtonWidget : RichTextWidget, IBlinker, IToolTipOwner {

    public const string TypeName = "button";

    protected string mImageId = string.Empty;
    /// <summary>
    /// Frame-grid image whose frames GetStateRect indexes by ButtonState value.
    /// </summary>
    protected Image mImage = new Image();
    protected ButtonState mState = ButtonState.Normal;
    /// <summary>
    /// Forces the Pressed state regardless of the mouse, as GetState shows.
    /// </summary>
    protected bool mPressed = false;
    protected ToolTipData mToolTip = new ToolTipData();
    protected Vector mPressOffset = Vector.Empty;

    [BindAttribute("image")]
    public string ImageId {
        get { return mImageId; }
        set
        {
            mImageId = value;
            mImage.Copy(ResourceManager.Singleton.GetImage(mImageId));
            Invalidate();
        }
    }
    [BindAttribute("image_cols")]
    public uint ImageCols
    {
        get { return mImage == null ? 0 : mImage.Cols; }
        set
        {
            if (mImage != null)
            {
                mImage.Cols = value;
                Invalidate();
            }
        }
    }
    [BindAttribute("image_rows")]
    public uint ImageRows
    {
        get { return mImage == null ? 0 : mImage.Rows; }
        set
        {
            if (mImage != null)
            {
                mImage.Rows = value;
                Invalidate();
            }
        }
    }

    public Image Image {
        get { return mImage; }
        set {
            mImage.Copy(value);
            Invalidate();
        }
    }
    public bool Pressed {
        get { return mPressed; }
        set {
            if (mPressed != value)
            {
                mPressed = value;
                Invalidate();
            }
        }
    }

    public ButtonListener Listener { get; set; }

    /// <summary>
    /// When false, children are moved by the press offset together with the text.
    /// </summary>
    [BindAttribute("ignore_childs")]
    public bool ignoreChilds = true;

    public ButtonState state {
        get {
            return this.GetState();
        }
    }

    /// <summary>
    /// Set by the default blink strategy while it runs, so drawing uses visualState instead of
    /// mState.
    /// </summary>
    private bool _fixedVisualState = false;
    private ButtonState _visualState = ButtonState.Normal;

    /// <summary>
    /// A disabled button always shows Disable, whatever the blink strategy sets.
    /// </summary>
    private ButtonState visualState {
        get {
            return mState == ButtonState.Disable ? mState : _visualState;
        }
        set {
            _visualState = value;
        }
    }

    bool _blinking = false;
    public bool blinking
    {
        get
        {
            return _blinking;
        }
        set
        {
            _blinking = value;
            if ( _blinking )
            {
                this.startBlink();
            }
            else
            {
                this.stopBlink();
            }
        }
    }

    public BlinkStrategy blinkStrategy { get; set; }

    public ButtonWidget() : base() {
        if (GetType() == typeof(ButtonWidget))
        {
            Reset();
        }
    }
    [BindAttribute("press_offset")]
    public Vector PressOffset {
        get { return mPressOffset; }
        set {
            if (mPressOffset != value)
            {
                mPressOffset = value;
                InvalidateText();
            }
        }
    }

    [BindAttribute("tooltip")]
    public string TooltipText {
        get { return mToolTip == null ? string.Empty : mToolTip.TextId; }
        set { if (mToolTip != null) mToolTip.TextId = value; }
    }

    public ToolTipData ToolTip {
        get { return mToolTip; }
    }

    public override string GetTypeName() {
        return TypeName;
    }

    public override Widget Copy(Widget theWidget) {
        base.Copy(theWidget);
        ButtonWidget widget = theWidget as ButtonWidget;
        if (widget != null) {
            mImageId = widget.ImageId;
            mImage.Copy(widget.Image);
            mPressOffset = widget.PressOffset;
        }
        return this;
    }

    [BindAttribute("sound")]
    public string sound = null;

    public override void Reset() {
        base.Reset();

        mImageId = string.Empty;
        mImage.Reset();

        TextHorzAlign = HorzAlign.center;
        TextVertAlign = VertAlign.center;
        mState = ButtonState.Normal;
        // Default press: while pressed, 1 is added to the left and top text indent and taken from
        // the right and bottom.
        mPressOffset.Set(1, 1);
        Listener = null;
    }

    public override Size GetActualSize() {
        if (!mImage.IsValid)
        {
            return base.GetActualSize();
        }
        return mImage.GetFrameRect(0).Size;
    }

    public override Widget Clone() {
        return new ButtonWidget().Copy(this);
    }
    
    public override void OnUpdateState() {
        base.OnUpdateState();
        // mState is assigned here after the base update. Subclasses that compare against the
        // previous state must do that before calling this method.
        UpdateButtonState();
    }
    public override void OnUpdateSequence() {
        if (mImage != null && mImage.IsValid) {
            // During blinking, visualState picks the frame; otherwise the stored state does.
            Sequencer.PushImage(mSequence, WorldRect, mImage, GetStateRect(_fixedVisualState ? this.visualState : mState));
        }
        base.OnUpdateSequence();
    }

    public override void OnUpdate(float theDelta) {
        base.OnUpdate(theDelta);

        if ( mState == ButtonState.Pressed )
        {
            // DownTick fires on every update while the button is pressed, with the frame delta as
            // its parameter.
            raiseButtonEvent(ButtonEvent.DownTick, theDelta);
        }

        if ( this.blinking && blinkStrategy != null )
        {
            blinkStrategy.update(theDelta);
        }
    }

    public override void MouseMove(Vector thePos) {
        base.MouseMove(thePos);

        raiseButtonEvent(ButtonEvent.MouseMove, (object) thePos);
    }

    public override void MouseDrag(Vector thePos) {
        base.MouseDrag(thePos);

        this.raiseButtonEvent(ButtonEvent.MouseDrag, (object) thePos);
    }

    public override void MouseEnter() {
        base.MouseEnter();
        Invalidate();
        this.raiseButtonEvent(ButtonEvent.MouseEnter, null);
    }

    public override void MouseLeave() {
        base.MouseLeave();
        Invalidate();
        this.raiseButtonEvent(ButtonEvent.MouseLeave, null);
    }

    public override void MouseButtonDown(KeyCode theKey, Vector thePos) {
        base.MouseButtonDown(theKey, thePos);
        Invalidate();

        // MouseDown is reported only when the button is enabled and the pointer is over it.
        if (mWorldEnabled && mIsMouseOver) {
            this.raiseButtonEvent(ButtonEvent.MouseDown, thePos);
        }
    }

    public override void MouseButtonUp(KeyCode theKey, Vector thePos) {
        base.MouseButtonUp(theKey, thePos);
        Invalidate();

        if (mWorldEnabled) {
            this.raiseButtonEvent(ButtonEvent.MouseUp, thePos);
            // Click needs the pointer to still be over the button at release; releasing elsewhere
            // gives only MouseUp.
            if (mIsMouseOver)
            {
                this.raiseButtonEvent(ButtonEvent.Click, thePos);
            }
        }
    }

    public override void MouseWheel(float theValue) {
        base.MouseWheel(theValue);
        this.raiseButtonEvent(ButtonEvent.MouseWheel, theValue);
    }

    /// <summary>
    /// Priority: Disable first, then Pressed (mouse down over the button, or the Pressed flag),
    /// then Active on hover, else Normal.
    /// </summary>
    virtual protected ButtonState GetState() {
        if (!mWorldEnabled) {
            return ButtonState.Disable;
        }
        else if (mIsMouseDown && mIsMouseOver || mPressed) {
            return ButtonState.Pressed;
        }
        else if (mIsMouseOver) {
            return ButtonState.Active;
        }
        return ButtonState.Normal;
    }

    virtual protected Rect GetStateRect(ButtonState theState) {
        if (mImage == null && !mImage.IsValid) {
            return Rect.Empty;
        }
        // The state's integer value is the frame index; a zero-width or zero-height frame falls
        // back to frame 0.
        Rect rect = mImage.GetFrameRect((uint) theState);
        if (rect.Width == 0 || rect.Height == 0) {
            return mImage.GetFrameRect(0);
        }
        return rect;
    }

    protected void UpdateButtonState() {
        ButtonState state = GetState();
        // Example: TextIndent (4,4,4,4) with offset (1,1) becomes (5,5,3,3) on press and returns
        // to (4,4,4,4) on release. Children, if included, move by the offset and then by its
        // negation.
        if (state == ButtonState.Pressed && mState != ButtonState.Pressed) {
            if ( ! ignoreChilds ) { _shiftChilds(mPressOffset); }
            RectIndent indent = TextIndent;
            indent.Left += mPressOffset.x;
            indent.Top += mPressOffset.y;
            indent.Right -= mPressOffset.x;
            indent.Bottom -= mPressOffset.y;
            TextIndent = indent;
        }
        if (state != ButtonState.Pressed && mState == ButtonState.Pressed) {
            if ( ! ignoreChilds ) { _shiftChilds( - mPressOffset ); }
            RectIndent indent = TextIndent;
            indent.Left -= mPressOffset.x;
            indent.Top -= mPressOffset.y;
            indent.Right += mPressOffset.x;
            indent.Bottom += mPressOffset.y;
            TextIndent = indent;
        }

        mState = state;
    }

    private void _shiftChilds(Vector offset)
    {
        ForEachChild(false, (Widget child) =>
        {
            child.Position += offset;
        });
    }

    public void raiseButtonEvent(ButtonEvent buttonEvent, object eventParam)
    {
        // The form handler runs before Listener, and either may be absent.
        if(form != null) { form.OnButtonEvent(this, buttonEvent, eventParam); }
        if(Listener != null) { Listener(this, buttonEvent, eventParam); }
    }

    /// <summary>
    /// Builds a toggle that switches visualState between Active and Normal and forces a state
    /// update each time. It fixes the visual state while running and releases it on stop. If
    /// FindWidget finds an AnimationWidget named "blink", the toggle is combined with an animation
    /// strategy in a composite. The result is returned, not assigned to blinkStrategy.
    /// </summary>
    public virtual BlinkStrategy makeDefaultBlinkStrategy()
    {
        GenericToggleBlinkStrategy gts = new GenericToggleBlinkStrategy();
        gts.onStarting = () => _fixedVisualState = true;
        gts.highlightAction = () =>
        {
            visualState = ButtonState.Active;
            UpdateState(Widget.UpdateOptions.Force);
        };
        gts.nohighlightAction = () =>
        {
            visualState = ButtonState.Normal;
            UpdateState(Widget.UpdateOptions.Force);
        };
        gts.onStopped = () => _fixedVisualState = false;

        var animation_blink = FindWidget<AnimationWidget>(w => w.Name == "blink" );
        if ( animation_blink == null )
        {
            return gts;
        }

        var aniStrategy = new AnimationBlinkStrategy(animation_blink);

        var cbStrategy = new CompositeBlinkStrategy();
        cbStrategy.AddComponent(gts);
        cbStrategy.AddComponent(aniStrategy);
        return cbStrategy;
    }

    bool IToolTipOwner.IsMouseOver
    {
        get { return IsMouseOver; }
    }
}

}
