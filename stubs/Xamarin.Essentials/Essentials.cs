// Stand-in for the Xamarin.Essentials package: the served 1.8.1 throws off a phone for every call the
// app makes. Only the members the app calls. The phone's own apps (share sheet, dialler, mail, browser,
// maps) are not here: the stand-in prints what it was asked to hand them.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Threading.Tasks;
using Newtonsoft.Json;

namespace Xamarin.Essentials
{
    /// <summary>
    /// Key/value settings kept as text, as Android keeps them, in the JSON file named by the
    /// LANVODOR_PREFERENCES environment variable (in memory when it is not set).
    /// </summary>
    public static class Preferences
    {
        static readonly object sync = new object();
        static Dictionary<string, string> values;
        static string loadedFrom;

        static Dictionary<string, string> Values()
        {
            var path = Environment.GetEnvironmentVariable("LANVODOR_PREFERENCES");
            if (values == null || path != loadedFrom)
            {
                loadedFrom = path;
                values = path != null && File.Exists(path)
                    ? JsonConvert.DeserializeObject<Dictionary<string, string>>(File.ReadAllText(path))
                    : new Dictionary<string, string>();
            }
            return values;
        }

        static T Read<T>(string key, T defaultValue, Func<string, T> parse)
        {
            lock (sync)
            {
                return Values().TryGetValue(key, out var text) ? parse(text) : defaultValue;
            }
        }

        static void Write(string key, string text)
        {
            lock (sync)
            {
                Values()[key] = text;
                if (loadedFrom != null)
                    File.WriteAllText(loadedFrom, JsonConvert.SerializeObject(values, Formatting.Indented));
            }
        }

        public static string Get(string key, string defaultValue) => Read(key, defaultValue, t => t);
        public static int Get(string key, int defaultValue) => Read(key, defaultValue, t => int.Parse(t, CultureInfo.InvariantCulture));
        public static double Get(string key, double defaultValue) => Read(key, defaultValue, t => double.Parse(t, CultureInfo.InvariantCulture));

        /// <summary>
        /// A null value is stored as null here, so a later Get returns null rather than the
        /// default; Xamarin.Essentials removes the key instead.
        /// </summary>
        public static void Set(string key, string value) => Write(key, value);
        public static void Set(string key, int value) => Write(key, value.ToString(CultureInfo.InvariantCulture));
        public static void Set(string key, double value) => Write(key, value.ToString(CultureInfo.InvariantCulture));
    }

    /// <summary>
    /// The phone's key store (Keystore, Keychain): kept in memory here, never in the Preferences file.
    /// </summary>
    public static class SecureStorage
    {
        static readonly Dictionary<string, string> values = new Dictionary<string, string>();

        public static Task SetAsync(string key, string value)
        {
            lock (values)
                values[key] = value;
            return Task.CompletedTask;
        }
    }

    public enum NetworkAccess { Unknown, None, Local, ConstrainedInternet, Internet }

    /// <summary>
    /// NetworkAccess has a setter here, unlike Xamarin.Essentials, where it is read-only and
    /// reflects the device; the host sets it for its offline and online commands.
    /// </summary>
    public static class Connectivity
    {
        /// <summary>Internet unless the host says otherwise.</summary>
        public static NetworkAccess NetworkAccess { get; set; } = NetworkAccess.Internet;
    }

    public class Location
    {
        public Location(double latitude, double longitude)
        {
            Latitude = latitude;
            Longitude = longitude;
        }

        public double Latitude { get; set; }
        public double Longitude { get; set; }

        /// <summary>
        /// Gives bare "latitude,longitude", unlike Xamarin.Essentials, whose Location.ToString
        /// names each field and adds altitude, accuracy and the rest.
        /// </summary>
        public override string ToString() => string.Format(CultureInfo.InvariantCulture, "{0},{1}", Latitude, Longitude);
    }

    public static class Geolocation
    {
        /// <summary>
        /// The last fix the host was given as "latitude,longitude" in LANVODOR_LOCATION; none
        /// without it.
        /// </summary>
        public static Task<Location> GetLastKnownLocationAsync()
        {
            var text = Environment.GetEnvironmentVariable("LANVODOR_LOCATION");
            if (string.IsNullOrEmpty(text))
                return Task.FromResult<Location>(null);
            var parts = text.Split(',');
            return Task.FromResult(new Location(double.Parse(parts[0], CultureInfo.InvariantCulture), double.Parse(parts[1], CultureInfo.InvariantCulture)));
        }
    }

    public class ShareTextRequest
    {
        public string Title { get; set; }
        public string Text { get; set; }
        public string Uri { get; set; }
    }

    public static class Share
    {
        public static Task RequestAsync(ShareTextRequest request) =>
            Device("share", request.Title + " | " + request.Text + " | " + request.Uri);

        internal static Task Device(string app, string what)
        {
            Console.WriteLine("[" + app + "] " + what);
            return Task.CompletedTask;
        }
    }

    public enum BrowserLaunchMode { SystemPreferred, External }

    public static class Browser
    {
        public static Task OpenAsync(string uri, BrowserLaunchMode launchMode) => Share.Device("browser", uri);
    }

    public static class Launcher
    {
        public static Task OpenAsync(Uri uri) => Share.Device(uri.Scheme == "tel" ? "dial" : "launch", uri.ToString());
    }

    public class EmailMessage
    {
        public string Subject { get; set; }
        public string Body { get; set; }
        public List<string> To { get; set; }
    }

    public static class Email
    {
        public static Task ComposeAsync(EmailMessage message) =>
            Share.Device("mail", "to " + string.Join(", ", message.To) + " | " + message.Subject + " | " + message.Body);
    }

    public static class Map
    {
        public static Task OpenAsync(Location location) => Share.Device("map", location.ToString());
    }

    public struct DevicePlatform
    {
        readonly string name;

        DevicePlatform(string name) => this.name = name;

        /// <summary>
        /// Only Android is defined here; Xamarin.Essentials also has iOS, UWP and other platforms.
        /// </summary>
        public static DevicePlatform Android { get; } = new DevicePlatform("Android");

        public override string ToString() => name;
    }

    public static class DeviceInfo
    {
        /// <summary>
        /// Always Android in this stub, whatever machine runs it; Xamarin.Essentials reports the
        /// device's real platform.
        /// </summary>
        public static DevicePlatform Platform => DevicePlatform.Android;
    }

    public class FeatureNotSupportedException : NotSupportedException { }

    public class FeatureNotEnabledException : InvalidOperationException { }

    public class PermissionException : UnauthorizedAccessException { }
}
