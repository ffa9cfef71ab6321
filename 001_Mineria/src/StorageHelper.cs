/*
 * Screen and device helpers plus an on-disk store. Saved values become JSON, then UTF-8 bytes,
 * then gzip, then pass through a cipher with a 16-byte key mixed from the file name and a seed
 * before being written under the persistent or temporary path; loading runs those steps backwards.
 * The device id is cached in a static and kept in its own file keyed by a fixed seed. Object files
 * saved and read through SaveTo and ReadFrom derive their key from that device id. The load
 * helpers log failures and return null or default instead of throwing.
 */
using UnityEngine;
using System;
using System.Threading;
using System.IO;

using Ionic.Zlib;
using Mineria.Data;
using Mineria.GUI;
using Mineria.HumanInput;

public static partial class StorageHelper
{
	private static string mUUID;
  private static string mBuildUUID;
	private static string mPersistentDataPath;
	private static string mTemporaryCachePath;

	static StorageHelper()
	{
	}

	public static Vector2 GetUiSize()
	{
		UIRoot root = UnityEngine.Object.FindObjectOfType<UIRoot>();
		// Integer math truncates the width: manualHeight 640 on a 1920 by 1080 screen gives 1137,
		// not 1137.8.
		return new Vector2(root.manualHeight * Screen.width / Screen.height, root.manualHeight);
	}

	public static float GetUiScale()
	{
	    UIRoot root = UnityEngine.Object.FindObjectOfType<UIRoot>();
	    // Screen pixels per UI unit; a 1080-pixel-tall screen with manualHeight 640 gives 1.6875.
	    return (float)Screen.height / root.manualHeight;
	}

  public static double GetDpi()
  {
    // The negated test sends both zero (reported when density is unknown) and NaN to the 96
    // fallback.
    return !(Screen.dpi > 0.0f) ? 96.0f : Screen.dpi;
  }

	public static double GetWidthInches()
	{
		return Screen.width / GetDpi();
	}

	public static double GetHeightInches()
	{
		return Screen.height / GetDpi();
	}

	public static double GetDiagonalInches()
	{
		return Math.Sqrt(Math.Pow(GetWidthInches(), 2.0) + Math.Pow(GetHeightInches(), 2.0));
	}

	public enum DeviceClass { Phone, Tablet, IPhone, IPad }

	public static StorageHelper.DeviceClass GetDeviceClass()
	{
		// Only Phone or Tablet is returned. For example, 1080 by 1920 at 440 dpi is about 2.45 by
		// 4.36 inches, a diagonal near 5.0, so Phone.
		return GetDiagonalInches() < 6.0 ? StorageHelper.DeviceClass.Phone : StorageHelper.DeviceClass.Tablet;
	}

  public static int GetThreadId()
  {
    return Thread.CurrentThread.GetHashCode();
  }

  public static void VerifyThread(object obj, int key)
  {
    // key should be an earlier GetThreadId value; a mismatch only logs a warning and the caller
    // continues.
    if (key != StorageHelper.GetThreadId())
    {
      DebugLog.LogWarningFormat("Loading module:{0} encountered a network request when data is returned, can not carry out UI-related operations", new object[]
      {
        obj.GetType().FullName
      });
    }
  }

  public static string GetLanguageKey()
  {
    string result = null;
    // Only Russian, Spanish and German have their own keys; every other system language maps to
    // English.
    switch (Application.systemLanguage)
    {
      case SystemLanguage.Russian:
        result = "Russian";
        break;
      case SystemLanguage.Spanish:
        result = "Spanish";
        break;
      case SystemLanguage.German:
        result = "German";
        break;
      default:
        result = "English";
        break;
    }
    return result;
  }

