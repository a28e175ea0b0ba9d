/*
 * Shows an item or unit icon that bobs up and down around an anchor point. Every outside position
 * setter (Rect, Position, X, Y) also moves the anchor. OnUpdate writes base.Position directly, so
 * the bobbing never moves the anchor. period and amplitude are bound attributes; Copy copies them
 * and Reset sets them back to 1.
 */
using System;
using UnityEngine;
using Geom2d;

namespace Gui
{
	public class NewItemInfoWidget : CustomWidget
	{
		public const string TypeName="NewItemInfoWidget";
		private const string _resAvatarFolder = "textures/units_avatars/";
		private float _time = 0f;
		[BindAttribute("period")]protected float _period = 1f;
		[BindAttribute("amplitude")]protected float _amplitude = 1f;
		[BindWidget("icon")]protected ImageWidget _iconImage;
		/// <summary>
		/// Anchor of the oscillation; it is Vector.Empty until a position is set or the widget is
		/// added to a parent.
		/// </summary>
		private Vector _startPosition = Vector.Empty;
		
		public NewItemInfoWidget()
		:	base()
		{
			if(GetType() == typeof(NewItemInfoWidget))
				Reset();
		}
		
		public override Geom2d.Rect Rect
		{
			get
			{
				return base.Rect;
			}
			
			set
			{
				_startPosition = value.Position;
				base.Rect = value;
			}
		}
		
		public override Geom2d.Vector Position
		{
			get
			{
				return base.Position;
			}
			set
			{
				_startPosition = value;
				base.Position = value;
			}
		}
		
		public override int X
		{
			get
			{
				return base.X;
			}
			set
			{
				_startPosition.X = value;
                base.X = value;
			}
		}
		
		public override int Y
		{
			get
			{
				return base.Y;
			}
			set
			{
				_startPosition.Y = value;
                base.Y = value;
			}
		}
		
		public override string GetTypeName()
		{
			return TypeName;
		}



		public override Widget Copy(Widget widget)
		{
			base.Copy(widget);
			NewItemInfoWidget other = widget as NewItemInfoWidget;
			if (other != null)
			{
				_period = other._period;
				_amplitude = other._amplitude;
			}
			return this;
		}

		public override void Reset()
		{
			base.Reset();
			_startPosition = Vector.Empty;
			_period = 1f;
			_amplitude = 1f;
		}

		public override Widget Clone()
		{
			return new NewItemInfoWidget().Copy(this);
		}



		public override void OnAddedToParent()
		{
			base.OnAddedToParent();
			_startPosition = Position;
		}
		
		//-------------------
		public override void OnUpdate(float delta)
		{
			// No motion while hidden or with zero amplitude, and the elapsed time stops growing
			// then too.
			if(!WorldVisible || _amplitude == 0.0f) 
			{
				return;
			}
			_time += delta;
			// Subtracts the whole-number part of _time: with the default period of 1, a time of
			// 1.3 becomes 0.3.
			if(_time > _period) _time -= (int)_time / _period * _period;
			// The vertical offset is -amplitude * sin(2πt / period), truncated to int: amplitude
			// 10, period 1 and t = 0.25 give an offset of -10.
			base.Position = _startPosition + new Vector(0, (int)(-_amplitude*Mathf.Sin(2*Mathf.PI * _time / _period)));
		}

		public void setItem(Loot.ItemDesc item)
		{
			if(item == null)
				return;
			// Uses the icon name up to its first dot, so sword.png becomes textures/sword; a name
			// with no dot gives just textures/.
			_iconImage.ImageId = String.Format("textures/{0}", item.icon.Substring(0,Math.Max(item.icon.IndexOf("."),0)));
		}

		public void setItem(uint itemId)
		{
			Logic.LogicSession session = GameCore.getSession();
			if(session == null)
				return;

			Loot.ItemDesc item = session.itemsCollection.getItemDefaults(itemId);
			setItem(item);
		}

		internal void setUnit(DataStructs.ArmyUnit armyUnit)
		{
			if(_iconImage == null)
				return;

			// A null unit hides the icon; otherwise the icon is loaded from the avatar folder by
			// the unit's icon name.
			_iconImage.Visible = (armyUnit != null);
			if(armyUnit!=null)
				_iconImage.ImageId = _resAvatarFolder + armyUnit.icon;
		}
	}
}
