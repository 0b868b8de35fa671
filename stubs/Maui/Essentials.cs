// Stand-in for MAUI Essentials' Android implementations: a landscape Android 13 phone whose preferences and
// secure storage live in files under $VGAMEPAD_DATA, whose sensors are fed by the host, and which prints
// what it vibrates, opens and so on.
using System.Globalization;
using System.Reflection;
using System.Text.Json;
using Microsoft.Maui.ApplicationModel;
using Microsoft.Maui.Devices;
using Microsoft.Maui.Devices.Sensors;
using Microsoft.Maui.Networking;
using Microsoft.Maui.Storage;

namespace Phone
{
    /// <summary>
    /// Install hands each Phone implementation to its MAUI facade through the facade's non-public
    /// static setter, so it has to run before any facade is used. The two sensors are kept in
    /// public fields so that the host can call Feed on the same instances the app starts and
    /// subscribes to.
    /// </summary>
    public static class Essentials
    {
        public static readonly string DataFolder = Environment.GetEnvironmentVariable("VGAMEPAD_DATA") ?? "vgamepad-data";
        public static readonly PhoneAccelerometer Accelerometer = new PhoneAccelerometer();
        public static readonly PhoneGyroscope Gyroscope = new PhoneGyroscope();

        // MAUI's facades keep their implementation behind internal setters.
        public static void Install()
        {
            Directory.CreateDirectory(DataFolder);
            Set(typeof(Preferences), "SetDefault", new PhonePreferences());
            Set(typeof(SecureStorage), "SetDefault", new PhoneSecureStorage());
            Set(typeof(DeviceInfo), "SetCurrent", new PhoneDeviceInfo());
            Set(typeof(DeviceDisplay), "SetCurrent", new PhoneDisplay());
            Set(typeof(Vibration), "SetDefault", new PhoneVibration());
            Set(typeof(HapticFeedback), "SetDefault", new PhoneHaptics());
            Set(typeof(Microsoft.Maui.Devices.Sensors.Accelerometer), "SetDefault", Accelerometer);
            Set(typeof(Microsoft.Maui.Devices.Sensors.Gyroscope), "SetDefault", Gyroscope);
            Set(typeof(Launcher), "SetDefault", new PhoneLauncher());
            Set(typeof(Connectivity), "SetCurrent", new PhoneConnectivity());
        }

        static void Set(Type facade, string setter, object implementation) =>
            facade.GetMethod(setter, BindingFlags.Static | BindingFlags.NonPublic).Invoke(null, new[] { implementation });
    }

    // Each value is kept with its type name so it is read back as the type it was stored as.
    class PhonePreferences : IPreferences
    {
        readonly string file = Path.Combine(Essentials.DataFolder, "preferences.json");
        readonly Dictionary<string, string[]> values;

        public PhonePreferences()
        {
            values = File.Exists(file) ? JsonSerializer.Deserialize<Dictionary<string, string[]>>(File.ReadAllText(file)) : new Dictionary<string, string[]>();
        }

        static string Key(string key, string sharedName) => sharedName + "\n" + key;

        public bool ContainsKey(string key, string sharedName = null)
        {
            lock (values) return values.ContainsKey(Key(key, sharedName));
        }

        public void Remove(string key, string sharedName = null)
        {
            lock (values)
            {
                values.Remove(Key(key, sharedName));
                Save();
            }
        }

        public void Clear(string sharedName = null)
        {
            lock (values)
            {
                foreach (var key in values.Keys.Where(k => k.StartsWith(sharedName + "\n")).ToList())
                {
                    values.Remove(key);
                }
                Save();
            }
        }

        public void Set<T>(string key, T value, string sharedName = null)
        {
            if (value == null)
            {
                Remove(key, sharedName);
                return;
            }
            var text = value is IFormattable f ? f.ToString(value is DateTime || value is DateTimeOffset ? "O" : null, CultureInfo.InvariantCulture) : value.ToString();
            lock (values)
            {
                values[Key(key, sharedName)] = new[] { value.GetType().FullName, text };
                Save();
            }
        }

        public T Get<T>(string key, T defaultValue, string sharedName = null)
        {
            string[] stored;
            lock (values)
            {
                if (!values.TryGetValue(Key(key, sharedName), out stored))
                {
                    return defaultValue;
                }
            }
            var type = Type.GetType(stored[0]);
            object value = type == typeof(DateTime) ? DateTime.Parse(stored[1], CultureInfo.InvariantCulture, DateTimeStyles.RoundtripKind)
                : type == typeof(DateTimeOffset) ? DateTimeOffset.Parse(stored[1], CultureInfo.InvariantCulture)
                : Convert.ChangeType(stored[1], type, CultureInfo.InvariantCulture);
            // As on Android, reading a value as another type than it was stored as throws.
            return value is T t ? t : throw new InvalidCastException($"{key} is stored as {type.Name}");
        }

        // As on Android, the new file replaces the old one only once it is written, so a kill mid-write keeps the old values.
        void Save()
        {
            File.WriteAllText(file + ".new", JsonSerializer.Serialize(values));
            File.Move(file + ".new", file, true);
        }
    }

    /// <summary>
    /// Values are written to the file as plain JSON, whereas MAUI's Android SecureStorage encrypts
    /// them.
    /// </summary>
    class PhoneSecureStorage : ISecureStorage
    {
        readonly string file = Path.Combine(Essentials.DataFolder, "securestorage.json");
        readonly Dictionary<string, string> values;

        public PhoneSecureStorage()
        {
            values = File.Exists(file) ? JsonSerializer.Deserialize<Dictionary<string, string>>(File.ReadAllText(file)) : new Dictionary<string, string>();
        }

