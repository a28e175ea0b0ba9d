/*
 * Maps each easing Type to an Easer delegate. Every curve except Linear is written once in its
 * "In" form on 0..1, and _Apply builds the Out and InOut forms by mirroring it. The returned
 * closure clamps t before applying the curve. It then scales the curve value onto from..to. Only t
 * is clamped: the Back curves overshoot, so their results can leave the from..to range.
 */
using System;

/// <summary>
/// Easing curves by name (the "ease_type" attribute of moving widgets, camera moves): GetEaser(type) gives a
/// function easer(from, to, t) that goes from "from" (t = 0) to "to" (t = 1) along the curve; t is clamped to 0..1.
/// "In" curves start slowly, "Out" curves end slowly, "InOut" curves do both.
/// </summary>
public static class Easing
{
	public enum Type
	{
		Linear,
		InQuad,
		OutQuad,
		InOutQuad,
		InCubic,
		OutCubic,
		InOutCubic,
		InQuart,
		OutQuart,
		InOutQuart,
		InQuint,
		OutQuint,
		InOutQuint,
		InSine,
		OutSine,
		InOutSine,
		InExpo,
		OutExpo,
		InOutExpo,
		InCirc,
		OutCirc,
		InOutCirc,
		InBack,
		OutBack,
		InOutBack,
		InBounce,
		OutBounce,
		InOutBounce
	}

	public delegate float Easer(float from, float to, float t);

	private enum Mode
	{
		In,
		Out,
		InOut
	}

	/// <summary>
	/// Linear returns its own closure and skips _Apply. Every other case picks an In curve and a
	/// mode, which the final closure captures. A Type value outside the enum throws here, when the
	/// easer is requested, not later when it is called.
	/// </summary>
	public static Easer GetEaser(Type theType)
	{
		Func<float, float> curve;
		Mode mode;
		switch (theType)
		{
			case Type.Linear: return (from, to, t) => from + (to - from) * _Clamp(t);
			case Type.InQuad: curve = _Quad; mode = Mode.In; break;
			case Type.OutQuad: curve = _Quad; mode = Mode.Out; break;
			case Type.InOutQuad: curve = _Quad; mode = Mode.InOut; break;
			case Type.InCubic: curve = _Cubic; mode = Mode.In; break;
			case Type.OutCubic: curve = _Cubic; mode = Mode.Out; break;
			case Type.InOutCubic: curve = _Cubic; mode = Mode.InOut; break;
			case Type.InQuart: curve = _Quart; mode = Mode.In; break;
			case Type.OutQuart: curve = _Quart; mode = Mode.Out; break;
			case Type.InOutQuart: curve = _Quart; mode = Mode.InOut; break;
			case Type.InQuint: curve = _Quint; mode = Mode.In; break;
			case Type.OutQuint: curve = _Quint; mode = Mode.Out; break;
			case Type.InOutQuint: curve = _Quint; mode = Mode.InOut; break;
			case Type.InSine: curve = _Sine; mode = Mode.In; break;
			case Type.OutSine: curve = _Sine; mode = Mode.Out; break;
			case Type.InOutSine: curve = _Sine; mode = Mode.InOut; break;
			case Type.InExpo: curve = _Expo; mode = Mode.In; break;
			case Type.OutExpo: curve = _Expo; mode = Mode.Out; break;
			case Type.InOutExpo: curve = _Expo; mode = Mode.InOut; break;
			case Type.InCirc: curve = _Circ; mode = Mode.In; break;
			case Type.OutCirc: curve = _Circ; mode = Mode.Out; break;
			case Type.InOutCirc: curve = _Circ; mode = Mode.InOut; break;
			case Type.InBack: curve = _Back; mode = Mode.In; break;
			case Type.OutBack: curve = _Back; mode = Mode.Out; break;
			case Type.InOutBack: curve = _Back; mode = Mode.InOut; break;
			case Type.InBounce: curve = _Bounce; mode = Mode.In; break;
			case Type.OutBounce: curve = _Bounce; mode = Mode.Out; break;
			case Type.InOutBounce: curve = _Bounce; mode = Mode.InOut; break;
			default: throw new ArgumentOutOfRangeException("theType", theType, "Unknown easing type");
		}
		return (from, to, t) => from + (to - from) * _Apply(curve, mode, _Clamp(t));
	}

	/// <summary>
	/// Out mirrors the In curve about both axes. InOut runs the In curve at double speed on each
	/// half and joins the halves at 0.5. For example, with _Quad, t = 0.25 gives 0.25 * 0.5 =
	/// 0.125, and t = 0.75 gives 1 - 0.25 * 0.5 = 0.875.
	/// </summary>
	private static float _Apply(Func<float, float> theIn, Mode theMode, float t)
	{
		switch (theMode)
		{
			case Mode.Out:
				return 1f - theIn(1f - t);
			case Mode.InOut:
				return t < 0.5f ? theIn(2f * t) * 0.5f : 1f - theIn(2f - 2f * t) * 0.5f;
			default:
				return theIn(t);
		}
	}

	private static float _Clamp(float t)
	{
		return t < 0f ? 0f : (t > 1f ? 1f : t);
	}

	// the "In" form of each curve, t in 0..1
	private static float _Quad(float t) { return t * t; }
	private static float _Cubic(float t) { return t * t * t; }
	private static float _Quart(float t) { return t * t * t * t; }
	private static float _Quint(float t) { return t * t * t * t * t; }
	private static float _Sine(float t) { return 1f - (float)Math.Cos(t * Math.PI / 2); }
	/// <summary>
	/// Without the t &lt;= 0 branch, the formula would give 2^-10 ≈ 0.000977 at t = 0, so the curve
	/// would not start at 0. At t = 0.5 it gives 2^-5 = 0.03125.
	/// </summary>
	private static float _Expo(float t) { return t <= 0f ? 0f : (float)Math.Pow(2, 10 * (t - 1)); }
	private static float _Circ(float t) { return 1f - (float)Math.Sqrt(1 - t * t); }
	/// <summary>
	/// Dips below 0 before rising to 1 at t = 1; for example, t = 0.5 gives 0.25 * (1.35079 -
	/// 1.70158) ≈ -0.0877.
	/// </summary>
	private static float _Back(float t) { const float s = 1.70158f; return t * t * ((s + 1) * t - s); }

	/// <summary>
	/// Trace: t = 1 gives u = 0, the first band and outValue 0, so the result is 1. t = 0 gives u =
	/// 1, the last band, where u - 2.625/2.75 ≈ 0.0455 yields outValue ≈ 1, so the result is ≈ 0.
	/// </summary>
	private static float _Bounce(float t)
	{
		// the "In" bounce is the mirrored "Out" bounce
		float u = 1f - t;
		float outValue;
		if (u < 1f / 2.75f)
		{
			outValue = 7.5625f * u * u;
		}
		else if (u < 2f / 2.75f)
		{
			u -= 1.5f / 2.75f;
			outValue = 7.5625f * u * u + 0.75f;
		}
		else if (u < 2.5f / 2.75f)
		{
			u -= 2.25f / 2.75f;
			outValue = 7.5625f * u * u + 0.9375f;
		}
		else
		{
			u -= 2.625f / 2.75f;
			outValue = 7.5625f * u * u + 0.984375f;
		}
		return 1f - outValue;
	}
}
