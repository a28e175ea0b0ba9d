namespace SharedTypes
{
	public enum ANDROID_DEVICE_SUBTYPE
	{
		/// <summary>
		/// UNKNOWN is -1, so TEGRA_III is 0, the default-initialised value.
		/// </summary>
		UNKNOWN = -1,
		TEGRA_III,	// Nvidia Shield
		KINDLE_FIRE // Amazon Kindle Fire
	}
}
