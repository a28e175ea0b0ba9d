/*
 * Draws a progress bar from two frames of one image: frame 0 is the filled part and frame 1 the
 * empty part. SetValue stores the value clamped to [0, 1]. OnUpdateState turns the value into an
 * indicator pixel position along the current orientation. OnUpdateSequence splits the widget
 * rectangle at that position and emits one image rectangle per part, cropped from the
 * corresponding frame. Indexed attributes let layout data set the image, its row and column
 * counts, the orientation and the value.
 */
using Common;
using Geom2d;
using Graphics;
using Gui.Interfaces;
using UnityEngine;
using System;
using System.Globalization;
using Rect = Geom2d.Rect;


namespace Gui
{
public class ProgressWidget : Widget
{
	// *** CONSTANTS ***
	public const string TypeName = "progress";
	
	// *** DECLARATION ***
	protected string mImageId = String.Empty;
	/// <summary>
	/// Each widget owns its own Image object, and the setters copy into it rather than replacing
	/// the reference.
	/// </summary>
	protected Image mImage = new Image();
	protected ProgressOrientation mOrientation;
	protected float mValue = 0.0f;
	protected uint mImageFullFrame = 0;
	protected uint mImageEmptyFrame = 1;
	/// <summary>
	/// Pixel position inside the widget where the filled part ends; it is recomputed by
	/// UpdateIndicator.
	/// </summary>
	protected Vector mIndicatorPosition = new Vector(0, 0);
	
	// Конструктор
	public ProgressWidget()
	{
		// Only the exact type resets here, so subclasses can reset after their own fields are
		// initialised.
		if (GetType() == typeof(ProgressWidget))
			Reset();
	}

	// Вернуть название образа прогресса
	public string ImageId
	{
		get { return mImageId; }
		set
		{
			mImageId = value;
			// The image fetched by id is copied into the widget's own Image instance; the field
			// itself is never reassigned.
			mImage.Copy(ResourceManager.Singleton.GetImage(mImageId));
		
			Invalidate();
		}
	}
	
	// Вернуть образ прогресса
	public Image Image
	{
		get { return mImage; }
		set
		{
			mImage.Copy(value);
			Invalidate();
		}
	}
	
	// Установить ориентацию образа прогресса
	public ProgressOrientation Orientation
	{
		get { return mOrientation; }
		set
		{
			if (mOrientation != value)
			{
				mOrientation = value;
			
				Invalidate();
			}
		}
	}
	
	// Вернуть текущее значение прогресса
	public float Value
	{
		set { SetValue(value); }
		get { return mValue; }
	}

	public override string GetTypeName()
	{
		return TypeName;
	}
	
	// Копирование с другого объекта теми же типами
	public override Widget Copy(Widget theWidget)
	{
		// Сначала вызываю родителя, чтобы скопировать его часть объекта
		base.Copy(theWidget);
		
		ProgressWidget progress = theWidget as ProgressWidget;
		if (progress != null)
		{
			mImageId = progress.ImageId;
			mImage.Copy(progress.Image);
			mOrientation = progress.Orientation;
			// Uses the Value setter, so the copied value goes through SetValue's clamping.
			Value = progress.Value;
		}

		return this;
	}
	
	// Сброс настроек по умолчанию
	public override void Reset()
	{
		// Сначала сброс настроек по умолчанию родительского объекта
		base.Reset();
		
		mImageId      = String.Empty;
		mImage.Reset();
		mOrientation      = ProgressOrientation.east;
		mValue            = 0;
		// Frame 0 is drawn for the filled part and frame 1 for the empty part.
		mImageFullFrame   = 0;
		mImageEmptyFrame  = 1;
	}
	
	// Требуемый размер виджета
	public override Size GetActualSize()
	{
		if (!mImage.IsValid)
			return base.GetActualSize();
		
		// The preferred size is the size of a single frame, frame 0.
		return mImage.GetFrameRect(0).Size;
	}
	
	// Клонирование класса с сохранением всех атрибутов
	public override Widget Clone()
	{
		return new ProgressWidget().Copy(this);
	}

	public override void OnUpdateState()
	{
		base.OnUpdateState();

		// The indicator is refreshed on every state update, after the base class has settled Width
		// and Height.
		UpdateIndicator();
	}

