/*
 * Adapts Android's LocationManager to the GPSReceiver base. The constructor builds a
 * LocationListener plus one status listener: the legacy GpsStatus listener below SDK N, or a GNSS
 * status and NMEA callback from N on. Open registers these with the system location service, and
 * Close unregisters the same set. Location updates flow through LocationListener, which filters
 * them by accuracy and provider, turns each fix into a GPSReading and hands it to
 * NotifyGPSDataReceived. The status listeners only log satellite and DOP details. Newer SDKs also
 * react to GNSS stopping.
 */
using System.Linq;
using Android.App;
using Android.Content;
using Android.Locations;
using Android.OS;
using Android.Runtime;
using CytaRix.Logging;
using Java.Lang;

namespace CytaRix.GIS.GPS
{
    public class AndroidGPSReceiver : GPSReceiver
    {
        private Context context;
        /// <summary>
        /// Fetched from the system service in Open and kept after Close; Close skips unregistering
        /// while it is still null.
        /// </summary>
        private LocationManager locationManager;
        /// <summary>
        /// One instance serves both the GPS and the network provider registrations, so the single
        /// RemoveUpdates call in Close detaches both.
        /// </summary>
        private LocationListener locationListener;
        private GpsStatusListener gpsStatusListener;
        private GnssStatusListener gnssStatusListener;

        /// <summary>
        /// Leaves UseNetworkLocations false, so Open registers only the GPS provider.
        /// </summary>
        public AndroidGPSReceiver(Context context)
        {
            this.context = context;
            this.locationListener = new LocationListener(this, context);

            #pragma warning disable 0618
            // Only one of gpsStatusListener and gnssStatusListener is created here. The choice
            // uses the same SdkInt < N test that Open and Close repeat, and the three tests must
            // stay identical so the listener registered or removed is the one that exists.
            if (Build.VERSION.SdkInt < BuildVersionCodes.N)
				this.gpsStatusListener = new GpsStatusListener(context);
			else
				this.gnssStatusListener = new GnssStatusListener(PositionTimeoutMilliseconds, context);
            #pragma warning restore 0618
        }

        /// <summary>
        /// Same setup as the single-argument constructor, plus the network flag that Open reads
        /// when it registers providers.
        /// </summary>
        public AndroidGPSReceiver(Context context, bool useNetworkLocations)
        {
            this.context = context;
            this.locationListener = new LocationListener(this, context);
            this.UseNetworkLocations = useNetworkLocations;

            #pragma warning disable 0618
            if (Build.VERSION.SdkInt < BuildVersionCodes.N)
				this.gpsStatusListener = new GpsStatusListener(context);
			else
				this.gnssStatusListener = new GnssStatusListener(PositionTimeoutMilliseconds, context);
            #pragma warning restore 0618
        }

        /// <summary>
        /// Read only inside Open, so changing it while open takes effect only after a Close and
        /// another Open.
        /// </summary>
        public bool UseNetworkLocations { get; set; }

        /// <summary>
        /// Writes straight through to the listener's accuracy filter, which starts at 100 m; the
        /// getter yields 0 only if no listener exists.
        /// </summary>
        public int MaxAccuracyMeters
        {
            get => locationListener?.MaxAccuracyMeters ?? 0;
            set => locationListener.MaxAccuracyMeters = value;
        }

