// Stand-in for Android.Locations: the LocationManager of the device. Its providers (gps, network)
// and their on/off state come from device.settings (location.providers, location.<provider>=off);
// positions are fed by the device's user (Device.FeedLocation) and reach the listeners on the UI thread;
// no satellites or NMEA sentences are fed.
using System;
using System.Collections.Generic;
using System.Linq;
using Android.OS;
using Android.Runtime;

namespace Android.Locations
{
    public enum Availability
    {
        OutOfService = 0,
        TemporarilyUnavailable = 1,
        Available = 2,
    }

    public enum GpsEvent
    {
        Started = 1,
        Stopped = 2,
        FirstFix = 3,
        SatelliteStatus = 4,
    }

    public partial class Location : Java.Lang.Object
    {
        /// <summary>
        /// Android's Location has a public constructor and public setters; here only code in this
        /// assembly, such as Device.FeedLocation, can build a fix and set its fields.
        /// </summary>
        internal Location(string provider)
        {
            Provider = provider;
        }

        public virtual string Provider { get; }

        public virtual double Latitude { get; internal set; }

        public virtual double Longitude { get; internal set; }

        /// <summary>Milliseconds since 1970 (UTC).</summary>
        public virtual long Time { get; internal set; }

        public virtual bool HasAccuracy { get; internal set; }

        public virtual float Accuracy { get; internal set; }

        public virtual bool HasBearing { get; internal set; }

        public virtual float Bearing { get; internal set; }

        public virtual bool HasSpeed { get; internal set; }

        public virtual float Speed { get; internal set; }

        public override string ToString()
        {
            return "Location[" + Provider + " " + Latitude.ToString(System.Globalization.CultureInfo.InvariantCulture) + "," + Longitude.ToString(System.Globalization.CultureInfo.InvariantCulture) + (HasAccuracy ? " hAcc=" + Accuracy : "") + "]";
        }
    }

    public partial class LocationProvider : Java.Lang.Object
    {
        internal LocationProvider(string name)
        {
            Name = name;
        }

        internal string Name { get; }
    }

    public partial interface ILocationListener : IJavaObject
    {
        void OnLocationChanged(Location location);

        void OnProviderDisabled(string provider);

        void OnProviderEnabled(string provider);

        void OnStatusChanged(string provider, [GeneratedEnum] Availability status, Bundle extras);
    }

    public partial interface IOnNmeaMessageListener : IJavaObject
    {
        void OnNmeaMessage(string message, long timestamp);
    }

    public partial class GpsSatellite : Java.Lang.Object
    {
        readonly bool usedInFix;

        internal GpsSatellite(bool usedInFix)
        {
            this.usedInFix = usedInFix;
        }

        public bool UsedInFix()
        {
            return usedInFix;
        }
    }

    public sealed partial class GpsStatus : Java.Lang.Object
    {
        readonly List<GpsSatellite> satellites;

        internal GpsStatus(IEnumerable<bool> usedInFix, int timeToFirstFix)
        {
            satellites = usedInFix.Select(u => new GpsSatellite(u)).ToList();
            TimeToFirstFix = timeToFirstFix;
        }

        public Java.Lang.IIterable Satellites
        {
            get { return new StandIn.Iterable(satellites.Cast<Java.Lang.Object>()); }
        }

        public int TimeToFirstFix { get; }

        public partial interface IListener : IJavaObject
        {
            void OnGpsStatusChanged(GpsEvent e);
        }
    }

    public sealed partial class GnssStatus : Java.Lang.Object
    {
        readonly bool[] usedInFix;

        internal GnssStatus(bool[] usedInFix)
        {
            this.usedInFix = usedInFix;
        }

        public int SatelliteCount
        {
            get { return usedInFix.Length; }
        }

        public bool UsedInFix(int satelliteIndex)
        {
            return usedInFix[satelliteIndex];
        }

        public abstract partial class Callback : Java.Lang.Object
        {
            public virtual void OnFirstFix(int ttffMillis)
            {
            }

            public virtual void OnSatelliteStatusChanged(GnssStatus status)
            {
            }

            public virtual void OnStarted()
            {
            }

            public virtual void OnStopped()
            {
            }
        }
    }

    public partial class LocationManager : Java.Lang.Object
    {
        public const string GpsProvider = "gps";
        public const string NetworkProvider = "network";
        const string FineLocation = "android.permission.ACCESS_FINE_LOCATION";

