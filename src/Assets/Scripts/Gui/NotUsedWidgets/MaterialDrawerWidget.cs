/*
 * Draws one rectangle through BatchedRender using a private copy of a Unity material, and animates
 * it by writing a normalized cycle time into the shader's _CurTime property every frame. The
 * counter mCyclesLeft controls the animation: 0 means stopped, -1 means loop forever, and a
 * positive value counts the periods still to play. OnDraw creates the batched geometry while
 * cycles remain and frees it once they reach zero. UpdateGeometry pushes the color and numeric
 * user attributes into the material. Indexed attributes let layout data set the shader, color,
 * autostart, cycles, period and offset, and setting autostart or cycles restarts the animation at
 * once.
 */
using System;
using System.Globalization;
using UnityEngine;
using Geom2d;
using Common;
using Graphics;
using Gui.Interfaces;


namespace Gui
{
public class MaterialDrawerWidget : AnchorWidget
{
	// *** CONSTANTS ***
	public const string TypeName = "materialdrawer";

	// *** DECLARATION ***
	protected Material mPrivateMaterial = null;
	protected Color mColor = Color.white;
	protected bool mAutoStart = true;
	/// <summary>
	/// Used as the argument to StartAnimation when autostart or cycles is set; -1 (the default)
	/// starts an endless loop.
	/// </summary>
	protected int mCyclesCount = -1;
	protected float mPeriod = 1.0f;
	protected float mOffset = 0.0f;
	/// <summary>
	/// Remaining periods: 0 stops drawing, -1 loops forever, n &gt; 0 plays n more periods.
	/// </summary>
	int mCyclesLeft = 0;
	/// <summary>
	/// Time.time at which the current period began; OnDraw measures elapsed time from here.
	/// </summary>
	float mCycleStartTime = -1.0f;

	// Конструктор
	public MaterialDrawerWidget()
	{
		// Only the exact type resets here, so a subclass can run its own Reset after its fields
		// are initialised.
		if (GetType() == typeof(MaterialDrawerWidget))
			Reset();
	}

	public Material Material
	{
		get {return mPrivateMaterial;}
		// The previous private copy is destroyed and the incoming material is cloned. Color and
		// float changes made later therefore touch only this widget's copy, never the caller's
		// material.
		set
		{
			UnityEngine.Object.Destroy(mPrivateMaterial);
			if (value != null)
				mPrivateMaterial = new Material(value);
			else
				mPrivateMaterial = null;

			UpdateGeometry();
		}
	}

	public bool IsPlaying
	{
		// True both for the endless state (-1) and for any positive count of remaining periods.
		get { return !(mCyclesLeft == 0); }
	}

	public override string GetTypeName()
	{
		return TypeName;
	}

	public override void OnRelease()
	{
		UnityEngine.Object.Destroy(mPrivateMaterial);
		mPrivateMaterial = null;

		base.OnRelease();
	}

	public override void Reset()
	{
		base.Reset();

		UnityEngine.Object.Destroy(mPrivateMaterial);
		mPrivateMaterial = null;
		mAutoStart = true;
		mCyclesCount = -1;
		mPeriod = 1.0f;
		mOffset = 0.0f;
		// -1 makes a freshly reset widget play endlessly, matching the default autostart with
		// cycles -1.
		mCyclesLeft = -1;

		UpdateGeometry();
	}

	public override Widget Clone()
	{
		return new MaterialDrawerWidget().Copy(this);
	}

	// Перерасчитать геометрию
	public override void UpdateGeometry()
	{
		// With no allocated geometry there is nothing to update; OnDraw calls this again right
		// after CreateGeometry.
		if (BasicGeometryId != -1)
		{
			if (mPrivateMaterial != null)
			{
				if (mPrivateMaterial.HasProperty("_Color"))
					mPrivateMaterial.color = mColor;

				// Each user attribute maps to a shader property with a leading underscore. For
				// example, key "Speed" with value "2.5" sets the float _Speed to 2.5 if the shader
				// declares it; values that do not parse as floats are ignored.
				foreach (var attribPair in UserAttrs)
				{
					var propName = "_"+attribPair.Key;
					if (mPrivateMaterial.HasProperty(propName))
					{
						float val;
						if (float.TryParse(attribPair.Value, out val))
							mPrivateMaterial.SetFloat(propName, val);
					}
				}
			}

			// The material's own color carries the tint, so the rectangle itself is filled white;
			// a null material is passed through unchanged.
			BatchedRender.Instance.SetFillRect(BasicGeometryId, WorldRect, Color.white, mPrivateMaterial, WorldRect);
		}
	}

