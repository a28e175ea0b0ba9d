/*
 * Bridges Unity input and rendering to the GUI Manager singleton each frame. Update advances the
 * goto and command managers, pushes screen size, scale factor and mode to Manager, then forwards
 * mouse buttons, typed characters and keys, while LateUpdate lets Manager update its own state
 * from those events. OnGUI draws only on Repaint: Manager draws into Render, then BatchedRender
 * draws with a 1/scale-factor matrix and the cursor is drawn last. Click counting and key-repeat
 * timers live in static arrays indexed alongside their key lists, and the touch methods turn touch
 * phases into Mouse0 presses, clicks, pointer moves and inertial scrolling.
 */
using System;
using System.Linq;
using UnityEngine;
using Gui;
using Geom2d;
using Graphics;

public class GuiSystem : MonoBehaviour {
    /// <summary>
    /// BoundVisibility, ElementVisibility and RedrawHighlight add border or highlight flags to the
    /// batched draw in OnGUI; DrawTextArea is copied into FormattedText by Update.
    /// </summary>
    public bool BoundVisibility;
    public bool ElementVisibility;
    public bool RedrawHighlight;
    public bool DrawTextArea;

    protected Camera mCamera;

    /// <summary>
    /// On key down the repeat timer starts at KeyRepeatTime - KeyWaitTime = -0.4, so a held key
    /// first repeats once it has gained more than 0.1 s, about 0.5 s after the press, then roughly
    /// every 0.1 s.
    /// </summary>
    public float KeyWaitTime = 0.5f;
    public float KeyRepeatTime = 0.1f;
    /// <summary>
    /// After a release a button waits this long before its click is reported; a new press inside
    /// the window raises the click count instead of restarting it.
    /// </summary>
    public float ClickUpDownTime = 0.1f;
    /// <summary>
    /// A touch held at least this long is never turned into a tap.
    /// </summary>
    private float _longClickUpDownTime = 0.4f;
    /// <summary>
    /// A touch that counted as moved still becomes a tap if its end lies closer than this to its
    /// start.
    /// </summary>
    public int DeltaClickMove = 6;
    /// <summary>
    /// Compared against the squared distance, so a move of 3 pixels (9 &gt; 4) already counts as
    /// moved.
    /// </summary>
    private const int _iErrorMove = 4;

    public Gui.Resolution ForceResolution = Gui.Resolution.RES_ANY;

    /// <summary>
    /// The three HD thresholds must all be met for HDMode.
    /// </summary>
    public static int scalableResWidth = 1600;
    public static int scalableResHeight = 1000;
    public static float scalableDpi = 200;
    public static float scaleFactor = 0.5f;

    static private string InputString { get { return Input.inputString; } }

    /// <summary>
    /// Per-button state for turning presses and releases into delayed, counted clicks.
    /// </summary>
    protected class MouseKeyData {
        public KeyCode Key;
        public float Time;
        public int ClickCount;
        public bool Pressed;

        public MouseKeyData(KeyCode key) {
            Key = key;
            Time = 0f;
            ClickCount = 0;
            Pressed = false;
        }
    }

    /// <summary>
    /// Index 0 (Mouse0) is the button the touch code drives.
    /// </summary>
    protected static readonly MouseKeyData[] mMouseKeys = { 
        new MouseKeyData(KeyCode.Mouse0), 
        new MouseKeyData(KeyCode.Mouse1), 
        new MouseKeyData(KeyCode.Mouse2), 
        new MouseKeyData(KeyCode.Mouse3), 
        new MouseKeyData(KeyCode.Mouse4), 
        new MouseKeyData(KeyCode.Mouse5), 
        new MouseKeyData(KeyCode.Mouse6)
    };