        /// <summary>
        /// Does nothing when already open. Any exception is logged rather than thrown. IsOpen is
        /// set only as the last step, so an Open that throws leaves IsOpen false and a later call
        /// runs the whole sequence again.
        /// </summary>
        public override void Open()
        {
            try
            {
                if (!IsOpen)
                {
                    Logger.Info("GPSReceiver: Opening.");
                    // The listener gets the logger before any updates are requested, because it
                    // writes warnings from its callbacks.
                    locationListener.Logger = Logger;

                    // GPS
                    locationManager = (LocationManager) context.GetSystemService(Context.LocationService);
                    // A null provider means the device exposes no GPS. GPSExists records this, and
                    // then neither GPS updates nor status listeners are registered.
                    var locationProviderGPS = locationManager.GetProvider(LocationManager.GpsProvider);
                    GPSExists = locationProviderGPS != null;
                    if (locationProviderGPS == null)
                    {
                        IsConnected = false;
                        Logger.Warn("No GPS available on this device!");
                    }
                    else
                    {
                        // Starts IsConnected from whether the GPS provider is switched on right
                        // now; afterwards OnProviderEnabled and OnProviderDisabled keep it
                        // current.
                        IsConnected = locationManager.IsProviderEnabled(LocationManager.GpsProvider);
                        // MaxPositionInterval is passed as the minimum time between updates
                        // (milliseconds in the Android API) and 0 as the minimum distance, so no
                        // update is held back for lack of movement.
                        locationManager.RequestLocationUpdates(LocationManager.GpsProvider, MaxPositionInterval, 0,
                            locationListener);
                        #pragma warning disable 0618
                        if (Build.VERSION.SdkInt < BuildVersionCodes.N)
							locationManager.AddGpsStatusListener(gpsStatusListener);
						else
						{
							// The same object acts as GNSS status callback and NMEA listener, so
							// the DOP values it parses from NMEA can appear in its status log
							// lines.
							locationManager.RegisterGnssStatusCallback(gnssStatusListener);
							locationManager.AddNmeaListener(gnssStatusListener);
						}
                        #pragma warning restore 0618
                    }

                    // Network
                    var locationProviderNetwork = locationManager.GetProvider(LocationManager.NetworkProvider);
                    if (UseNetworkLocations)
                    {
                        // Network updates need the provider both listed in AllProviders and
                        // returned by GetProvider; if either is missing, network positions are
                        // skipped without a log entry.
                        if (locationManager.AllProviders.Any(p => p == LocationManager.NetworkProvider) &&
                            locationProviderNetwork != null)
                        {
                            locationManager.RequestLocationUpdates(LocationManager.NetworkProvider,
                                MaxPositionInterval,
                                0, locationListener);
                            // Seeds the receiver with the last cached network position so a
                            // reading exists before the first live update; only cached fixes with
                            // accuracy below 500 are used.
                            var location = locationManager.GetLastKnownLocation(LocationManager.NetworkProvider);
                            if (location != null && location.Accuracy < 500)
                            {
                                // Android's Location.Time is milliseconds since the Unix epoch,
                                // converted here to UTC. A stamp 365 or more days away from now in
                                // either direction is replaced by the current time; for example, a
                                // cached fix stamped 1970 gets UtcNow.
                                var timestampUtc = new System.DateTime(1970, 1, 1).AddMilliseconds(location.Time);
                                if (System.Math.Abs((System.DateTime.UtcNow - timestampUtc).TotalDays) >= 365) //older than 1 year
                                    timestampUtc = System.DateTime.UtcNow;
                                // Location.Speed is in m/s, so multiplying by 3.6 gives km/h (10
                                // m/s becomes 36 km/h). A bearing of exactly 0 is treated as
                                // missing, and no satellite count is available from a Location.
                                NotifyGPSDataReceived(new GPSReading(new Coordinate(location.Latitude, location.Longitude, RefsysType.WGS84),
                                    location.Provider == LocationManager.GpsProvider ? GPSReading.GPSFixQuality.GPSFix : GPSReading.GPSFixQuality.NetworkBased,
                                    timestampUtc,
                                    location.HasBearing && location.Bearing > 0 ? (double?) location.Bearing : default(double?),
                                    location.HasSpeed ? (double?) (location.Speed * 3.6) : default(double?),
                                    default(int?),
                                    location.Accuracy));
                            }
                        }
                    }

                    // The status listeners receive the logger only here, after they have been
                    // registered.
                    if (Build.VERSION.SdkInt < BuildVersionCodes.N)
                        gpsStatusListener.Logger = Logger;
                    else
                        gnssStatusListener.Logger = Logger;
                    IsOpen = true;
                }
            }
            catch (System.Exception ex)
            {
                Logger.LogException(LogSeverity.Error, "Can't open GPS receiver.", ex);
            }
        }

        /// <summary>
        /// Removes the same registrations Open made and clears IsOpen and IsConnected. Errors are
        /// logged, not thrown, and calling it while closed does nothing.
        /// </summary>
        public override void Close()
        {
            try
            {
                if (IsOpen)
                {
                    Logger.Info("GPSReceiver: Closing.");
                    if (locationManager != null)
                    {
                        locationManager.RemoveUpdates(locationListener);
                        #pragma warning disable 0618
                        if (Build.VERSION.SdkInt < BuildVersionCodes.N)
                            locationManager.RemoveGpsStatusListener(gpsStatusListener);
                        else
                        {
                            locationManager.UnregisterGnssStatusCallback(gnssStatusListener);
                            locationManager.RemoveNmeaListener(gnssStatusListener);
                        }
                        #pragma warning restore 0618
                    }
                    IsOpen = false;
                    IsConnected = false;
                    Logger.Info("GPSReceiver: Closed.");
                }
            }
            catch (System.Exception ex)
            {
                Logger.LogException(LogSeverity.Error, "Can't close GPS receiver.", ex);
            }
        }

