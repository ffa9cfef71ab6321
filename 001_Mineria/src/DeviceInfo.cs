/*
 * Collects hardware and platform details from Unity's SystemInfo, plus identifiers read through
 * Android Java calls, into one object whose fields serialize under single-letter keys. Capture
 * fills every field. Each Read helper calls into Java through AndroidJavaClass and returns an
 * empty string if anything throws, for example off Android. GetIdentifiers tags each non-empty
 * identifier with a prefix. It returns null rather than an empty array when none was read.
 */
using System.Collections.Generic;
using fastJSON;
using UnityEngine;

public sealed class DeviceInfo {
	[SerializedName( "A" )]
	public string DeviceModel;

	[SerializedName( "B" )]
	public string DeviceName;

	[SerializedName( "C" )]
	public string OperatingSystem;

	[SerializedName( "D" )]
	public int ProcessorCount;

	[SerializedName( "E" )]
	public string ProcessorType;

	[SerializedName( "F" )]
	public int SystemMemorySize;

	[SerializedName( "G" )]
	public string SystemLanguage;

	[SerializedName( "H" )]
	public string GraphicsDeviceName;

	[SerializedName( "I" )]
	public string GraphicsDeviceVersion;

	[SerializedName( "J" )]
	public int GraphicsMemorySize;

	[SerializedName( "K" )]
	public int GraphicsPixelFillrate;

	[SerializedName( "L" )]
	public int GraphicsShaderLevel;

	[SerializedName( "M" )]
	public int MaxTextureSize;

	/// <summary>
	/// Bit flags filled by Capture, one bit per supported feature, from bit 0 up to bit 12.
	/// </summary>
	[SerializedName( "O" )]
	public int Capabilities;

	/// <summary>
	/// May be null when no identifier could be read.
	/// </summary>
	[SerializedName( "P" )]
	public string[] Identifiers;

	[SerializedName( "Q" )]
	public string Manufacturer;

	[SerializedName( "R" )]
	public string Product;

	public static string ReadPrimaryIdentifier() {
		string ret = string.Empty;
		try {
			// Each step uses the object returned by the previous one. A Java exception or a null
			// result at any point lands in the catch and yields an empty string.
			AndroidJavaClass clsBuild = new AndroidJavaClass( StringTable.Get2( 1990694093 ) );
			AndroidJavaObject jcontext = clsBuild.GetStatic<AndroidJavaObject>( StringTable.Get2( 1990694114 ) );
			AndroidJavaObject jContentResolver = jcontext.Call<AndroidJavaObject>( StringTable.Get2( 1990703742 ), StringTable.Get2( 1990675923 ) );
			ret = jContentResolver.Call<string>( StringTable.Get2( 1990675951 ) );
		} catch {
			ret = string.Empty;
		}
		return ret;
	}

	/// <summary>
	/// Same chain as ReadPrimaryIdentifier with one more call, reading the string from the final
	/// object returned.
	/// </summary>
	public static string ReadSecondaryIdentifier() {
		string deviceid = string.Empty;
		try {
			AndroidJavaClass clsBuild = new AndroidJavaClass( StringTable.Get2( 1990694093 ) );
			AndroidJavaObject jcontext = clsBuild.GetStatic<AndroidJavaObject>( StringTable.Get2( 1990694114 ) );
			AndroidJavaObject jContentResolver = jcontext.Call<AndroidJavaObject>( StringTable.Get2( 1990703742 ), StringTable.Get2( 1990675953 ) );
			AndroidJavaObject jtel = jContentResolver.Call<AndroidJavaObject>( StringTable.Get2( 1990675852 ) );
			deviceid = jtel.Call<string>( StringTable.Get2( 1990675860 ) );
		} catch {
			deviceid = string.Empty;
		}
		return deviceid;
	}

	public static string ReadManufacturer() {
		string sdkUid = string.Empty;
		try {
			// Reads a static string field from a Java class; any failure returns an empty string.
			AndroidJavaClass jnsdk = new AndroidJavaClass( StringTable.Get2( 1990675896 ) );
			sdkUid = jnsdk.GetStatic<string>( StringTable.Get2( 1990675791 ) );
		} catch {
			sdkUid = string.Empty;
		}
		return sdkUid;
	}