	// Обработать событие изменения флага "серость"
	public override void OnGrayingChanged(bool bNewGraying)
	{
		if (BasicGeometryId != -1)
		{
			// Graying halves the RGB channels and ungraying doubles them, so a toggle pair
			// restores the color, e.g. 0.8 → 0.4 → 0.8. Alpha is left untouched.
			var grayMul = bNewGraying ? 0.5f : 2.0f;

			if (mPrivateMaterial != null)
			{
				if (mPrivateMaterial.HasProperty("_Color"))
				{
					var color = mPrivateMaterial.color;
					color.r *= grayMul;
					color.g *= grayMul;
					color.b *= grayMul;

					mPrivateMaterial.color = color;
				}
			}
			else
			{
				// Without a material, the same factor is applied to the batched geometry's color
				// instead.
				BatchedRender.Instance.AdjustColor(BasicGeometryId, new Color(grayMul, grayMul, grayMul));
			}
		}
	}

	// Рисование виджета
	public override int OnDraw(int nPreviousGeometry)
	{
		// Geometry exists only while the animation plays; when the cycles reach zero it is
		// released and the widget draws nothing.
		if (mCyclesLeft != 0)
		{
			if (BasicGeometryId == -1)
			{
				CreateGeometry();
				UpdateGeometry();
			}
		}
		else if (BasicGeometryId != -1)
		{
			FreeGeometry();
		}

		// Установка геометрии
		if (BasicGeometryId != -1)
		{
			float pos = Time.time - mCycleStartTime;
			// Once a full period has passed, the phase is pinned to the end of the period for this
			// frame and a new period starts. With an endless loop, decrementing -1 gives -2, which
			// is clamped back to -1 so the loop never ends.
			if (pos > mPeriod)
			{
				mCycleStartTime = Time.time;
				pos = mPeriod;
				mCyclesLeft--;
				if (mCyclesLeft < -1)
					mCyclesLeft = -1;
			}

			// The phase is turned into a 0..1 fraction and shifted by the offset, wrapping once.
			// For example, with period 2 and offset 0.5, an elapsed time of 1.5 gives 0.75 + 0.5 =
			// 1.25 and is written as 0.25.
			pos /= mPeriod;
			pos += mOffset;
			if (pos > 1.0f)
				pos -= 1.0f;

			if (mPrivateMaterial != null && mPrivateMaterial.HasProperty("_CurTime"))
				mPrivateMaterial.SetFloat("_CurTime", pos);

			// Orders this rectangle after the previous widget's geometry, and returns its own id
			// so the next sibling is placed after it.
			BatchedRender.Instance.PlaceAfter(BasicGeometryId, nPreviousGeometry);

			return BasicGeometryId;
		}
		else
		{
			return nPreviousGeometry;
		}
	}

	public void StartAnimation(int nCycles)
	{
		// Any negative count becomes -1 (endless). A count of 0 stops the widget at once because
		// OnDraw frees the geometry.
		if (nCycles < 0)
			mCyclesLeft = -1;
		else
			mCyclesLeft = nCycles;

		mCycleStartTime = Time.time;
	}

	/// <summary>
	/// A graceful stop lets the current period finish by leaving exactly one cycle; an already
	/// stopped widget stays stopped.
	/// </summary>
	public void StopAnimation(bool bImmediately)
	{
		if (bImmediately)
			mCyclesLeft = 0;
		else if (mCyclesLeft != 0)
			mCyclesLeft = 1;
	}

	// Запрос числового идентификатора атрибута
	public override int GetAttributeIndex(string theName)
	{
		// Local attribute names are numbered from MaterialDrawerWidgetAttributes.begin; unknown
		// names fall through to the base class.
		for (int i = 0; i < mAttrNames.Length; ++i)
			if (mAttrNames[i] == theName)
				return i+(int)MaterialDrawerWidgetAttributes.begin;

		// Если атрибут не найден
		return base.GetAttributeIndex(theName);
	}

	public override string GetAttributeName(int theIndex)
	{
		if (theIndex >= (int)MaterialDrawerWidgetAttributes.begin && theIndex < (int)MaterialDrawerWidgetAttributes.end)
			return mAttrNames[theIndex - (int)MaterialDrawerWidgetAttributes.begin];

		return base.GetAttributeName(theIndex);
	}