    protected static readonly KeyCode[] mKeys = new KeyCode[] {
        KeyCode.Backspace, KeyCode.Tab, KeyCode.Clear, KeyCode.Pause,
        KeyCode.Escape, KeyCode.Space, KeyCode.Exclaim,
		KeyCode.DoubleQuote, KeyCode.Hash, KeyCode.Dollar,
		KeyCode.Ampersand, KeyCode.Quote, KeyCode.LeftParen, KeyCode.RightParen,
		KeyCode.Asterisk, KeyCode.Plus, KeyCode.Comma, KeyCode.Minus, KeyCode.Period, KeyCode.Slash,
		KeyCode.Alpha0, KeyCode.Alpha1, KeyCode.Alpha2, KeyCode.Alpha3, KeyCode.Alpha4, KeyCode.Alpha5, KeyCode.Alpha6, KeyCode.Alpha7, KeyCode.Alpha8, KeyCode.Alpha9, 
		KeyCode.Colon, KeyCode.Semicolon, KeyCode.Less,
		KeyCode.Equals, KeyCode.Greater, KeyCode.Question,
		KeyCode.At, // 64
		KeyCode.LeftBracket, // 91
		KeyCode.Backslash,
		KeyCode.RightBracket, KeyCode.Caret, KeyCode.Underscore, KeyCode.BackQuote,
		KeyCode.A, KeyCode.B, KeyCode.C, KeyCode.D, KeyCode.E, KeyCode.F,
		KeyCode.G, KeyCode.H, KeyCode.I, KeyCode.J, KeyCode.K,
		KeyCode.L, KeyCode.M, KeyCode.N, KeyCode.O, KeyCode.P,
		KeyCode.Q, KeyCode.R, KeyCode.S, KeyCode.T, KeyCode.U,
		KeyCode.V, KeyCode.W, KeyCode.X, KeyCode.Y, KeyCode.Z,
		KeyCode.Delete,
		KeyCode.Keypad0, KeyCode.Keypad1, KeyCode.Keypad2, KeyCode.Keypad3, KeyCode.Keypad4, KeyCode.Keypad5, KeyCode.Keypad6, KeyCode.Keypad7, KeyCode.Keypad8, KeyCode.Keypad9,
		KeyCode.KeypadPeriod, KeyCode.KeypadDivide, KeyCode.KeypadMultiply, KeyCode.KeypadMinus, KeyCode.KeypadPlus, KeyCode.KeypadEnter, KeyCode.KeypadEquals,
		KeyCode.UpArrow, KeyCode.DownArrow, KeyCode.RightArrow, KeyCode.LeftArrow,
		KeyCode.Insert, KeyCode.Home, KeyCode.End, KeyCode.PageUp, KeyCode.PageDown,
		KeyCode.F1, KeyCode.F2, KeyCode.F3, KeyCode.F4, KeyCode.F5, KeyCode.F6, KeyCode.F7, KeyCode.F8, KeyCode.F9, KeyCode.F10, KeyCode.F11, KeyCode.F12, KeyCode.F13, KeyCode.F14, KeyCode.F15,
		KeyCode.Numlock, KeyCode.CapsLock, KeyCode.ScrollLock,
		KeyCode.RightShift, KeyCode.LeftShift, KeyCode.RightControl, KeyCode.LeftControl, KeyCode.RightAlt, KeyCode.LeftAlt, KeyCode.RightApple, KeyCode.LeftApple, KeyCode.LeftWindows, KeyCode.RightWindows,
		KeyCode.AltGr, KeyCode.Help, KeyCode.Print, KeyCode.SysReq, KeyCode.Break,
		KeyCode.Return
    };
    /// <summary>
    /// Repeat timers, one per entry of mKeys at the same index.
    /// </summary>
    protected static readonly float[] mKeyTimes = new float[mKeys.Length];

    public static bool ShouldRescale {
        get {
            // True whenever the factor from getScaleFactor differs from 1.
            return Math.Abs(getScaleFactor() - 1) > float.Epsilon;
        }
    }

    public static bool HDMode {
        get {
            return Screen.dpi >= scalableDpi && Screen.width >= scalableResWidth && Screen.height >= scalableResHeight;
        }
    }

