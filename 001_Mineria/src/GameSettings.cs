/*
 * Exposes process-wide settings as static properties: some are read once from persistent storage
 * and cached in static fields, others are computed on each call from the device class.
 * IsVersionValid compares the bundled BuildVersion with the stored LocalVersion. BatteryOption
 * lives in PlayerPrefs, and its setter also pushes a frame-rate cap to FPSController, which
 * RefreshBatteryOption reapplies from the stored value.
 */
using System;
using System.Text;

using fastJSON;

using UnityEngine;

using Mineria.GUI;
using Mineria.Utils;

public sealed class GameSettings {
    #region methods: public/静态
    [Transient]
    static string _deviceKey;
    public static string DeviceKey {
        get {
            // Null means not loaded yet; if storage also returns null, the read repeats on every
            // access.
            if (_deviceKey == null) {
                _deviceKey = StorageHelper.ReadFromPersistent<string>(StringTable.Get2(1990686435));
            }
            return _deviceKey;
        }
        set {
            // The cache is set first and then saved under the same key the getter reads.
            _deviceKey = value; StorageHelper.SaveToPersistent<string>(_deviceKey, StringTable.Get2(1990686435));
        }
    }

    [Transient]
    public static string cachedSetting;
    [Transient]
    public static int cachedFlag;

    public static string MAINTENANCE_STATUS_URL {
        get {
            string domain = StringTable.Get2(1990686461);
            // The table's default host is used only while no continent registry is current.
            if (ContinentRegistry.Current != null) {
                domain = ContinentRegistry.Current.ApiHost;
            }
            return string.Format(StringTable.Get2(1990686352), domain);
        }
    }

    [Transient]
    public static float CityViewDefaultZoom {
        get {
            // Tablets get a closer default zoom, 3 against 2; the map zoom and minimum map scale
            // below split the same way, while the maximum scale is 0.8 for both.
            return (StorageHelper.GetDeviceClass() == StorageHelper.DeviceClass.Tablet) ? 3 : 2;
        }
    }

    [Transient]
    public static float MapViewDefaultZoom {
        get {
            return (StorageHelper.GetDeviceClass() == StorageHelper.DeviceClass.Tablet) ? 0.6f : 0.4f;
        }
    }

    [Transient]
    public static float MapViewMinScale {
        get {
            return (StorageHelper.GetDeviceClass() == StorageHelper.DeviceClass.Tablet) ? 0.35f : 0.25f;
        }
    }

    [Transient]
    public static float MapViewMaxScale {
        get {
            return 0.8f;
        }
    }
    
    [Transient]
    static string _build;
    [Transient]
    public static string BuildVersion {
        get {
            if (_build == null) {
                try {
                    TextAsset abc = Resources.Load<TextAsset>(StringTable.Get2(1990686274));
                    // Trimming drops a trailing newline or spaces that would otherwise make the
                    // IsVersionValid comparison fail.
                    _build = abc.text.Trim();
                } catch (Exception ex) {
                    Debug.LogError(ex);
                    // Left null on failure, so the next access retries the load and logs again.
                    _build = null;
                }
            }
            return _build;
        }
    }

    [Transient]
    static string _version;
    [Transient]
    public static string LocalVersion {
        get {
            if (_version == null) {
                try {
                    byte[] bytes = StorageHelper.ReadPersistentBytes(StringTable.Get2(1990686288));
                    // A missing file leaves the cache null, and the read is tried again next time.
                    if(bytes != null) {
                        _version = Encoding.UTF8.GetString(bytes, 0, bytes.Length).Trim();
                    }
                } catch (Exception ex) {
                    Debug.LogError(ex);
                    _version = null;
                }
            }
            return _version;
        }
        set {
            _version = value;
            try {
                // A null value makes GetBytes throw; that is caught and logged, and nothing is
                // written.
                StorageHelper.WriteToPersistent(Encoding.UTF8.GetBytes(_version), StringTable.Get2(1990686288));
            } catch(Exception ex) {
                Debug.LogError(ex);
            }
        }
    }

    [Transient]
    public static bool IsVersionValid {
        get {
            // Compares string contents; two nulls also compare equal.
            return BuildVersion == LocalVersion;
        }
    }

    [Transient]
    public static int BatteryOption {
        get {
            // Defaults to 1 when the key has never been set.
            return PlayerPrefs.GetInt(StringTable.Get2(1990686314), 1);
        }
        set {
            // Higher options lower the cap: 0 uses FpsLevels[2] or 60, 1 uses [1] or 30, and 2
            // uses [0] or 15, with the fixed numbers used while GameConfig.Current is null. Other
            // values are stored but leave the cap as it was.
            switch(value) {
            case 0:
                FPSController.UI_FPS_LOW = GameConfig.Current == null ? 60 : GameConfig.Current.FpsLevels[2];
                break;
            case 1:
                FPSController.UI_FPS_LOW = GameConfig.Current == null ? 30 : GameConfig.Current.FpsLevels[1];
                break;
            case 2:
                FPSController.UI_FPS_LOW = GameConfig.Current == null ? 15 : GameConfig.Current.FpsLevels[0];
                break;
            }
            PlayerPrefs.SetInt(StringTable.Get2(1990686314), value);
        }
    }

    public static void RefreshBatteryOption() {
        // Assigning the stored value back runs the setter again, so the cap is recomputed, for
        // example from FpsLevels once GameConfig.Current is set.
        BatteryOption = BatteryOption;
    }
    
    [Transient]
    public static int Platform {
        get {
            return 1;
        }
    }
    #endregion    
}
