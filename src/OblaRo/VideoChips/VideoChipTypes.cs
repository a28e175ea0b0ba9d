/// <summary>
/// The graphics chips that VideoChip tells apart from UnityEngine.SystemInfo (the device's GPU name and version and
/// its processor count); the game lowers some quality settings on the weaker ones.
/// </summary>
public enum VideoChipTypes
{
	UNDEFINED,
	NVIDIA_TEGRA_2,
	NVIDIA_TEGRA_3,
	MALI_400,
	IPAD_2,
	IPAD_3,
}