        /// <summary>
        /// Listener used below SDK N. Each event re-reads the full GpsStatus from the location
        /// manager; start, first fix and stop are logged at info level, and every event ends with
        /// the satellite check.
        /// </summary>
        private class GpsStatusListener : Object, GpsStatus.IListener
        {
            public ILogger Logger { get; set; }
            private LocationManager locManager;
            /// <summary>
            /// -1 means no count has been seen yet, so the first status is logged only if it finds
            /// zero satellites in fix.
            /// </summary>
            private int lastSatFixCount = -1;

            public GpsStatusListener(Context context)
            {
                this.locManager = (LocationManager) context.GetSystemService(Context.LocationService);
            }

            public void OnGpsStatusChanged(GpsEvent e)
            {
                // Passing null makes the manager return a newly allocated GpsStatus instead of
                // refilling an existing one.
                var gpsStatus = this.locManager.GetGpsStatus(null);

                switch (e)
                {
                    case GpsEvent.Started:
                        Logger.Info("Gps Status changed: Android gps was started");
                        break;
                    case GpsEvent.FirstFix:
                        Logger.Info("Gps Status changed: Android gps received a first fix");
                        break;
                    case GpsEvent.Stopped:
                        Logger.Info("Gps Status changed: Android gps was stopped");
                        break;
                    case GpsEvent.SatelliteStatus:
                        break;
                }

                LogSignificantSatelliteInformation(gpsStatus);
            }

            private void LogSignificantSatelliteInformation(GpsStatus gpsStatus)
            {
                var iter = gpsStatus.Satellites.Iterator();

                var satellitesInViewCount = 0;
                var satellitesFixCount = 0;

                while (iter.HasNext)
                {
                    var next = (GpsSatellite) iter.Next();
                    satellitesInViewCount++;
                    if (next.UsedInFix())
                        satellitesFixCount++;
                }

                // Logs only when the fix count drops to zero or leaves zero. Starting from -1:
                // counts 0, 4, 6, 0 log, log, stay silent, log. A first count of 4 would stay
                // silent.
                if ((satellitesFixCount != lastSatFixCount && satellitesFixCount == 0)
                    || (satellitesFixCount != lastSatFixCount && lastSatFixCount == 0))
                    Logger.Trace($"Satellites: [InView = {satellitesInViewCount}, InFix = {satellitesFixCount}], TimeToFirstFix = {gpsStatus.TimeToFirstFix}");

                lastSatFixCount = satellitesFixCount;
            }
        }

        /// <summary>
        /// Callback used from SDK N on. It also parses NMEA sentences to remember the latest PDOP,
        /// HDOP and VDOP strings, which stay empty until a matching sentence arrives, and puts them
        /// in its log lines.
        /// </summary>
        private class GnssStatusListener : GnssStatus.Callback, IOnNmeaMessageListener
        {
            /// <summary>
            /// Defaults to a no-op logger, so callbacks that arrive before Open assigns the real
            /// logger still have one to write to.
            /// </summary>
            public ILogger Logger { get; set; } = NullLogger.Instance;

            private int lastSatFixCount = -1;
            private int positionTimeOutMilliseconds;
            private string lastHdop = "";
            private string lastVdop = "";
            private string lastPdop = "";
            /// <summary>
            /// MinValue lets the first satellite status pass the time throttle.
            /// </summary>
            private System.DateTime lastSatelliteInfoLogged = System.DateTime.MinValue;

            /// <summary>
            /// From https://stackoverflow.com/questions/66469299/how-programmatically-to-restart-gps-receiver-in-xamarin-android
            /// </summary>
            private PendingIntent wakeupIntent;