        public Task<string> GetAsync(string key)
        {
            lock (values) return Task.FromResult(values.GetValueOrDefault(key));
        }

        public Task SetAsync(string key, string value)
        {
            lock (values)
            {
                values[key] = value;
                Save();
            }
            return Task.CompletedTask;
        }

        public bool Remove(string key)
        {
            lock (values)
            {
                var removed = values.Remove(key);
                Save();
                return removed;
            }
        }

        public void RemoveAll()
        {
            lock (values)
            {
                values.Clear();
                Save();
            }
        }

        // As on Android, the new file replaces the old one only once it is written, so a kill mid-write keeps the old values.
        void Save()
        {
            File.WriteAllText(file + ".new", JsonSerializer.Serialize(values));
            File.Move(file + ".new", file, true);
        }
    }

    class PhoneDeviceInfo : IDeviceInfo
    {
        public string Model => "Pixel 7";
        public string Manufacturer => "Google";
        public string Name => "Pixel";
        // Android 13 unless $VGAMEPAD_ANDROID names another major version (the app branches on Android 13).
        public Version Version => new Version(int.TryParse(Environment.GetEnvironmentVariable("VGAMEPAD_ANDROID"), out var major) ? major : 13, 0);
        public string VersionString => Version.Major.ToString();
        public DevicePlatform Platform => DevicePlatform.Android;
        public DeviceIdiom Idiom => DeviceIdiom.Phone;
        public DeviceType DeviceType => DeviceType.Physical;
    }

    class PhoneDisplay : IDeviceDisplay
    {
        public bool KeepScreenOn { get; set; }
        public DisplayInfo MainDisplayInfo => new DisplayInfo(2400, 1080, 2.625, DisplayOrientation.Landscape, DisplayRotation.Rotation90);
        /// <summary>
        /// Never raised here, and KeepScreenOn only stores the flag instead of changing the
        /// activity's window.
        /// </summary>
        public event EventHandler<DisplayInfoChangedEventArgs> MainDisplayInfoChanged;
    }

    class PhoneVibration : IVibration
    {
        public bool IsSupported => true;
        public void Vibrate() => Vibrate(TimeSpan.FromMilliseconds(500));
        public void Vibrate(TimeSpan duration) => Console.WriteLine($"vibrate {duration.TotalMilliseconds}");
        /// <summary>
        /// Does nothing, since Vibrate only prints.
        /// </summary>
        public void Cancel() { }
    }

    class PhoneHaptics : IHapticFeedback
    {
        public bool IsSupported => true;
        /// <summary>
        /// The feedback type is ignored, whereas MAUI's Android implementation performs either a
        /// click or a long press.
        /// </summary>
        public void Perform(HapticFeedbackType type) => Console.WriteLine("haptic");
    }

    public class PhoneAccelerometer : IAccelerometer
    {
        public bool IsSupported => true;
        public bool IsMonitoring { get; private set; }
        public event EventHandler<AccelerometerChangedEventArgs> ReadingChanged;
        public event EventHandler ShakeDetected;

        /// <summary>
        /// The speed is ignored: readings arrive only when the host calls Feed, and ShakeDetected
        /// is never raised.
        /// </summary>
        public void Start(SensorSpeed sensorSpeed)
        {
            if (IsMonitoring)
            {
                throw new InvalidOperationException("Accelerometer has already been started.");
            }
            IsMonitoring = true;
        }

        public void Stop() => IsMonitoring = false;

        public void Feed(float x, float y, float z)
        {
            if (IsMonitoring)
            {
                ReadingChanged?.Invoke(this, new AccelerometerChangedEventArgs(new AccelerometerData(x, y, z)));
            }
        }
    }

    public class PhoneGyroscope : IGyroscope
    {
        public bool IsSupported => true;
        public bool IsMonitoring { get; private set; }
        public event EventHandler<GyroscopeChangedEventArgs> ReadingChanged;

        public void Start(SensorSpeed sensorSpeed)
        {
            if (IsMonitoring)
            {
                throw new InvalidOperationException("Gyroscope has already been started.");
            }
            IsMonitoring = true;
        }

        public void Stop() => IsMonitoring = false;

        public void Feed(float x, float y, float z)
        {
            if (IsMonitoring)
            {
                ReadingChanged?.Invoke(this, new GyroscopeChangedEventArgs(new GyroscopeData(x, y, z)));
            }
        }
    }

    class PhoneLauncher : ILauncher
    {
        /// <summary>
        /// Answers true for any URI, whereas MAUI asks Android whether some activity can handle it.
        /// </summary>
        public Task<bool> CanOpenAsync(Uri uri) => Task.FromResult(true);

        public Task<bool> OpenAsync(Uri uri)
        {
            Console.WriteLine($"open {uri.OriginalString}");
            return Task.FromResult(true);
        }

        public Task<bool> OpenAsync(OpenFileRequest request)
        {
            Console.WriteLine($"open {request.File.FullPath}");
            return Task.FromResult(true);
        }

        public Task<bool> TryOpenAsync(Uri uri) => OpenAsync(uri);
    }

    class PhoneConnectivity : IConnectivity
    {
        public IEnumerable<ConnectionProfile> ConnectionProfiles => new[] { ConnectionProfile.WiFi };
        public NetworkAccess NetworkAccess => NetworkAccess.Internet;
        /// <summary>
        /// Never raised: the connection stays Wi-Fi with internet access.
        /// </summary>
        public event EventHandler<ConnectivityChangedEventArgs> ConnectivityChanged;
    }
}