    public static bool IsSmallScreen {
        get {
            // Screen diagonal in inches. Example: 1280x720 at 320 dpi gives sqrt(1638400 + 518400)
            // = 1468.6 pixels, which is 4.6 inches, so small; with dpi 0 the quotient is infinity
            // and the result is false.
            return Math.Sqrt(Screen.width * Screen.width + Screen.height * Screen.height) / Screen.dpi <= 7;
        }
    }

    public static float getScaleFactor() {
        // The small-screen check comes first, so a device that is both small and HD gets the
        // small-screen factor. Example: 1280x720 gives max(0.625, 0.667) = 0.667, while 640x400
        // gives 1.25, clamped to 1 so small displays are never enlarged.
        if (IsSmallScreen)
        {
            // To get a 800 x 480 virtual display in landscape orientation.
            return Math.Min(Math.Max(800f / Screen.width, 480f / Screen.height), 1);
        } else if (HDMode) {
            return 0.5f;
        } else {
            return 1;
        }
    }

    void Start()
    {
        
        // If the GameCore camera sits on another object, that object is deactivated.
        mCamera = GetComponent<Camera>();
        if (GameCore._camera != null && GameCore._camera.gameObject != null && gameObject != GameCore._camera.gameObject)
        {
            GameCore._camera.gameObject.active = false;
        }
        // Sets the global shader colour _Tone to white.
        Shader.SetGlobalColor("_Tone", new Color(1f, 1f, 1f));
    }

	float _scrollTimeAcc;
	bool _bFirstTouch;
	float scrollInertiaParam = -1;
	float scrollInertiaTime = 0.5f;
	Vector _scrollImpulse = Vector.Empty;
    TouchInfo _singleTouchInfo = new TouchInfo();

    void Update()
    {
        // Order inside Update: logic and command updates, screen checks, then mouse, characters
        // and keys, with all input delivered before LateUpdate runs.
        float lt = Time.deltaTime;
        Goto.GotoManager.instance.logicFrame(lt);
		Common.CommandManager.Singleton.Update(lt);

        Manager.Singleton.CheckScreenResolution(new Size(Screen.width, Screen.height), getScaleFactor());
        Manager.Singleton.CheckScreenMode(Screen.fullScreen);
        Manager.Singleton.ForceResolution(ForceResolution);

        // All text is invalidated only when the flag changes, not every frame.
        if (FormattedText.DrawTextArea != DrawTextArea) {
            FormattedText.DrawTextArea = DrawTextArea;

            Manager.Singleton.InvalidateAllText();
        }

        MouseUpdate();

        char c;

        string s = InputString;

		for (int i = 0; i < s.Length; i++) {
			c = s[i];

			// Control characters such as backspace or return are skipped here; those keys reach
			// Manager through KeyUpdate instead.
			if (!char.IsControl(c)) {
				Manager.Singleton.KeyChar(c);
			}
		}

        KeyUpdate();
    }

    void LateUpdate() {
        // Runs after every Update, so Manager processes this frame's input events.
        Manager.Singleton.Update(Time.deltaTime);
        Manager.Singleton.UpdateData();
        Manager.Singleton.UpdateState();
    }

    void MouseUpdate()
    {
        // Equivalent of Input.mousePosition in old Windows window system.
        Vector VMouse = new Vector((int)Input.mousePosition.x, (int)(Screen.height - Input.mousePosition.y));
        Manager manager = Manager.Singleton;

        manager.UpdateMousePosition(VMouse);

        for (int i = 0, imax = mMouseKeys.Length; i < imax; i++) {
            MouseKeyData key = mMouseKeys[i];

            if (Input.GetKeyDown(key.Key)) {
                manager.MouseButtonDown(key.Key, VMouse);
                // Time is not reset on a press and does not tick while pressed, so a press
                // arriving before the previous window expired counts on. Example: press, release
                // (Time = 0.1), press again 0.05 s later gives ClickCount 2; 0.1 s after the
                // second release MouseButtonClick fires with 2.
                key.ClickCount = key.Time <= 0f ? 1 : key.ClickCount + 1;
                key.Pressed = true;
            } else if (Input.GetKeyUp(key.Key)) {
                key.Time = ClickUpDownTime;
                key.Pressed = false;
                manager.MouseButtonUp(key.Key, VMouse);
            } else if (key.Time > 0f && !key.Pressed) {
                // "bounce" delay
                key.Time -= Time.deltaTime;
                // Fires once as Time crosses zero, because later frames fail the Time > 0 test;
                // the stale ClickCount is replaced by 1 on the next press.
                if (key.Time <= 0f && key.ClickCount > 0) {
                    // "click" button now
                    manager.MouseButtonClick(key.Key, VMouse, key.ClickCount);
                }
            }
        }

        float scroll = Input.GetAxis("Mouse ScrollWheel");
        if (scroll != 0) {
            manager.MouseWheel(scroll);
        }

        CursorManager.Singleton.Update(VMouse);
    }

