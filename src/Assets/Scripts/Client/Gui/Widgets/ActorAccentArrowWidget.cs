using System;

using Common;


using UnityEngine;

using KeyCode = UnityEngine.KeyCode;

namespace Gui
{
	/// <summary>
	/// Draws an arrow with a text label that sways left and right on its inner mover widget. Each
	/// movement leg's completion callback starts the opposite leg, so after a single start the
	/// arrow keeps moving back and forth.
	/// </summary>
	public class ActorAccentArrowWidget : CustomWidget
	{
        /// <summary>
        /// Тип виджета.
        /// </summary>
        public const string TypeName = "actor_accent_arrow";
        
        [BindWidget("text")]
        private RichTextWidget          _text;
        [BindWidget("mover")]
        private MovingWidget            _mover;
        
        /// <summary>
        /// Horizontal swing distance either side of zero; 0 or less disables the motion.
        /// </summary>
        [BindAttribute("oscillation")]
        public int                      oscillation    = 10;
        
		public ActorAccentArrowWidget()
		{
			// Reset runs here only when the instance is exactly this type, not a derived one.
			if (GetType() == typeof(ActorAccentArrowWidget))
			{
				Reset();
			}
		}

        /// <summary>
        /// Возвращает имя типа виджета.
        /// </summary>
        /// <returns>Имя типа.</returns>
        public override string GetTypeName()
        {
            return TypeName;
        }
        
        public string                   text
        {
            get { return _text != null ? _text.Text : String.Empty; }
            set { if (_text != null) _text.Text = value; }
        }
        
        public override void OnUpdate( float theDelta )
        {
            base.OnUpdate( theDelta );
            // Motion starts only for a visible widget with a parent and a positive swing, and only
            // when the mover is idle, so a running cycle is not restarted each update.
            var needToMove = Visible && (Parent != null) && (oscillation > 0);
            if (needToMove && !_mover.isMoving)
            {
                Action<Geom2d.Vector, Geom2d.Vector, float> move = null;
                move = ( from, to, time ) =>
                {
                    if (needToMove)
                    {
                        _mover.move( from, to, time,
                            ( mover ) =>
                            {
                                // Swapping the endpoints makes the next leg the reverse of the one
                                // just finished.
                                move( to, from, time );
                            });
                    }
                };
                // With oscillation 10 the mover goes from x = -10 to x = 10 in 0.5 seconds and
                // then back, keeping its current Y.
                move(new Geom2d.Vector( -oscillation, _mover.Y ), 
                    new Geom2d.Vector( oscillation, _mover.Y ), 0.5f );
            }
        }
	}
}
