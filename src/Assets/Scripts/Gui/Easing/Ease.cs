using System;

/// <summary>
/// Parametric easing curves on t = 0..1 that go from 0 to 1.
/// </summary>
public static class Ease
{
	/// An exponential curve: (1 - e^(p*t)) / (1 - e^p). A negative p rises fast and then slowly (so
	/// "1 - Exponential(-1, t)" is an inertia that dies away), a positive p the other way round; p = 0 is linear.
	public static float Exponential(float theParam, float t)
	{
		if (t <= 0f)
		{
			return 0f;
		}
		if (t >= 1f)
		{
			return 1f;
		}
		if (Math.Abs(theParam) < 1e-5f)
		{
			return t;
		}
		return (float)((1.0 - Math.Exp(theParam * t)) / (1.0 - Math.Exp(theParam)));
	}
}
