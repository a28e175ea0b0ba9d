/// <summary>
/// Classifies the GPU into a VideoChipTypes value by matching lowercase substrings of Unity's
/// SystemInfo strings, and offers simpler vendor flags. getType tests its cases in order and takes
/// the first match. The two Tegra cases need "tegra" in the graphics device name and 2 or 4
/// processors, and the later cases search the graphics device version string. isTegra3 goes through
/// getType. The other flags read the device name (the device model for isAmazon) directly, so
/// isTegra also holds where getType found no Tegra type.
/// </summary>
public class VideoChip {
	static private bool defined = false;

	static private VideoChipTypes VideoChipType = VideoChipTypes.IPAD_2;

	static public VideoChipTypes getType {
		get {
			if (defined==true)
				return VideoChipType;
		
			if ((UnityEngine.SystemInfo.graphicsDeviceName.ToLower().Contains("tegra") == true) && (UnityEngine.SystemInfo.processorCount == 2))
					VideoChipType	= VideoChipTypes.NVIDIA_TEGRA_2;
			else if ((UnityEngine.SystemInfo.graphicsDeviceName.ToLower().Contains("tegra") == true) && (UnityEngine.SystemInfo.processorCount==4))
					VideoChipType	= VideoChipTypes.NVIDIA_TEGRA_3;
			else if ( UnityEngine.SystemInfo.graphicsDeviceVersion.ToLower().Contains("mali-400") == true )
					VideoChipType	= VideoChipTypes.MALI_400;
			else if ( (UnityEngine.SystemInfo.graphicsDeviceVersion.ToLower().Contains("adreno")==true) && (UnityEngine.SystemInfo.graphicsDeviceVersion.ToLower().Contains("320")==true))
				VideoChipType	= VideoChipTypes.MALI_400;
			else if ( UnityEngine.SystemInfo.graphicsDeviceVersion.ToLower().Contains("imgsgx543-58.6"))
					VideoChipType	= VideoChipTypes.IPAD_2;
			else if ( UnityEngine.SystemInfo.graphicsDeviceVersion.ToLower().Contains("imgsgx543-63.24"))
				VideoChipType	= VideoChipTypes.IPAD_3;
			else
					VideoChipType	= VideoChipTypes.UNDEFINED;
			return VideoChipType;
		}
	}
	
	static public bool isTegra3 {
		get {
			return VideoChipTypes.NVIDIA_TEGRA_3 == getType;
		}
	}
	
	static public bool isAmazon {
		get {
			if (UnityEngine.SystemInfo.deviceModel.ToLower().Contains("amazon"))
				return true;
			else
				return false;
		}
	}
	
	static public bool isTegra {
		get {
			return UnityEngine.SystemInfo.graphicsDeviceName.ToLower().Contains("tegra");
		}
	}

	static public bool isPowerVR {
		get {
			return UnityEngine.SystemInfo.graphicsDeviceName.ToLower().Contains("powervr");
		}
	}

    static public bool isAdreno {
        get {
            return UnityEngine.SystemInfo.graphicsDeviceName.ToLower().Contains("adreno");
        }
    }
	
	static public bool isMali {
		get {
			return UnityEngine.SystemInfo.graphicsDeviceName.ToLower().Contains("mali");
		}
	}
}