	public static string GetDeviceId()
	{
		// An empty cached value counts as unset, so the file is retried.
		if (string.IsNullOrEmpty(StorageHelper.mUUID))
		{
			// The two-argument _CreateEncryptor calls GetDeviceId and would recurse here, so this
			// file uses a fixed seed instead.
			StorageHelper.mUUID = StorageHelper._DecompressDataFromBytes("_deviceprofiles_");
			if (string.IsNullOrEmpty(StorageHelper.mUUID))
			{
				// Generate a new device UUID.
				StorageHelper.mUUID = SystemInfo.deviceUniqueIdentifier;
				StorageHelper.mUUID = "KOCAccountProduce" + StorageHelper.mUUID;
				// Written back so later runs read the same id from the file rather than rebuilding
				// it.
				StorageHelper._CompressDataToBytes(StorageHelper.mUUID, "_deviceprofiles_");
			}
		}
		return StorageHelper.mUUID;
	}

  private static string _DecompressDataFromBytes(string uuid)
  {
    string result = null;
    try
    {
      byte[] data = StorageHelper.ReadPersistentBytes(uuid);
      if (data != null)
      {
        // The filename doubles as the key salt, so the file must be read under the name it was
        // saved with.
        Cipher cipher = StorageHelper._CreateEncryptor(uuid, "STORAGE_KEY_SEED_PLACEHOLDER", false);
        byte[] array = StorageHelper._Transform(cipher, data, 0, data.Length);
        MemoryStream input = new MemoryStream(array);
        GZipStream zipStream = new GZipStream(input, CompressionMode.Decompress);
        StreamReader streamReader = new StreamReader(zipStream);
        result = fastJSON.JSON.FromJson<string>(streamReader.ReadToEnd());
        streamReader.Close();
      }
    }
    catch (Exception e)
    {
      DebugLog.LogErrorFormat(string.Format("Get value from {0} occurred in an error: {1}", uuid, e.ToString()), new object[0]);
      result = null;
    }
    return result;
  }

  private static void _CompressDataToBytes(string data, string uuid)
  {
    try
    {
      MemoryStream memoryStream = new MemoryStream();
      GZipStream gZipStream = new GZipStream(memoryStream, CompressionMode.Compress);
      gZipStream.Strategy = CompressionStrategy.HuffmanOnly;
      byte[] bytes = System.Text.Encoding.UTF8.GetBytes(fastJSON.JSON.ToJson<string>(data));
      gZipStream.Write(bytes, 0, bytes.Length);
      gZipStream.Flush();
      // Closing writes the gzip trailer; MemoryStream.ToArray still works after the close, so the
      // full compressed bytes are read below.
      gZipStream.Close();
      Cipher cipher = StorageHelper._CreateEncryptor(uuid, "STORAGE_KEY_SEED_PLACEHOLDER", true);
      bytes = memoryStream.ToArray();
      byte[] data2 = StorageHelper._Transform(cipher, bytes, 0, bytes.Length);
      StorageHelper.WriteToPersistent(data2, uuid);
    }
    catch (Exception e)
    {
      DebugLog.LogErrorFormat(string.Format("Occurred in an error during saving to {0}:{1}", uuid, e.ToString()), new object[0]);
    }
	}

	public static string GetInstallId()
	{
		// A missing or unreadable file yields null, so a new random GUID is saved; that file's key
		// comes from the device id.
		if (StorageHelper.mBuildUUID == null) {
			StorageHelper.mBuildUUID = StorageHelper.ReadFromPersistent<string>("_buildprofiles_");
			if (StorageHelper.mBuildUUID == null) {
				// Generate a new build_uuid.
				StorageHelper.mBuildUUID = System.Guid.NewGuid().ToString();
				StorageHelper.SaveToPersistent<string>(StorageHelper.mBuildUUID, "_buildprofiles_");
			}
		}
		return StorageHelper.mBuildUUID;
	}

	private static Cipher _CreateEncryptor(string uid, bool forEncryption)
	{
		return StorageHelper._CreateEncryptor(uid, StorageHelper.GetDeviceId(), forEncryption);
	}