            /// <summary>
            /// positionTimeout becomes the minimum gap between satellite log lines. The wakeup
            /// broadcast is built once here, with request code 0, and sent from OnStopped.
            /// </summary>
            public GnssStatusListener(int positionTimeout, Context context)
            {
                this.positionTimeOutMilliseconds = positionTimeout;
                this.wakeupIntent = PendingIntent.GetBroadcast(context, 0,
                    new Intent("com.android.internal.location.ALARM_WAKEUP"),
                    PendingIntentFlags.Immutable);
            }

            public override void OnFirstFix(int ttffMillis)
            {
                base.OnFirstFix(ttffMillis);
                Logger?.Info($"First gps fix received in {ttffMillis} ms. [HDOP = {lastHdop}, VDOP = {lastVdop}, PDOP = {lastPdop}]");
            }

            public override void OnStarted()
            {
                base.OnStarted();
                Logger?.Info("Android gps was started");
            }

            /// <summary>
            /// When the system reports GNSS stopped, the prebuilt broadcast is sent; if sending
            /// fails, the error is logged and the callback still returns normally.
            /// </summary>
            public override void OnStopped()
            {
                base.OnStopped();
                #pragma warning disable 0618
                Logger.Info($"Android gps was stopped. Poking location service");
                try
                {
                    wakeupIntent.Send();
                }
                catch (System.Exception e)
                {
                    Logger.LogException(LogSeverity.Error, "Could not send gps wakeup intent", e);
                }
                #pragma warning restore 0618
            }

            public override void OnSatelliteStatusChanged(GnssStatus status)
            {
                base.OnSatelliteStatusChanged(status);
                LogSignificantSatelliteInformation(status);
            }

            private void LogSignificantSatelliteInformation(GnssStatus gpsStatus)
            {
                // After a logged line, statuses arriving within positionTimeOutMilliseconds are
                // ignored entirely. lastSatFixCount is not updated during that window either, so
                // the next evaluated status is compared with the count from before the pause.
                if ((System.DateTime.Now - lastSatelliteInfoLogged).TotalMilliseconds < positionTimeOutMilliseconds)
                    return;

                var satellitesCount = gpsStatus.SatelliteCount;

                var satellitesFixCount = 0;

                // SatelliteCount covers every satellite in view; the loop counts the indices that
                // GnssStatus reports as used in the current fix.
                for (int i = 0; i < satellitesCount; i++)
                {
                    var usedInFix = gpsStatus.UsedInFix(i);

                    if (usedInFix)
                        satellitesFixCount++;
                }

                // Same transition rule as the legacy listener: a line is logged only when the fix
                // count drops to zero or leaves zero.
                if ((satellitesFixCount != lastSatFixCount && satellitesFixCount == 0)
                    || (satellitesFixCount != lastSatFixCount && lastSatFixCount == 0))
                {
                    Logger?.Trace(
                        $"Android gps satellite status changed. Satellites: [InView = {satellitesCount}, InFix = {satellitesFixCount}]; [HDOP = {lastHdop}, VDOP = {lastVdop}, PDOP = {lastPdop}]");
                    lastSatelliteInfoLogged = System.DateTime.Now;
                }

                lastSatFixCount = satellitesFixCount;
            }

            /// <summary>
            /// Splits each NMEA sentence on commas. Only sentences whose first field is $GPGSA or
            /// $GPGGA, ignoring case, update the stored DOP strings, and an empty field keeps the
            /// previous value.
            /// </summary>
            public void OnNmeaMessage(string message, long timestamp)
            {
                if (string.IsNullOrEmpty(message))
                    return;

                //https://en.wikipedia.org/wiki/NMEA_0183
                var parts = message.Split(',');
                // In GSA, fields 3 to 14 hold satellite IDs, so the DOPs sit at 15, 16 and 17.
                // Each index is checked against Length first so a short sentence cannot index past
                // the array. The last field carries the '*hh' checksum, which is split off VDOP; a
                // field that starts with '*' has a blank VDOP and is skipped.
                if (parts[0].Equals("$GPGSA", System.StringComparison.InvariantCultureIgnoreCase))
                {
                    // PDOP (Dilution of precision) 
                    if (parts.Length > 15 && !string.IsNullOrEmpty(parts[15]))
                        lastPdop = parts[15];

                    // HDOP (Horizontal dilution of precision) 
                    if (parts.Length > 16 && !string.IsNullOrEmpty(parts[16]))
                        lastHdop = parts[16];

                    // VDOP (Vertical dilution of precision)
                    if (parts.Length > 17 && !string.IsNullOrEmpty(parts[17]) && !parts[17].StartsWith("*"))
                        lastVdop = parts[17].Split('*')[0];
                }

                // GGA carries HDOP at field 8; whichever of GSA or GGA arrives last sets lastHdop.
                if (parts[0].Equals("$GPGGA", System.StringComparison.InvariantCultureIgnoreCase)
                    && parts.Length > 8 && !string.IsNullOrEmpty(parts[8]))
                    lastHdop = parts[8];
            }
        }


