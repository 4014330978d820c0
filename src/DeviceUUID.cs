/*
 * Builds a device id afresh on each read of UUID by passing the runtime platform and the graphics
 * vendor id to IdGenerator, and offers an MD5 digest of that id. Each per-platform getter logs and
 * returns an empty string.
 */
using UnityEngine;

/// <summary>
/// Placeholder/Fallback generator for historical usages of DeviceUUID.
/// </summary>
public class DeviceUUID : Singleton<DeviceUUID>
{
    private  AndroidJavaObject currentActivity;
   
	public static string UUID
	{
		get
		{
			IdGenerator generator = new IdGenerator();
			string id = generator.GenerateId(Application.platform, SystemInfo.graphicsDeviceVendorID.ToString());
			return id;
		}
    }
	
	public string GetAndroidDeviceID () 
	{
		string deviceID = string.Empty;
		Debug.Log(" Device ID value is = " + deviceID );
		return deviceID;
	}
	
	public string GetIOSDeviceID () 
	{
		string deviceID = string.Empty;
		Debug.Log(" Device ID value is = " + deviceID );
		return deviceID;
	}

	public string GetWP8DeviceID () 
	{
		string deviceID = string.Empty;
		Debug.Log(" Device ID value is = " + deviceID );
		return deviceID;
	}
	
	public static string UUIDinMd5
	{
		get
		{
			// Recomputes UUID on every read before hashing it.
			return MD5Encoder.Md5Sum(UUID);
		}
	}  
}