        readonly object sync = new object();
        readonly List<KeyValuePair<string, ILocationListener>> listeners = new List<KeyValuePair<string, ILocationListener>>();
        readonly List<GpsStatus.IListener> statusListeners = new List<GpsStatus.IListener>();
        readonly List<GnssStatus.Callback> gnssCallbacks = new List<GnssStatus.Callback>();
        readonly Dictionary<string, Location> last = new Dictionary<string, Location>();
        DateTime? engineStarted;
        int timeToFirstFix;

        internal LocationManager()
        {
        }

        public virtual IList<string> AllProviders
        {
            get { return StandIn.Device.Setting("location.providers", GpsProvider + "," + NetworkProvider).Split(',').Select(p => p.Trim()).Where(p => p.Length > 0).ToList(); }
        }

        public virtual LocationProvider GetProvider(string name)
        {
            return AllProviders.Contains(name) ? new LocationProvider(name) : null;
        }

        public virtual bool IsProviderEnabled(string provider)
        {
            return AllProviders.Contains(provider) && StandIn.Device.Setting("location." + provider, "on") != "off";
        }

        static void CheckPermission()
        {
            if (!StandIn.Device.IsGranted(FineLocation))
                throw new Java.Lang.SecurityException("\"" + "gps\" location provider requires ACCESS_FINE_LOCATION permission.");
        }

        /// <summary>
        /// minTime and minDistance are ignored, so every fed fix of the provider reaches the
        /// listener, whereas Android throttles delivery by them; the fine-location permission is
        /// also demanded for the network provider, which Android grants with coarse location too.
        /// </summary>
        public virtual void RequestLocationUpdates(string provider, long minTime, float minDistance, ILocationListener listener)
        {
            CheckPermission();
            if (GetProvider(provider) == null)
                throw new Java.Lang.IllegalArgumentException("provider doesn't exist: " + provider);
            lock (sync)
            {
                listeners.Add(new KeyValuePair<string, ILocationListener>(provider, listener));
                if (provider == GpsProvider && engineStarted == null && IsProviderEnabled(GpsProvider))
                    StartEngine();
            }
        }

        public virtual void RemoveUpdates(ILocationListener listener)
        {
            lock (sync)
            {
                listeners.RemoveAll(l => l.Value == listener);
                if (engineStarted != null && !listeners.Any(l => l.Key == GpsProvider))
                    StopEngine();
            }
        }

        public virtual Location GetLastKnownLocation(string provider)
        {
            CheckPermission();
            lock (sync)
            {
                Location l;
                return last.TryGetValue(provider, out l) ? l : null;
            }
        }

        public virtual bool AddGpsStatusListener(GpsStatus.IListener listener)
        {
            CheckPermission();
            lock (sync)
                statusListeners.Add(listener);
            return true;
        }

        public virtual void RemoveGpsStatusListener(GpsStatus.IListener listener)
        {
            lock (sync)
                statusListeners.Remove(listener);
        }

        /// <summary>
        /// The passed status is ignored and a new one with no satellites is returned on every call,
        /// whereas Android fills in and returns the given object when it is not null.
        /// </summary>
        public virtual GpsStatus GetGpsStatus(GpsStatus status)
        {
            lock (sync)
                return new GpsStatus(new bool[0], timeToFirstFix);
        }

        public virtual bool RegisterGnssStatusCallback(GnssStatus.Callback callback)
        {
            CheckPermission();
            lock (sync)
                gnssCallbacks.Add(callback);
            return true;
        }

        public virtual void UnregisterGnssStatusCallback(GnssStatus.Callback callback)
        {
            lock (sync)
                gnssCallbacks.Remove(callback);
        }

        /// <summary>
        /// The listener is neither kept nor ever called, unlike Android, which sends it the
        /// receiver's NMEA sentences; RemoveNmeaListener below likewise does nothing.
        /// </summary>
        public virtual bool AddNmeaListener(IOnNmeaMessageListener listener)
        {
            CheckPermission();
            return true;
        }

        public virtual void RemoveNmeaListener(IOnNmeaMessageListener listener)
        {
        }

        void StartEngine()
        {
            engineStarted = DateTime.UtcNow;
            timeToFirstFix = 0;
            var callbacks = gnssCallbacks.ToList();
            var status = statusListeners.ToList();
            StandIn.Device.Post(() =>
            {
                callbacks.ForEach(c => c.OnStarted());
                status.ForEach(s => s.OnGpsStatusChanged(GpsEvent.Started));
            });
        }