        /// <summary>
        /// Receives fixes from both the GPS and the network provider. It forwards every GPS fix
        /// that passes the accuracy filter, but network fixes only while the receiver's IsWorking
        /// is false.
        /// </summary>
        private class LocationListener : Object, ILocationListener
        {
            private Context context;
            private AndroidGPSReceiver androidGPSReceiver;
            public int MaxAccuracyMeters { get; set; }
            public ILogger Logger { get; set; }

            public LocationListener(AndroidGPSReceiver androidGPSReceiver, Context context)
            {
                this.androidGPSReceiver = androidGPSReceiver;
                MaxAccuracyMeters = 100;
                this.context = context;
            }

            public void OnLocationChanged(Location location)
            {
                if (location != null)
                {
                    // A fix that reports no accuracy always passes; otherwise accuracy must be at
                    // most MaxAccuracyMeters. With 100, a GPS fix at 80 m is forwarded, a GPS fix
                    // at 150 m is logged as rejected, and a network fix at 150 m is dropped with
                    // no log.
                    if (!location.HasAccuracy || location.Accuracy <= MaxAccuracyMeters)
                    {
                        if ((location.Provider == LocationManager.GpsProvider)
                        || (!androidGPSReceiver.IsWorking && (location.Provider == LocationManager.NetworkProvider)))
                        {
                            // Same epoch conversion, one-year clamp and km/h conversion as the
                            // seed reading in Open.
                            var timestampUtc = new System.DateTime(1970, 1, 1).AddMilliseconds(location.Time);
                            if (System.Math.Abs((System.DateTime.UtcNow - timestampUtc).TotalDays) >= 365) //older than 1 year
                                timestampUtc = System.DateTime.UtcNow;
                            androidGPSReceiver.NotifyGPSDataReceived(new GPSReading(new Coordinate(location.Latitude, location.Longitude, RefsysType.WGS84),
                                location.Provider == LocationManager.GpsProvider ? GPSReading.GPSFixQuality.GPSFix : GPSReading.GPSFixQuality.NetworkBased,
                                timestampUtc,
                                location.HasBearing && location.Bearing > 0 ? (double?) location.Bearing : default(double?),
                                location.HasSpeed ? (double?) (location.Speed * 3.6) : default(double?),
                                default(int?),
                                location.Accuracy));
                        }
                    }
                    else if (location.Provider == LocationManager.GpsProvider)
                    {
                        var accuracy = location.HasAccuracy ? location.Accuracy.ToString() : "?";
                        Logger.Warn("The received gps-location is not accurate enough and will not be used: " + accuracy + " m");
                    }
                }
            }

            /// <summary>
            /// For the GPS provider, the message is logged only when IsConnected actually changes
            /// from true to false, so repeated callbacks stay quiet. Other providers are logged on
            /// every call.
            /// </summary>
            public void OnProviderDisabled(string provider)
            {
                var log = true;
                if (provider == LocationManager.GpsProvider)
                {
                    log = androidGPSReceiver.IsConnected;
                    androidGPSReceiver.IsConnected = false;
                }

                if (log)
                    Logger.BigInfo("Android location provider " + provider + " is disabled");
            }

            /// <summary>
            /// Mirror of OnProviderDisabled: a GPS message is logged only when IsConnected was
            /// false before.
            /// </summary>
            public void OnProviderEnabled(string provider)
            {
                var log = true;
                if (provider == LocationManager.GpsProvider)
                {
                    log = !androidGPSReceiver.IsConnected;
                    androidGPSReceiver.IsConnected = true;
                }

                if(log)
                    Logger.BigInfo("Android location provider " + provider + " is enabled");
            }

            /// <summary>
            /// Availability changes are ignored; IsConnected follows only the enable and disable
            /// callbacks.
            /// </summary>
            public void OnStatusChanged(string provider, [GeneratedEnum] Availability status, Bundle extras)
            {
            }
        }
    }
}