	private static Cipher _CreateEncryptor(string uid, string uuid, bool forEncryption)
	{
		byte[] array = new byte[16];
		byte[] bytes = System.Text.Encoding.UTF8.GetBytes(uuid);
		byte[] bytes2 = System.Text.Encoding.UTF8.GetBytes(uid);
		for (int i = 0; i < Mathf.Max(bytes.Length, bytes2.Length); i++)
		{
      // Each key byte stays in 0..127, and the shorter string wraps. For example, "ab" with "xyz"
      // gives 89, 91, 91; inputs longer than 16 bytes wrap around the key and add into earlier
      // slots.
      array[i % array.Length] = (byte)(((int)array[i % array.Length] + (int)bytes[i % bytes.Length] + (int)bytes2[i % bytes2.Length]) % 128);
		}
		Cipher cipher = new BufferedCipher(new WordRotationCipher());
		cipher.Init(forEncryption, new KeyParameter(array));
		return cipher;
	}

	private static byte[] _Transform(Cipher cipher, byte[] inputBuffer, int inputOffset, int inputCount)
	{
		// Sized by GetOutputSize, then trimmed to the count that ProcessBytes and DoFinal report.
		byte[] array = new byte[cipher.GetOutputSize(inputCount)];
		int outputBufferOffset = cipher.ProcessBytes(inputBuffer, inputOffset, inputCount, array, 0);
		int num = cipher.DoFinal(array, outputBufferOffset);
		int num2 = outputBufferOffset + num;
		byte[] array2 = new byte[num2];
		Array.Copy(array, 0, array2, 0, num2);
		return array2;
	}

	public static byte[] SerializeCompressed<T>(T data, string uuid)
	{
		MemoryStream memoryStream = new MemoryStream();
		GZipStream gZipStream = new GZipStream(memoryStream, CompressionMode.Compress);
		gZipStream.Strategy = CompressionStrategy.HuffmanOnly;
		byte[] array = System.Text.Encoding.UTF8.GetBytes(fastJSON.JSON.ToJson<T>(data));
		gZipStream.Write(array, 0, array.Length);
		gZipStream.Flush();
		gZipStream.Close();
		Cipher cipher = StorageHelper._CreateEncryptor(uuid, true);
		array = memoryStream.ToArray();
		byte[] result = StorageHelper._Transform(cipher, array, 0, array.Length);
		return result;
	}

	public static T DeserializeCompressed<T>(byte[] data, string uuid)
	{
		T result = default(T);
		// Unlike the load helpers, this lets decode errors reach the caller.
		Cipher cipher = StorageHelper._CreateEncryptor(uuid, false);
		byte[] array = StorageHelper._Transform(cipher, data, 0, data.Length);
		MemoryStream input = new MemoryStream(array);
		GZipStream zipStream = new GZipStream(input, CompressionMode.Decompress);
		StreamReader streamReader = new StreamReader(zipStream);
		result = fastJSON.JSON.FromJson<T>(streamReader.ReadToEnd());
		streamReader.Close();
		return result;
	}

	public static string GetPersistentPath()
	{
		if (string.IsNullOrEmpty(StorageHelper.mPersistentDataPath)) {
			StorageHelper.mPersistentDataPath = Application.persistentDataPath;
		}
		return StorageHelper.mPersistentDataPath;
	}

	public static string GetTemporaryPath()
	{
		if (string.IsNullOrEmpty(StorageHelper.mTemporaryCachePath)) {
			StorageHelper.mTemporaryCachePath = Application.temporaryCachePath;
		}
		return StorageHelper.mTemporaryCachePath;
	}

  public static void SaveToPersistent<T>(T data, string filename)
  {
    StorageHelper._SaveObject<T>(data, StorageHelper.GetPersistentPath(), filename);
  }

  public static void SaveToTemporary<T>(T data, string filename)
  {
    StorageHelper._SaveObject<T>(data, StorageHelper.GetTemporaryPath(), filename);
  }

	public static void WriteToPersistent(byte[] data, string filename)
	{
		string persistentDataPath = StorageHelper.GetPersistentPath();
		try
		{
			StorageHelper._SaveData(data, persistentDataPath, filename);
		}
		catch (Exception e)
		{
			DebugLog.LogErrorFormat(string.Format("Occurred in an error during saving to {0}:{1}", Path.Combine(persistentDataPath, filename), e.ToString()), new object[0]);
		}
	}