	public static string ReadProduct() {
		string sdkDeviceId = string.Empty;
		try {
			// Same pattern as ReadManufacturer, reading a different static field of the same
			// class.
			AndroidJavaClass jnsdk = new AndroidJavaClass( StringTable.Get2( 1990675896 ) );
			sdkDeviceId = jnsdk.GetStatic<string>( StringTable.Get2( 1990675805 ) );
		} catch {
			sdkDeviceId = string.Empty;
		}
		return sdkDeviceId;
	}

	public static string[] GetIdentifiers() {
		string[] accounts = null;
		List<string> accs = new List<string>();
		string snAccount = ReadPrimaryIdentifier();
		if( !string.IsNullOrEmpty( snAccount ) ) {
			accs.Add( StringTable.Get2( 1990675823 ) + snAccount );
		}
		string imeiAccount = ReadSecondaryIdentifier();
		if( !string.IsNullOrEmpty( imeiAccount ) ) {
			// Every occurrence of a StringTable substring is removed from the second identifier
			// before it is tagged.
			accs.Add( StringTable.Get2( 1990675839 ) + imeiAccount.Replace( StringTable.Get2( 1990716292 ), string.Empty ) );
		}
		// An empty list leaves accounts null, so callers get null instead of a zero-length array.
		if( accs.Count > 0 ) {
			accounts = accs.ToArray();
		}
		return accounts;
	}

	/// <summary>
	/// Returns a new, initialized <see cref="DeviceInfo"/> instance.
	/// </summary>
	public static DeviceInfo Capture() {
		DeviceInfo info = new DeviceInfo();
		info.DeviceModel = SystemInfo.deviceModel;
		info.DeviceName = SystemInfo.deviceName;
		info.OperatingSystem = SystemInfo.operatingSystem;
		info.ProcessorCount = SystemInfo.processorCount;
		info.ProcessorType = SystemInfo.processorType;
		info.SystemMemorySize = SystemInfo.systemMemorySize;
		info.SystemLanguage = Application.systemLanguage.ToString();
		info.GraphicsDeviceName = SystemInfo.graphicsDeviceName;
		info.GraphicsDeviceVersion = SystemInfo.graphicsDeviceVersion;
		info.GraphicsMemorySize = SystemInfo.graphicsMemorySize;
		info.GraphicsPixelFillrate = SystemInfo.graphicsPixelFillrate;
		info.GraphicsShaderLevel = SystemInfo.graphicsShaderLevel;
		info.MaxTextureSize = SystemInfo.maxTextureSize;
		info.Identifiers = GetIdentifiers();
		info.Manufacturer = ReadManufacturer();
		info.Product = ReadProduct();
		// Each supported feature sets its own bit. A device supporting only the accelerometer and
		// the gyroscope gets (1 << 1) | (1 << 3) = 2 + 8 = 10.
		if( SystemInfo.supports3DTextures ) info.Capabilities |= ( 1 << 0 );
		if( SystemInfo.supportsAccelerometer ) info.Capabilities |= ( 1 << 1 );
		if( SystemInfo.supportsComputeShaders ) info.Capabilities |= ( 1 << 2 );
		if( SystemInfo.supportsGyroscope ) info.Capabilities |= ( 1 << 3 );
		if( SystemInfo.supportsImageEffects ) info.Capabilities |= ( 1 << 4 );
		if( SystemInfo.supportsInstancing ) info.Capabilities |= ( 1 << 5 );
		if( SystemInfo.supportsLocationService ) info.Capabilities |= ( 1 << 6 );
		if( SystemInfo.supportsRenderTextures ) info.Capabilities |= ( 1 << 7 );
		if( SystemInfo.supportsRenderToCubemap ) info.Capabilities |= ( 1 << 8 );
		if( SystemInfo.supportsShadows ) info.Capabilities |= ( 1 << 9 );
		if( SystemInfo.supportsSparseTextures ) info.Capabilities |= ( 1 << 10 );
		if( SystemInfo.supportsVertexPrograms ) info.Capabilities |= ( 1 << 11 );
		if( SystemInfo.supportsVibration ) info.Capabilities |= ( 1 << 12 );

		return info;
	}
}