	public override void OnUpdateSequence()
	{
		if (!mImage.IsValid)
			return;

		Rect visibleRect = new Rect(0, 0, 0, 0);
		Rect blankRect = new Rect(0, 0, 0, 0);

		// East fills from the left, west from the right, south from the top and north from the
		// bottom. For example, with north and height 100, an indicator y of 75 fills the bottom 25
		// pixels.
		switch (mOrientation)
		{
			case ProgressOrientation.east:
				visibleRect = new Rect(0, 0, mIndicatorPosition.x, mRect.Height);
				blankRect = new Rect(mIndicatorPosition.x, 0, mRect.Width-mIndicatorPosition.x, mRect.Height);
				break;
			case ProgressOrientation.west:
				visibleRect = new Rect(mIndicatorPosition.x, 0, mRect.Width-mIndicatorPosition.x, mRect.Height);
				blankRect = new Rect(0, 0, mIndicatorPosition.x, mRect.Height);
				break;
			case ProgressOrientation.south:
				visibleRect = new Rect(0, 0, mRect.Width, mIndicatorPosition.y);
				blankRect = new Rect(0, mIndicatorPosition.y, mRect.Width, mRect.Height-mIndicatorPosition.y);
				break;
			case ProgressOrientation.north:
				visibleRect = new Rect(0, mIndicatorPosition.y, mRect.Width, mRect.Height-mIndicatorPosition.y);
				blankRect = new Rect(0, 0, mRect.Width, mIndicatorPosition.y);
				break;
		}

		// Пустая часть фрейм
		if (!blankRect.IsEmpty && mImage.HasFrame(mImageEmptyFrame))
		{
			var emptyPart = new ImageRect(mImage.Texture, mImage.TextureAChannel);
			emptyPart.Rect = LocalRect;
			emptyPart.TexRect = mImage.GetFrameRect(mImageEmptyFrame);
			emptyPart = emptyPart.Intersect(blankRect);
			emptyPart.NormalizeTexCoords();
			emptyPart.Offset(mWorldPosition);
			
			// The empty part is added before the filled part, so the filled part comes later in
			// the sequence.
			mSequence.Add(emptyPart);
		}

		// Заполненная часть фрейм
		if (!visibleRect.IsEmpty && mImage.HasFrame(mImageFullFrame))
		{
			var fullPart = new ImageRect(mImage.Texture, mImage.TextureAChannel);
			fullPart.Rect = LocalRect;
			fullPart.TexRect = mImage.GetFrameRect(mImageFullFrame);
			fullPart = fullPart.Intersect(visibleRect);
			fullPart.NormalizeTexCoords();
			fullPart.Offset(mWorldPosition);

			mSequence.Add(fullPart);
		}

		// The base sequence is appended after the progress parts.
		base.OnUpdateSequence();
	}
	
	// Запрос числового идентификатора атрибута
	public override int GetAttributeIndex(string theName)
	{
		// Local names are numbered from ProgressWidgetAttributes.begin; unknown names go to the
		// base class.
		for (int i = 0; i < mAttrNames.Length; ++i)
			if (mAttrNames[i] == theName)
				return i+(int)ProgressWidgetAttributes.begin;
		
		// Если атрибут не найден
		return base.GetAttributeIndex(theName);
	}
	
	public override string GetAttributeName(int theIndex)
	{
		if (theIndex >= (int)ProgressWidgetAttributes.begin && theIndex < (int)ProgressWidgetAttributes.end)
			return mAttrNames[theIndex];
		
		return base.GetAttributeName(theIndex);
	}
	
	// Получить количество атрибутов у виджета
	public override int GetAttrubuteCount()
	{
		return (int)ProgressWidgetAttributes.end;
	}
	