	// Получить количество атрибутов у виджета
	public override int GetAttrubuteCount()
	{
		return (int)MaterialDrawerWidgetAttributes.end;
	}

	public override bool SetAttribute(int theIndex, string theValue)
	{
		MaterialDrawerWidgetAttributes index = (MaterialDrawerWidgetAttributes)theIndex;
		switch (index)
		{
		case MaterialDrawerWidgetAttributes.begin:
		{
			var mat = Shader.Find(theValue);
			// The value of an assignment expression is the assigned value, so the temporary
			// material made from the shader is destroyed. The setter has already cloned it into
			// mPrivateMaterial, which is kept.
			UnityEngine.Object.Destroy(Material = new Material(mat));
			UpdateGeometry();
			return true;
		}

		case MaterialDrawerWidgetAttributes.color:
			mColor = Common.Convert.ToColor(theValue);
			return true;

		case MaterialDrawerWidgetAttributes.autostart:
			// Any nonzero integer enables autostart; enabling restarts with the stored cycle
			// count, disabling stops immediately.
			mAutoStart = System.Convert.ToInt32(theValue) == 0 ? false : true;
			if (mAutoStart)
				StartAnimation(mCyclesCount);
			else
				StopAnimation(true);
			return true;

		case MaterialDrawerWidgetAttributes.cycles:
			mCyclesCount = System.Convert.ToInt32(theValue);
			if (mAutoStart)
				StartAnimation(mCyclesCount);
			return true;

		case MaterialDrawerWidgetAttributes.period:
			// Period and offset both take the absolute value of an invariant-culture float, so
			// "-2" becomes 2.
			mPeriod = Mathf.Abs(System.Convert.ToSingle(theValue, CultureInfo.InvariantCulture));
			return true;

		case MaterialDrawerWidgetAttributes.offset:
			mOffset = Mathf.Abs(System.Convert.ToSingle(theValue, CultureInfo.InvariantCulture));
			return true;

		default:
			return base.SetAttribute(theIndex, theValue);
		}
	}

	// Запросить атрибут по идентификатору
	public override bool GetAttribute(int theIndex, ref string theValue)
	{
		MaterialDrawerWidgetAttributes index = (MaterialDrawerWidgetAttributes)theIndex;
		switch (index)
		{
		case MaterialDrawerWidgetAttributes.begin:
			theValue = Material.shader.name;
			return true;

		case MaterialDrawerWidgetAttributes.color:
			theValue = Common.Convert.ToString(mColor);
			return true;

		case MaterialDrawerWidgetAttributes.autostart:
			theValue = (mAutoStart ? 1 : 0).ToString();
			return true;

		case MaterialDrawerWidgetAttributes.cycles:
			theValue = mCyclesCount.ToString();
			return true;

		case MaterialDrawerWidgetAttributes.period:
			theValue = mPeriod.ToString(CultureInfo.InvariantCulture);
			return true;

		case MaterialDrawerWidgetAttributes.offset:
			theValue = mOffset.ToString(CultureInfo.InvariantCulture);
			return true;

		default:
			return base.GetAttribute(theIndex, ref theValue);
		}
	}

	// Определить, равен ли атрибут по умолчанию
	public override bool IsDefaultAttribute(int _index)
	{
		bool def = true;
		MaterialDrawerWidgetAttributes index = (MaterialDrawerWidgetAttributes)_index;
		switch (index)
		{
		case MaterialDrawerWidgetAttributes.begin:
			return Material == null;

		case MaterialDrawerWidgetAttributes.color:
			return mColor == Color.white;

		case MaterialDrawerWidgetAttributes.autostart:
			// Equivalent to returning mAutoStart, since true is the default.
			return !mAutoStart ? false : def;

		case MaterialDrawerWidgetAttributes.cycles:
			return mCyclesCount == -1;

		case MaterialDrawerWidgetAttributes.period:
			return Mathf.Abs(mPeriod - 1.0f) < 1e-06f;

		case MaterialDrawerWidgetAttributes.offset:
			return Mathf.Abs(mOffset) < 1e-06f;

		default:
			return base.IsDefaultAttribute(_index);
		}
	}

	/// <summary>
	/// Order must match MaterialDrawerWidgetAttributes starting at begin, which is the shader
	/// entry.
	/// </summary>
	protected static readonly string[] mAttrNames = new string[]
		{"shader", "color", "autostart", "cycles", "period", "offset"};
}

} // namespace Gui