        void StopEngine()
        {
            engineStarted = null;
            var callbacks = gnssCallbacks.ToList();
            var status = statusListeners.ToList();
            StandIn.Device.Post(() =>
            {
                callbacks.ForEach(c => c.OnStopped());
                status.ForEach(s => s.OnGpsStatusChanged(GpsEvent.Stopped));
            });
        }

        /// <summary>A fix of a provider: kept as its last known location and, when the provider is
        /// on, handed to its listeners (the first gps fix after the engine started is the first fix).</summary>
        internal void Deliver(Location location)
        {
            lock (sync)
            {
                last[location.Provider] = location;
                if (!IsProviderEnabled(location.Provider))
                    return;
                var targets = listeners.Where(l => l.Key == location.Provider).Select(l => l.Value).ToList();
                bool firstFix = location.Provider == GpsProvider && engineStarted != null && timeToFirstFix == 0;
                if (firstFix)
                    timeToFirstFix = Math.Max(1, (int)(DateTime.UtcNow - engineStarted.Value).TotalMilliseconds);
                int ttff = timeToFirstFix;
                var callbacks = gnssCallbacks.ToList();
                var status = statusListeners.ToList();
                StandIn.Device.Post(() =>
                {
                    if (firstFix)
                    {
                        callbacks.ForEach(c => c.OnFirstFix(ttff));
                        status.ForEach(s => s.OnGpsStatusChanged(GpsEvent.FirstFix));
                    }
                    targets.ForEach(t => t.OnLocationChanged(location));
                });
            }
        }

        internal void SetEnabled(string provider, bool enabled)
        {
            lock (sync)
            {
                StandIn.Device.SetSetting("location." + provider, enabled ? "on" : "off");
                var targets = listeners.Where(l => l.Key == provider).Select(l => l.Value).ToList();
                if (provider == GpsProvider)
                {
                    if (!enabled && engineStarted != null)
                        StopEngine();
                    else if (enabled && engineStarted == null && listeners.Any(l => l.Key == GpsProvider))
                        StartEngine();
                }
                StandIn.Device.Post(() => targets.ForEach(t =>
                {
                    if (enabled)
                        t.OnProviderEnabled(provider);
                    else
                        t.OnProviderDisabled(provider);
                }));
            }
        }
    }
}

namespace StandIn
{
    using Android.Locations;

    /// <summary>A Java Iterable over a list.</summary>
    internal sealed class Iterable : Java.Lang.Object, Java.Lang.IIterable
    {
        readonly List<Java.Lang.Object> items;

        internal Iterable(IEnumerable<Java.Lang.Object> items)
        {
            this.items = items.ToList();
        }

        public Java.Util.IIterator Iterator()
        {
            return new Iter(items);
        }

        sealed class Iter : Java.Lang.Object, Java.Util.IIterator
        {
            readonly List<Java.Lang.Object> items;
            int next;

            internal Iter(List<Java.Lang.Object> items)
            {
                this.items = items;
            }

            public bool HasNext
            {
                get { return next < items.Count; }
            }

            public Java.Lang.Object Next()
            {
                return items[next++];
            }
        }
    }

    public static partial class Device
    {
        static LocationManager Locations
        {
            get { return (LocationManager)GetSystemService(Android.Content.Context.LocationService); }
        }

        /// <summary>The device's user feeds a position of a provider (gps or network).</summary>
        public static void FeedLocation(string provider, double latitude, double longitude, float? accuracy = null, float? speed = null, float? bearing = null, DateTime? timeUtc = null)
        {
            var location = new Location(provider)
            {
                Latitude = latitude,
                Longitude = longitude,
                Time = (long)((timeUtc ?? DateTime.UtcNow) - new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc)).TotalMilliseconds,
                HasAccuracy = accuracy.HasValue,
                Accuracy = accuracy ?? 0,
                HasSpeed = speed.HasValue,
                Speed = speed ?? 0,
                HasBearing = bearing.HasValue,
                Bearing = bearing ?? 0,
            };
            Locations.Deliver(location);
            Log('D', "LocationManager", "fed " + location);
        }

        /// <summary>The user switches a location provider on or off.</summary>
        public static void SetLocationProviderEnabled(string provider, bool enabled)
        {
            Locations.SetEnabled(provider, enabled);
        }
    }
}
