/*
 * Implements a single-line text edit box on top of AnchorWidget. Properties and the attribute
 * methods set font, text, alignment, color and indents on a FormattedText, and the property
 * setters call Invalidate. OnUpdateState then measures the text, turns the cursor's character
 * index into a pixel offset and scrolls the text rectangle so the cursor stays inside the indented
 * area. Key and mouse handlers edit the text or move the cursor. OnUpdate blinks the cursor and
 * polls the IME composition string, which is kept inline in the text and ends at the cursor.
 * OnDraw adds a one-pixel cursor geometry after the base drawing, and the listener hears about
 * changes, cursor moves, keys and hover.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Common;
using Graphics;
using Geom2d;
using MicrosoftBridge;
using Rect = Geom2d.Rect;
using Font = Graphics.Font;
namespace Gui
{
    public class EditWidget : AnchorWidget
    {
        public const string TypeName = "edit";
        protected string mFontId = string.Empty;
        protected string mTextId = string.Empty;
        protected FormattedText mText = new FormattedText();
        protected RectIndent mTextIndent = new RectIndent(0, 0, 0, 0);
        /// <summary>
        /// Cursor position as a character index into mText, kept between 0 and mText.Length. When
        /// there is an IME composition, it sits just before this index.
        /// </summary>
        protected int mTextCursorIndex;
        /// <summary>
        /// Pixel offset of the cursor from the left edge of the text, summed from glyph widths in
        /// UpdateTextCursor.
        /// </summary>
        protected int mTextCursorPos;
        protected bool mTextCursorVisibility;
        /// <summary>
        /// Text bounds in local coordinates: the size comes from the measured text, and the
        /// position comes from alignment or the scrolling in UpdateTextPos.
        /// </summary>
        protected Rect mTextRect;
        /// <summary>
        /// Blink timer: the cursor shows while the timer is below mTextCursorDelay and hides until
        /// twice the delay, then the timer restarts at zero.
        /// </summary>
        protected float mTextCursorTime;
        protected float mTextCursorDelay;
        protected EditListener mListener;
        public int LengthLimit { get; set; }
        /// <summary>
        /// Current IME composition, stored inline in mText so that its last character ends at
        /// mTextCursorIndex.
        /// </summary>
        private string imeString = string.Empty;
        /// <summary>
        /// Attribute names in the same order as EditWidgetAttributes. The array position is used as
        /// the attribute index, with begin standing for font.
        /// </summary>
        protected static readonly string[] mAttrNames = new string[]{ "font", "text", "horz_align", "vert_align"
            , "color", "indent", "line_spacing","length_limit" };
		/// <summary>
		/// Shared by all edit widgets, so only one native keyboard is requested at a time.
		/// </summary>
		public static bool IsKeyboardVisible { get; private set; }

        public EditWidget()
        {
            // Reset runs here only for an exact EditWidget instance, not while a derived class is
            // being constructed.
            if( this.GetType() == typeof(EditWidget) )
            {
                Reset();
            }
            // Set after Reset so the text stays on one unwrapped line, which lets its width exceed
            // the widget and be scrolled by UpdateTextPos.
            mText.WordWrap = false;
            mText.Width = 0;
        }

        public string FontId
        {
            get{ return mFontId; }
            set
            {
                mFontId = value;
                // Looks the font up by id and makes it the text's default font, which the cursor
                // and hit-test code also use for glyph widths.
                mText.DefaultFont = ResourceManager.Singleton.GetFont( mFontId );
                Invalidate();
            }
        }

        public Font Font
        {
            get{ return mText.DefaultFont; }
            set
            {
                mText.DefaultFont = value;
                Invalidate();
            }
        }

        public string TextId
        {
            get{ return mTextId; }
            set
            {
                mTextId = value;
                // The id is resolved through TextManager and the result is set directly, so
                // neither LengthLimit nor the listener is applied here.
                mText.SetText( TextManager.Singleton[mTextId] );
                Invalidate();
            }
        }

        public string Text
        {
            get{ return mText.ToString(); }
            // Moving the cursor to 0 first means any IME composition is reinserted at the start
            // and the cursor ends just after it.
            set { mTextCursorIndex = 0; TextWithoutIme = value; }
        }

        private string TextWithoutIme
        {
            // Returns the text with the inline composition cut out. For example, text "abXY" with
            // composition "XY" and cursor 4 removes two characters from index 2 and gives "ab".
            get
            {
                string text = mText.ToString();
                if( imeString.Length > 0 && text.Length > 0 && mTextCursorIndex >= imeString.Length )
                {
                    text = text.Remove( mTextCursorIndex - imeString.Length, imeString.Length );
                }
                return text;
            }
            set
            {
                // Puts the composition back just before the cursor and moves the cursor past it,
                // so the inline layout survives the replacement.
                if( imeString.Length > 0 )
                {
                    value = value.Insert( Math.Max( 0, mTextCursorIndex -imeString.Length ), imeString );
                    mTextCursorIndex += imeString.Length;
                }
                // A nonzero LengthLimit truncates after the composition has been inserted, so
                // composition characters count toward it. For example, a limit of 5 turns
                // "abcdefg" into "abcde".
                if( mText.SetText ( LengthLimit == 0 ? value : value.Substring( 0, Math.Min( LengthLimit, value.Length ) ) ) )
                {
                    // Only when SetText reports true is the cursor clamped to the new length, the
                    // widget invalidated and Changed sent with the full text.
                    mTextCursorIndex = Math.Min ( mTextCursorIndex, mText.Length );

                    Invalidate();
                    if( mListener != null )
                    {
                        mListener( this, EditEvent.Changed, Text );
                    }
                }
            }
        }

        public Color TextColor
        {
            get{ return mText.DefaultColor; }
            set
            {
                if( mText.DefaultColor != value )
                {
                    mText.DefaultColor = value;
                    Invalidate();
                }
            }
        }

        public HorzAlign TextHorzAlign
        {
            get{ return mText.HAlign; }
            set
            {
                if( mText.HAlign != value )
                {
                    mText.HAlign = value;
                    Invalidate();
                }
            }
        }

        public VertAlign TextVertAlign
        {
            get{ return mText.VAlign; }
            set
            {
                if( mText.VAlign != value )
                {
                    mText.VAlign = value;
                    Invalidate();
                }
            }
        }

        public RectIndent TextIndent
        {
            get{ return mTextIndent; }
            set
            {
                if( mTextIndent != value )
                {
                    mTextIndent = value;
                    Invalidate();
                }
            }
        }

        public int LineSpacing
        {
            get{ return mText.DefaultLineSpacing; }
            set
            {
                if( mText.DefaultLineSpacing != value )
                {
                    mText.DefaultLineSpacing  = value;
                    Invalidate();
                }
            }
        }

        public int TextCursorIndex
        {
            get { return mTextCursorIndex; }
            set
            {
                // Out-of-range values are ignored silently. Accepted values fire CursorChanged
                // even when the index has not changed.
                if( value >= 0 && value <= mText.Length )
                {
                    mTextCursorIndex = value;
                    if( mListener != null )
                    {
                        mListener( this, EditEvent.CursorChanged, mTextCursorIndex );
                    }
                    Invalidate();
                }
            }
        }

        public EditListener Listener
        {
            get { return mListener; }
            set { mListener = value; }
        }

        public EditCheckSymbol CheckSymbol { get; set; }

        public override string GetTypeName()
        {
            return TypeName;
        }

        public override Widget Copy( Widget theWidget )
        {
            base.Copy( theWidget );
            EditWidget w = theWidget as EditWidget;
            if( w != null )
            {
                // mTextId is assigned directly so the text is not looked up again, while Font goes
                // through its setter and invalidates. The text content itself comes from cloning
                // the other widget's FormattedText.
                mFontId             = w.FontId;
                Font                = w.Font;
                mTextId             = w.TextId;
                mText.Clone( w.mText );
                mTextIndent         = w.TextIndent;
                LengthLimit         = w.LengthLimit;
            }
            return this;
        }

        public override void Reset()
        {
            base.Reset();

            // Edit widgets take keyboard focus, which KeyChar requires before it inserts anything.
            mWantFocus = true;

            mFontId = string.Empty;
            mTextId = string.Empty;
            mText.Clear();
            mText.IgnoreFormat = true;
            mTextIndent = RectIndent.Empty;
            mTextCursorTime = 0.0f;
            // 0.25 seconds on and 0.25 seconds off gives a half-second blink cycle; see OnUpdate.
            mTextCursorDelay = 0.25f;

            mTextRect = Rect.Empty;
        }

        public override Widget Clone()
        {
            return new EditWidget().Copy( this );
        }

        public override void CreateGeometry()
        {
            // The cursor id is requested once, keyed by type name, widget name and hash code
            // joined with ":" and "-". A value of -1 means no id is held.
            if( mCursorGeometry == -1 )
            {
                mCursorGeometry = BatchedRender.Instance.RequestGeometryId(
                    GetTypeName() + ":" + Name + "-" + GetHashCode() );
            }
            base.CreateGeometry();
        }

        public override void FreeGeometry()
        {
            if( mCursorGeometry != -1 )
            {
                BatchedRender.Instance.FreeGeometryId( mCursorGeometry );
                // Set back to -1 so OnDraw skips the cursor and a later CreateGeometry requests a
                // fresh id.
                mCursorGeometry = -1;
            }
            base.FreeGeometry();
        }

        public override void OnGrayingChanged(bool bNewGraying)
        {
            if (mCursorGeometry != -1)
            {
                // A grayed cursor gets factor 0.5, and un-graying uses 2.0, the reciprocal of 0.5.
                float bright = bNewGraying ? 0.5f : 2.0f;
                BatchedRender.Instance.AdjustColor(mCursorGeometry, new Color(bright, bright, bright));
            }
            base.OnGrayingChanged(bNewGraying);
        }

        public override int OnDraw( int nPreviousGeometry )
        {
             nPreviousGeometry = base.OnDraw( nPreviousGeometry );
            if (mCursorGeometry != -1)
            {
                // Cursor x is the text's left edge in world space plus the pixel offset, minus
                // one. For example, three 7-pixel glyphs put it at left + 20.
                Vector cursorPos = mTextRect.pt00 + mWorldPosition;
                cursorPos.x += mTextCursorPos - 1;
                {
                    // A one-pixel-wide bar of the text's height is shown only during the visible
                    // half of the blink and while focused. Otherwise the geometry is emptied but
                    // the id is kept.
                    if (mTextCursorVisibility && mHasFocus)
                    {
                        BatchedRender.Instance.SetFillRect(mCursorGeometry,
                            new Rect(cursorPos.x, cursorPos.y, 1, mTextRect.Height), Color.white, null, WorldRect);
                    }
                    else
                        BatchedRender.Instance.SetEmpty(mCursorGeometry);
                }
                // Ordering the cursor after the base geometry and returning its id makes later
                // drawing chain after the cursor.
                BatchedRender.Instance.PlaceAfter(mCursorGeometry, nPreviousGeometry);
                return mCursorGeometry;
            }
            return nPreviousGeometry;
        }

        public override void OnUpdateState()
        {
            base.OnUpdateState();

            // The size is measured first because UpdateTextPos compares it with the area. The
            // cursor offset is computed before scrolling, because scrolling uses it.
            mTextRect.Size = mText.GetTextSize();

            UpdateTextCursor();
            UpdateTextPos();
        }

        public override void OnUpdateSequence()
        {
            // Grows the sequence buffer to at least the character count before the text is pushed.
            if( mText.Length > mSequence.Capacity )
            {
                 mSequence.Capacity = mText.Length;
            }

            Rect textAbsRect = mTextRect;
            textAbsRect.Offset( mWorldPosition );

            mText.PushToSequence( mSequence, textAbsRect );
            // Scrolled text that falls outside the world rectangle minus the indents is clipped
            // away.
            Sequencer.Clip( mSequence, WorldRect - mTextIndent );

            base.OnUpdateSequence();
        }

        // public

        public override void OnUpdate( float theDelta )
        {
            base.OnUpdate( theDelta );

            mTextCursorTime += theDelta;
            if( mTextCursorTime >= mTextCursorDelay && mTextCursorVisibility )
            {
                mTextCursorVisibility = false;
            }
            if( mTextCursorTime < mTextCursorDelay && !mTextCursorVisibility )
            {
                mTextCursorVisibility = true;
            }
            if( mTextCursorTime >= mTextCursorDelay * 2.0f )
            {
                mTextCursorTime = 0.0f;
            }

			{
				// The composition is polled every frame and applied whenever it differs from the
				// inline one.
				UpdateImeString();
			}
        }

		public override void MouseEnter()
		{
			base.MouseEnter();

			if (mListener != null)
			{
				mListener(this, EditEvent.MouseEnter, null);
			}
		}

        public override void MouseLeave()
        {
            base.MouseLeave();

            if( mListener != null )
            {
                mListener( this, EditEvent.MouseLeave, null );
            }
        }

        public override void KeyChar( char theChar )
        {
            if (!this.HasFocus)
                return;

            // && binds tighter than ||, so the listener is asked about a Char only for non-control
            // characters, and a false answer vetoes the character.
            if( char.IsControl( theChar ) ||
                mListener != null && !mListener( this, EditEvent.Char, theChar ) )
            {
                return;
            }

            // The limit check counts the full text, including any inline composition.
            if( LengthLimit != 0 && mText.Length >= LengthLimit )
            {
                return;
            }
            if( CheckSymbol != null && !CheckSymbol( this, theChar ) )
            {
                return;
            }

            // The composition is removed first so the character goes in at the real cursor. The
            // current composition from Input is then reinserted after it.
            ImeString = string.Empty;
            // For example, "ac" with cursor 1 and the character 'b' gives "abc" with cursor 2.
            string newText = mText.ToString().Insert( mTextCursorIndex, theChar.ToString() );
            mText.SetText( newText );
            mTextCursorIndex++;
            ImeString = Input.compositionString;

            if( mListener != null )
            {
                mListener( this, EditEvent.Changed, newText );
                mListener( this, EditEvent.CursorChanged, mTextCursorIndex );
            }

            Invalidate();
        }

        public override void KeyDown( KeyCode keyCode )
        {
            switch( keyCode )
            {
            case KeyCode.Backspace:
                {
                    // The cursor steps back first, then the character at the new index is removed.
                    // For example, "abc" with cursor 3 becomes "ab" with cursor 2. When the new
                    // index is not below the length minus the composition length, only the cursor
                    // moves.
                    if( mTextCursorIndex > 0 )
                    {
                        --mTextCursorIndex;
                        if( mTextCursorIndex < mText.Length - ImeString.Length ) {
                            TextWithoutIme = TextWithoutIme.Remove( mTextCursorIndex, 1 );
                        }
                        Invalidate();
                    }
                }
                break;

            case KeyCode.Delete:
                {
                    // Removes the character at the cursor without moving it, so "abc" with cursor
                    // 1 becomes "ac". The same composition-length check as Backspace applies.
                    if( mTextCursorIndex < mText.Length )
                    {
                        if( mTextCursorIndex < mText.Length - ImeString.Length ) {
                            TextWithoutIme = TextWithoutIme.Remove( mTextCursorIndex, 1 );
                        }
                        Invalidate();
                    }
                }
                break;
            case KeyCode.LeftArrow:
                {
                    if( mTextCursorIndex > 0 )
                    {
                        // Goes through TextCursorIndex so the listener gets CursorChanged; the
                        // other cursor keys do the same.
                        TextCursorIndex--;
                        Invalidate();
                    }
                }
                break;

            case KeyCode.RightArrow:
                {
                    if( mTextCursorIndex < mText.Length )
                    {
                        TextCursorIndex++;
                        Invalidate();
                    }
                }
                break;

            case KeyCode.Home:
                {
                    TextCursorIndex = 0;
                    Invalidate();
                }
                break;

            case KeyCode.End:
                {
                    TextCursorIndex = mText.Length;
                    Invalidate();
                }
                break;

            case KeyCode.Escape:
                {
                    // Escape hands focus to the owning form.
                    Manager.Singleton.SetFocus( this.form );
                }
                break;
            }

            // Key is reported for every key, handled or not, after any edit has been made.
            if( mListener != null )
            {
                mListener( this, EditEvent.Key, keyCode );
            }
        }

        public override void KeyPress( KeyCode keyCode )
        {
            // KeyPress is handled exactly like KeyDown, while KeyUp does nothing.
            KeyDown( keyCode );
        }

        public override void KeyUp( KeyCode keyCode )
        {
        }

        public override void MouseButtonDown( KeyCode theKey, Vector thePos )
        {
            base.MouseButtonDown( theKey, thePos );
				// Places the cursor at the character boundary that GetIndexAt picks for the click.
				TextCursorIndex = GetIndexAt( thePos );
        }

        public override void GotFocus()
        {
            base.GotFocus();
            // When composition mode is already on, it is switched off and on again so the mode is
            // re-applied as this edit gains focus.
            if (Input.imeCompositionMode == IMECompositionMode.On )
            {
                Input.imeCompositionMode = IMECompositionMode.Off;
                Input.imeCompositionMode = IMECompositionMode.On;
            }
        }

		void _ensureNativeKeyboardUI()
		{
            // The static flag stops a second request while one keyboard is showing. Both callbacks
            // clear it before passing text on: the first passes the returned text and the second
            // passes an empty string.
            if (IsKeyboardVisible)
            {
                return;
            }
            IsKeyboardVisible = true;
			MicrosoftBridge.Singleton.Instance.ShowNativeKeyboardUI((text) =>
            {
              IsKeyboardVisible = false;
                OnEditingFinished(text);
            }, () =>
                {
                   IsKeyboardVisible = false;
                    OnEditingFinished(string.Empty);
                });
		}

        public override int GetAttributeIndex( string theName )
        {
            // Linear search over this class's names. A match returns its array position, and any
            // other name goes to the base class.
            for( int i = 0; i < mAttrNames.Length; i++ )
            {
                if( mAttrNames[i] == theName )
                {
                    return i;
                }
            }
            return base.GetAttributeIndex( theName );
        }
        public override string GetAttributeName( int theIndex )
        {
            // Indices in the edit range map straight into mAttrNames, so this range and the array
            // must stay the same length.
            if( theIndex >= (int)EditWidgetAttributes.begin &&
                theIndex < (int)EditWidgetAttributes.end )
            {
                return mAttrNames[ (int)theIndex ];
            }
            return base.GetAttributeName( theIndex );
        }
        public override int GetAttrubuteCount()
        {
            return (int)EditWidgetAttributes.end;
        }
        public override bool SetAttribute( int theIndex, string theValue )
        {
            EditWidgetAttributes anAttr = (EditWidgetAttributes)theIndex;
            switch( anAttr )
            {
            case EditWidgetAttributes.begin:
                FontId = theValue;
                return true;
            case EditWidgetAttributes.text:
                TextId = theValue;
                return true;
            case EditWidgetAttributes.horz_align:
                // Alignment arrives as the enum's integer value, such as "1".
                // System.Convert.ToInt32 throws FormatException on non-numeric text. From here on,
                // values are written to mText or fields directly rather than through the property
                // setters.
                mText.HAlign = (HorzAlign)System.Convert.ToInt32( theValue );
                return true;
            case EditWidgetAttributes.vert_align:
                mText.VAlign = (VertAlign)System.Convert.ToInt32( theValue );
                return true;
            case EditWidgetAttributes.color:
                mText.DefaultColor = Common.Convert.ToColor( theValue );
                return true;
            case EditWidgetAttributes.indent:
                mTextIndent = Common.Convert.ToRectIndent( theValue );
                return true;
            case EditWidgetAttributes.line_spacing:
                mText.DefaultLineSpacing = System.Convert.ToInt32( theValue );
                return true;
            case EditWidgetAttributes.length_limit:
                // A value of 0 means no length limit.
                LengthLimit = System.Convert.ToInt32( theValue );
                return true;
            }
            return base.SetAttribute( theIndex, theValue );
        }
        public override bool GetAttribute( int theIndex, ref string theValue )
        {
            EditWidgetAttributes anAttr = (EditWidgetAttributes)theIndex;
            switch( anAttr )
            {
            case EditWidgetAttributes.begin:
                theValue = mFontId;
                return true;
            case EditWidgetAttributes.text:
                theValue = mTextId;
                return true;
            case EditWidgetAttributes.horz_align:
                // Written back as integer strings, the same form SetAttribute parses.
                theValue = System.Convert.ToInt32( mText.HAlign ).ToString();
                return true;
            case EditWidgetAttributes.vert_align:
                theValue = System.Convert.ToInt32( mText.VAlign ).ToString();
                return true;
            case EditWidgetAttributes.color:
                theValue = Common.Convert.ToString( mText.DefaultColor );
                return true;
            case EditWidgetAttributes.indent:
                theValue = Common.Convert.ToString( mTextIndent);
                return true;
            case EditWidgetAttributes.line_spacing:
                theValue = mText.DefaultLineSpacing.ToString();
                return true;
            case EditWidgetAttributes.length_limit:
                theValue = LengthLimit.ToString();
                return true;
            }
            return base.GetAttribute( theIndex, ref theValue );
        }
        public override bool IsDefaultAttribute( int _index )
        {
            EditWidgetAttributes anAttr = (EditWidgetAttributes)_index;
            switch( anAttr )
            {
            // Default means empty ids, left and top alignment, white text, no indent, zero line
            // spacing and no limit.
            case EditWidgetAttributes.begin:
                return mFontId == string.Empty;
            case EditWidgetAttributes.text:
                return mTextId == string.Empty;
            case EditWidgetAttributes.horz_align:
                return mText.HAlign == HorzAlign.left;
            case EditWidgetAttributes.vert_align:
                return mText.VAlign == VertAlign.top;
            case EditWidgetAttributes.color:
                return mText.DefaultColor == Color.white;
            case EditWidgetAttributes.indent:
                return mTextIndent.IsEmpty;
            case EditWidgetAttributes.line_spacing:
                return mText.DefaultLineSpacing == 0;
            case EditWidgetAttributes.length_limit:
                return LengthLimit == 0;
            }
            return base.IsDefaultAttribute( _index );
        }

        // private

        private void UpdateTextCursor()
        {
            // Clamps the index, then sums the glyph widths of the characters before it. For
            // example, widths 6, 8 and 5 with index 2 give 14.
            mTextCursorPos = 0;
            if( mTextCursorIndex > mText.Length )
            {
                mTextCursorIndex = mText.Length;
            }
            Font font = mText.DefaultFont;
            string value = mText.ToString();
            for( int i = 0; i < mTextCursorIndex; i++ )
            {
                mTextCursorPos += font.GetGlyph( value[i] ).Width;
            }
        }

        private void UpdateTextPos()
        {
            Rect rect = LocalRect - mTextIndent;
            // Text that fits the indented area is simply aligned. Otherwise the branches below
            // scroll only when needed and leave the position alone when the cursor is visible and
            // no gap shows.
            if( mTextRect.Width <= rect.Width )
            {
                mTextRect.Position = GetAlignTextPos();
            }
            else if( mTextRect.pt00.x + mTextCursorPos >= Width - mTextIndent.right - 1 )
            {
                // The cursor is at or past the right edge (Width minus the right indent minus 1),
                // so the cursor is put on that edge. The text is then shifted left by the width
                // left after the cursor, capped at half the area width. For example, with Width
                // 110, indents of 5, text 300 wide and cursor at 250: x = 104 - 250 = -146, the
                // shift of 50 gives -196, and the cursor lands at 54.
                Vector newTextPos = new Vector( Width - mTextIndent.right - 1 - mTextCursorPos, mTextRect.pt00.y );
                int moc = mTextRect.Width  - mTextCursorPos;
                if( moc > 0 )
                {
                    if( moc > rect.Width >> 1 )
                    {
                        moc = rect.Width >> 1;
                    }
                    newTextPos.x -= moc;
                }
                mTextRect.Position = newTextPos;
            }
            else if( mTextCursorPos + mTextRect.pt00.x <= mTextIndent.left )
            {
                // Mirror case for the left edge: the cursor is put on the left indent, then the
                // text is shifted right by the cursor offset, capped at half the area width,
                // revealing the text before the cursor.
                Vector newTextPos = new Vector( mTextIndent.left - mTextCursorPos, mTextRect.pt00.y );
                int moc = mTextCursorPos;
                if( moc > 0 )
                {
                    if( moc > rect.Width >> 1 )
                    {
                        moc = rect.Width >> 1;
                    }
                    newTextPos.x += moc;
                }
                mTextRect.Position = newTextPos;
            }
            else if( mTextRect.pt00.x >= mTextIndent.left )
            {
                // The cursor needs no scrolling, but a gap has opened on the left, so the start of
                // the text snaps to the left indent.
                mTextRect.Position = new Vector( mTextIndent.left, mTextRect.pt00.y );
            }
            else if( mTextRect.pt11.x <= Width - mTextIndent.right - 1 )
            {
                // Likewise, a gap on the right snaps the end of the text to the right edge.
                mTextRect.Position = new Vector( Width - mTextIndent.right - 1 - mTextRect.Width, mTextRect.pt00.y );
            }
        }

        /// <summary>
        /// Used only for text that fits the area; halving is done with a shift. For example, an
        /// area of 100 and centred text of 40 gives +30.
        /// </summary>
        private Vector GetAlignTextPos()
        {
            Rect rect = LocalRect - mTextIndent;
            Vector textPos = rect.pt00;
            switch( mText.HAlign )
            {
            case HorzAlign.left:
                break;
            case HorzAlign.center:
                textPos.x += ( rect.Width - mTextRect.Width ) >> 1;
                break;
            case HorzAlign.right:
                textPos.x += rect.Width - mTextRect.Width;
                break;
            }
            switch( mText.VAlign )
            {
            case VertAlign.top:
                break;
            case VertAlign.center:
                textPos.y += ( rect.Height - mTextRect.Height ) >> 1;
                break;
            case VertAlign.bottom:
                textPos.y += rect.Height - mTextRect.Height;
                break;
            }
            return textPos;
        }

        private int GetIndexAt( Vector thePos )
        {
            Font font = mText.DefaultFont;
            string value = mText.ToString();
            // Walks the glyphs' right edges. A click left of a glyph's midpoint returns the index
            // before that glyph, otherwise the index after it. For example, with two 10-pixel
            // glyphs, x 13 gives 1, x 16 gives 2, and anything past the end gives the length.
            thePos.x -= mTextRect.pt00.x;
            int offset = 0;
            int width = 0;
            int count = mText.Length;
            for( int i = 0; i < count; i++ )
            {
                width = font.GetGlyph( value[i] ).Width; 
                offset += width;
                if( offset < thePos.x )
                {
                    continue;
                }
                if( offset - ( width >> 1 ) > thePos.x )
                {
                    return i;
                }
                return i + 1;
            }
            return count;
        }


        private void UpdateImeString()
        {
			// Runs only while focused and only when Input's composition differs from the inline
			// one.
			if (this.HasFocus && imeString != Input.compositionString)
            {
                ImeString = Input.compositionString;
                Invalidate();
            }
        }

        private string ImeString
        {
            get
            {
                return imeString;
            }
            set
            {
                // Removes the old composition ending at the cursor, shifts the cursor by the
                // length difference and inserts the new composition ending at the new cursor. For
                // example, "ab" with cursor 2 and composition "x" gives "abx" with cursor 3, and
                // then "xy" gives "abxy" with cursor 4. No listener call or Invalidate happens
                // here.
                string text = mText.ToString();
                if (imeString.Length > 0 )
                {
                    text = text.Remove(mTextCursorIndex - imeString.Length, imeString.Length);
                }
                mTextCursorIndex += value.Length - imeString.Length;
                imeString = value;
                if( imeString.Length > 0 )
                {
                    text = text.Insert( mTextCursorIndex - imeString.Length, imeString );
                }

                mText.SetText( text );
            }
        }

		public void OnEditingFinished(string text)
		{ }

	/// <summary>
	/// Holds -1 while no cursor geometry id is allocated.
	/// </summary>
	protected int mCursorGeometry = -1; // = geometry ID 

    }
}