	public override bool SetAttribute(int theIndex, string theValue)
	{
		ProgressWidgetAttributes index = (ProgressWidgetAttributes)theIndex;
		switch (index)
		{
			case ProgressWidgetAttributes.begin:
				ImageId = theValue;
				return true;
			
			case ProgressWidgetAttributes.image_rows:
				mImage.Rows = System.Convert.ToUInt32(theValue);
				return true;
			
			case ProgressWidgetAttributes.image_cols:
				mImage.Cols = System.Convert.ToUInt32(theValue);
				return true;
			
			case ProgressWidgetAttributes.orientation:
				mOrientation = (ProgressOrientation)System.Convert.ToInt32(theValue);
				return true;
			
			case ProgressWidgetAttributes.value:
				mValue = System.Convert.ToSingle(theValue, CultureInfo.InvariantCulture);
				return true;
			
			default:
				return base.SetAttribute(theIndex, theValue);
		}
	}

	// Запросить атрибут по идентификатору
	public override bool GetAttribute(int theIndex, ref string theValue)
	{
		ProgressWidgetAttributes index = (ProgressWidgetAttributes)theIndex;
		switch (index)
		{
			case ProgressWidgetAttributes.begin:
				theValue = mImageId;
				return true;
			
			case ProgressWidgetAttributes.image_rows:
				theValue = mImage.Rows.ToString();
				return true;
			
			case ProgressWidgetAttributes.image_cols:
				theValue = mImage.Cols.ToString();
				return true;
			
			case ProgressWidgetAttributes.orientation:
				theValue = System.Convert.ToInt32(mOrientation).ToString();
				return true;
			
			case ProgressWidgetAttributes.value:
				theValue = mValue.ToString(CultureInfo.InvariantCulture);
				return true;
			
			default:
				return base.GetAttribute(theIndex, ref theValue);
		}
	}
	
	// Определить, равен ли атрибут по умолчанию
	public override bool IsDefaultAttribute(int _index)
	{
		ProgressWidgetAttributes index = (ProgressWidgetAttributes)_index;
		switch (index)
		{
			case ProgressWidgetAttributes.begin:
				return mImageId == String.Empty;
			
			case ProgressWidgetAttributes.image_rows:
				return mImage.Rows == 1;
				
			case ProgressWidgetAttributes.image_cols:
				return mImage.Cols == 1;
				
			case ProgressWidgetAttributes.orientation:
				return mOrientation == ProgressOrientation.east;
				
			case ProgressWidgetAttributes.value:
				return mValue == 0;
				
			default:
				return base.IsDefaultAttribute(_index);
		}
	}
	
	// Задать значение прогресса
	public virtual void SetValue(float theValue)
	{
		// The early exit compares the raw argument with the clamped stored value. The result is
		// clamped to [0, 1], e.g. 1.3 becomes 1 and -0.2 becomes 0.
		if (theValue == mValue)
			return;
		
		mValue = theValue;
		mValue = mValue > 1 ? 1 : mValue;
		mValue = mValue < 0 ? 0 : mValue;
		
		Invalidate();
	}

	public virtual void UpdateIndicator()
	{
		switch (mOrientation)
		{
			case ProgressOrientation.east:
				// East: with width 200 and value 0.25, x = 50, and y sits at half the height.
				mIndicatorPosition.x = (int)(Width*mValue);
				mIndicatorPosition.y = Height >> 1;
				break;

			case ProgressOrientation.north:
				mIndicatorPosition.x = Width >> 1;
				// North measures from the bottom: with height 100 and value 0.25, y = 75.
				mIndicatorPosition.y = (int)(Height * (1.0f - mValue));
				break;

			case ProgressOrientation.west:
				// West measures from the right: with width 200 and value 0.25, x = 150.
				mIndicatorPosition.x = (int)(Width * (1.0f - mValue));
				mIndicatorPosition.y = Height >> 1;
				break;

			case ProgressOrientation.south:
				mIndicatorPosition.x = Width >> 1;
				mIndicatorPosition.y = (int)(Height*mValue);
				break;
		}
	}

	// Увеличить значение прогресса
	public void OffsetValue(float theValue)
	{
		// Goes through SetValue, so the sum is clamped to [0, 1].
		SetValue(mValue+theValue);
	}

	/// <summary>
	/// Order must match ProgressWidgetAttributes starting at begin, which is the image entry.
	/// </summary>
	protected static readonly string[] mAttrNames = new string[]
		{"image", "image_cols", "image_rows", "orientation", "value"};
}

} // namespace Gui