    /// <summary>
    /// Dispatches on the finger count; zero fingers still runs the Mouse0 click countdown at the
    /// last pointer position and plays out scroll inertia.
    /// </summary>
    void TouchUpdate() {
        Manager manager = Manager.Singleton;

        if (Input.touchCount == 0) {
            _singleTouchInfo.IsEmpty = true;
            Vector VMouse = manager.MousePosition;

            MouseKeyData key = mMouseKeys[0];
            if (key.Time > 0f && !key.Pressed) {
                // "bounce" delay
                key.Time -= Time.deltaTime;
                if (key.Time <= 0f && key.ClickCount > 0) {
                    // "click" button now
                    manager.MouseButtonClick(key.Key, VMouse, key.ClickCount);
                }
            }

            if (_scrollImpulse != Vector.Empty) {
                _scrollTimeAcc += Time.deltaTime;
                if (_scrollTimeAcc <= scrollInertiaTime) {
                    manager.TouchScrolling = true;
                    // The last drag delta is scaled by 1 - Ease.Exponential over the elapsed
                    // fraction of scrollInertiaTime, then cleared once 0.5 s have passed.
                    manager.TouchScroll(_scrollImpulse 
                                        * (1 - Ease.Exponential(scrollInertiaParam, _scrollTimeAcc / scrollInertiaTime)));
                } else {
                    _scrollImpulse = Vector.Empty;
                    manager.TouchScrolling = false;
                }
            }
		}
        else if (Input.touchCount == 1) {
			SingleTouchUpdate();
		} 
		else if (Input.touchCount == 2) {
		    // A second finger cancels the single-touch gesture and any inertia; three or more
		    // fingers only drop the single touch.
		    _singleTouchInfo.IsEmpty = true;
            _scrollImpulse = Vector.Empty;
            manager.TouchScrolling = false;
            DualTouchUpdate();
        } else {
		    _singleTouchInfo.IsEmpty = true;
        }
    }