	public static void SaveRawPictureFile(byte[] data, string filename)
	{
		// Raw pictures are stored as given, with no JSON, gzip or cipher step.
		string path = Path.Combine(StorageHelper.GetPersistentPath(), "RawPictures");
		try
		{
			if (!Directory.Exists(path))
			{
				Directory.CreateDirectory(path);
			}
			StorageHelper._SaveData(data, path, filename);
		}
		catch (Exception e)
		{
			DebugLog.LogErrorFormat(string.Format("Occurred in an error during saving to {0}:{1}", Path.Combine(path, filename), e.ToString()), new object[0]);
		}
	}

	private static void _SaveObject<T>(T data, string path, string uuid)
	{
		// A null value is skipped without writing, leaving any earlier file in place.
		if (data != null) {
			try {
        byte[] data2 = StorageHelper.SerializeCompressed<T>(data, uuid);
				StorageHelper._SaveData(data2, path, uuid);
			} catch (Exception e) {
        DebugLog.LogErrorFormat(string.Format("Occurred in an error during saving to {0}:{1}", Path.Combine(path, uuid), e.ToString()), new object[0]);
			}
		}
	}

	public static T ReadFromPersistent<T>(string filename)
	{
		return StorageHelper._LoadObject<T>(StorageHelper.GetPersistentPath(), filename);
	}

	public static T ReadFromTemporary<T>(string filename)
	{
		return StorageHelper._LoadObject<T>(StorageHelper.GetTemporaryPath(), filename);
	}

	public static byte[] ReadPersistentBytes(string filename)
	{
		byte[] result = null;
		string persistentDataPath = StorageHelper.GetPersistentPath();
		try
		{
			result = StorageHelper._LoadData(persistentDataPath, filename);
		}
		catch (Exception e)
		{
			DebugLog.LogErrorFormat(string.Format("Get value from {0} occurred in an error: {1}", Path.Combine(persistentDataPath, filename), e.ToString()), new object[0]);
			result = null;
		}
		return result;
	}

	public static byte[] ReadTemporaryBytes(string filename)
	{
		byte[] result = null;
		// Reads from the RawPictures folder under the persistent path, where SaveRawPictureFile
		// writes.
		string path = Path.Combine(StorageHelper.GetPersistentPath(), "RawPictures");
		try
		{
			result = StorageHelper._LoadData(path, filename);
		}
		catch (Exception e)
		{
			DebugLog.LogErrorFormat(string.Format("Get value from {0} occurred in an error: {1}", Path.Combine(path, filename), e.ToString()), new object[0]);
			result = null;
		}
		return result;
	}

	private static T _LoadObject<T>(string path, string uuid)
	{
    T data = default(T);
    try {
      // A missing file makes File.OpenRead throw; the catch turns that into default(T).
      data = StorageHelper.DeserializeCompressed<T>(StorageHelper._LoadData(path, uuid), uuid);
    }
		catch (Exception e) {
      DebugLog.LogErrorFormat(string.Format("Get value from {0} occurred in an error: {1}", Path.Combine(path, uuid), e.ToString()), new object[0]);
      data = default(T);
		}
		return data;
	}

	private static byte[] _LoadData(string path, string uuid)
	{
    FileStream fsr = File.OpenRead(Path.Combine(path, uuid));
    MemoryStream mem = new MemoryStream();
    // Copies in 512-byte chunks until Read returns 0, then returns the whole file as one array.
    byte[] buffer = new byte[512];
    int r = 0;
    while ((r = fsr.Read(buffer, 0, buffer.Length)) > 0)
    {
      mem.Write(buffer, 0, r);
    }
    fsr.Close();
		return mem.ToArray();
	}

	private static void _SaveData(byte[] data, string path, string uuid)
	{
    // FileMode.Create truncates an existing file before writing; a name with a folder (V5/...)
    // gets its folder made first.
    Directory.CreateDirectory(Path.GetDirectoryName(Path.Combine(path, uuid)));
    FileStream fsw = File.Open(Path.Combine(path, uuid), FileMode.Create);

    fsw.Write(data, 0, data.Length);
    fsw.Flush();
    fsw.Close();
	}
}