    void SingleTouchUpdate() {
        Manager manager = Manager.Singleton;
		
        Touch touch = Input.touches[0];

        Vector VMouse = new Vector((int)touch.position.x, (int)(Screen.height - touch.position.y));
        // Previous pointer position minus the current one, so the drag is passed to TouchScroll
        // from the pointer's last known spot.
        Vector deltaScroll = manager.MousePosition - VMouse;

        switch(touch.phase) {
        case TouchPhase.Began:
            // A new touch stops inertia and records where and when it started.
            _scrollImpulse = Vector.Empty;
            manager.TouchScrolling = false;

            _singleTouchInfo.IsEmpty = false;
            _singleTouchInfo.BeginPosition = VMouse;
            _singleTouchInfo.TouchBegin = touch;

            mMouseKeys[0].Pressed = true;
            // Same multi-click counting as the mouse path.
            mMouseKeys[0].ClickCount = mMouseKeys[0].Time <= 0 ? 1 : mMouseKeys[0].ClickCount + 1;

			// always click when touch begins to move to actual intended spot
			// but only on the first touch in the touch cycle
            if (!_bFirstTouch) {
				// Only the first touch of a cycle moves the pointer and focuses the widget under
				// it; Ended clears the flag.
				_bFirstTouch = true;

				manager.UpdateMousePosition(VMouse);
                manager.SetFocus(manager.OverWidget);
			}

            break;

        case TouchPhase.Canceled : {
            _singleTouchInfo.IsEmpty = true;
            break;
        }
        case TouchPhase.Ended:
            _bFirstTouch = false;

            // An unmoved touch is tapped at its start point; if released under 0.4 s it sends down
            // and up and starts the click window that TouchUpdate later counts down.
            if (!_singleTouchInfo.IsEmpty) {
                _singleTouchInfo.Time += Time.deltaTime;
            }

            if (!_singleTouchInfo.IsEmpty && !_singleTouchInfo.IsMoved) {
                manager.UpdateMousePosition(_singleTouchInfo.BeginPosition);
                deltaScroll = manager.MousePosition - VMouse;

                if (_singleTouchInfo.Time < _longClickUpDownTime) {     //'minipress'
                    manager.MouseButtonDown(mMouseKeys[0].Key, VMouse);
                    manager.MouseButtonUp(mMouseKeys[0].Key, VMouse);
                    mMouseKeys[0].Time = ClickUpDownTime;               //request 'delay' for click button
                }
            } else if (!_singleTouchInfo.IsEmpty) {
                // A moved touch is still a tap if it was short and ended within DeltaClickMove of
                // its start.
                if (_singleTouchInfo.Time < _longClickUpDownTime) {     //'minipress'
                    Vector deltaClick = _singleTouchInfo.BeginPosition - VMouse;
                    if (deltaClick.Magnitude() < DeltaClickMove) {
                        manager.MouseButtonDown(mMouseKeys[0].Key, VMouse);
                        manager.MouseButtonUp(mMouseKeys[0].Key, VMouse);
                        mMouseKeys[0].Time = ClickUpDownTime;               //request 'delay' for click button
                    }
                }
            }
            
            mMouseKeys[0].Pressed = false;

            // Any remaining drag is applied, and resetting the accumulator restarts inertia from
            // zero.
            manager.TouchScroll(deltaScroll);
            _scrollTimeAcc = 0f;

            _singleTouchInfo.IsEmpty = true;
            break;
        case TouchPhase.Moved:
            if (!_singleTouchInfo.IsEmpty) {
                _singleTouchInfo.Time += Time.deltaTime;
            }

            if (!_singleTouchInfo.IsEmpty && !_singleTouchInfo.IsMoved) {
                Vector deltaClick = _singleTouchInfo.BeginPosition - VMouse;
                // Decided once per touch: once moved, the touch stays moved.
                _singleTouchInfo.IsMoved = Vector.Scalar(deltaClick, deltaClick) > _iErrorMove;

                if (_singleTouchInfo.IsMoved) {
                    manager.UpdateMousePosition(_singleTouchInfo.BeginPosition); // cause focus change on only single 'minitouch'
                    // The first moving frame scrolls nothing, so reaching the threshold does not
                    // jump the content.
                    deltaScroll = Vector.Empty;
                }
            }

            if (_singleTouchInfo.IsMoved) {
                manager.UpdateMousePosition(VMouse);
                manager.MouseFocus();
            }

            manager.TouchScroll(deltaScroll);

            if (deltaScroll != Vector.Empty) {
                // The latest non-zero delta becomes the impulse for inertia after release.
                _scrollImpulse = deltaScroll;
            }
			
			break;
        case TouchPhase.Stationary:
            if (!_singleTouchInfo.IsEmpty) {
                _singleTouchInfo.Time += Time.deltaTime;
            }

            // Holding still past 0.4 s places the pointer at the start point without pressing.
            if (!_singleTouchInfo.IsEmpty && !_singleTouchInfo.IsMoved && _singleTouchInfo.Time > _longClickUpDownTime) {
                manager.UpdateMousePosition(_singleTouchInfo.BeginPosition);
            }

            // A resting finger stops inertia.
            manager.TouchScrolling = false;
            _scrollImpulse = Vector.Empty;
            break;
		}

        CursorManager.Singleton.Update(VMouse);
    }

    /// <summary>
    /// With the first finger held still, the second finger moves the pointer and cursor without
    /// pressing anything.
    /// </summary>
    void DualTouchUpdate() {
        Manager manager = Manager.Singleton;
        
        if (Input.touchCount != 2) {
            return;
        }

        Touch touch1 = Input.touches[0];
        Touch touch2 = Input.touches[1];

        if (touch1.phase != TouchPhase.Stationary) {
            return;
        }

        Vector position2 = new Vector((int)touch2.position.x, (int)(Screen.height - touch2.position.y));
        manager.UpdateMousePosition(position2);
        CursorManager.Singleton.Update(position2);
    }


    void KeyUpdate()
    {
        Manager manager = Manager.Singleton;

        for(int i = 0, imax = mKeys.Length; i < imax; i++) {
            KeyCode key = mKeys[i];

            // On the OSX web player key state is read from the current GUI event, with a return
            // keyboard event mapped to KeyCode.Return; otherwise Input is polled.
            if(Application.platform == RuntimePlatform.OSXWebPlayer && Event.current != null) {
                Event e = Event.current;
                KeyCode current = Event.current.keyCode;
                if(Event.current.Equals(Event.KeyboardEvent("return"))) {
                    current = KeyCode.Return;
                }
                if(e.isKey && current == key) {
                    if(e.type == EventType.keyDown) {
                        manager.KeyDown(key);
                        // Same repeat timing as below: the timer starts negative so the first
                        // KeyPress waits KeyWaitTime.
                        mKeyTimes[i] = KeyRepeatTime - KeyWaitTime;
                    } else if(e.type == EventType.keyUp) {
                        manager.KeyUp(key);
                    } else if(Input.GetKey(key)) {
                        mKeyTimes[i] += Time.deltaTime;
                        if(mKeyTimes[i] > KeyRepeatTime) {
                            manager.KeyPress(key);
                            mKeyTimes[i] -= KeyRepeatTime;
                        }
                    }
                }
            } else {
                if(Input.GetKeyDown(key)) {
                    manager.KeyDown(key);
                    mKeyTimes[i] = KeyRepeatTime - KeyWaitTime;
                } else if(Input.GetKeyUp(key)) {
                    manager.KeyUp(key);
                } else if(Input.GetKey(key)) {
                    mKeyTimes[i] += Time.deltaTime;
                    if(mKeyTimes[i] > KeyRepeatTime) {
                        manager.KeyPress(key);
                        // Subtracting instead of zeroing carries the remainder over, so the repeat
                        // rate does not drift with frame time.
                        mKeyTimes[i] -= KeyRepeatTime;
                    }
                }
            }
        }
    }

    void OnGUI() {
        Event e = Event.current;

        // The native keyboard receives every GUI event, not only Repaint.
        OSXNative.UpdateKeyboard(e);

        // Layout and input events draw nothing.
        if (e.type.Equals(EventType.Repaint)) {
            Graphics.BatchedRender.RenderOptions options = Graphics.BatchedRender.RenderOptions.NORMAL;
            if (ElementVisibility)
                options |= Graphics.BatchedRender.RenderOptions.GEOMETRY_BORDER;
            if (BoundVisibility)
                options |= Graphics.BatchedRender.RenderOptions.BBOX_BORDER;
            if (RedrawHighlight)
                options |= Graphics.BatchedRender.RenderOptions.INVALIDATED;

            Graphics.Render.Singleton.Begin();
            Manager.Singleton.Draw(Graphics.Render.Singleton);
            Graphics.Render.Singleton.End();

            BatchedRender.Instance.RefreshGeometry();
            // Geometry is scaled by 1/factor, so with factor 0.5 every element is drawn twice as
            // large.
            Matrix4x4 scaleFactorMatrix = 
                Matrix4x4.Scale(new Vector3(1f / getScaleFactor(), 1f / getScaleFactor(), 1f));
            BatchedRender.Instance.Draw(GetComponent<Camera>(), scaleFactorMatrix, options);

            // Drawn after the batched GUI, so the cursor sits on top.
            CursorManager.Singleton.Draw();
        }
    }
}
