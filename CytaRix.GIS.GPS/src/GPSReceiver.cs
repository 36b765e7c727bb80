using System;
using System.Linq;
using CytaRix.Logging;
using System.Threading;
using System.Xml.Serialization;
using CytaRix.GIS;


namespace CytaRix.GIS.GPS {
    /// <summary>
    /// Base class for GPS receivers. Supports notification to listeners when a new GPS
    /// position has been received. Also calculates and supports notification about when state changes
    /// related to the GPS receiver occur, e.g. the status for whether the GPS receiver is connected or not;
    /// if the GPS receiver has coverage or not.
    /// </summary>
    public abstract class GPSReceiver {
        #region Abstract members
        /// <summary>
        /// Opens the GPS receiver so that it is available for receiving data.
        /// </summary>
        public abstract void Open();
        /// <summary>
        /// Closes the GPS receiver so that it is no longer available for receiving data.
        /// </summary>
        public abstract void Close();
        #endregion
        #region Public properties
        /// <summary>
        /// Flag that signals whether the GPS receiver is open or not.
        /// Most receivers use an internal thread for clients to make it receive GPS data.
        /// </summary>
        public bool IsOpen { get; protected set; }
        /// <summary>
        /// Nullable flag that signals whether a GPS receiver exists or not. Setting this value to False
        /// can be done if it is somehow detected that the GPS receiver does not exist. Null means that
        /// the receiver has never been connected, and so the existence status is unknown.
        /// </summary>
        public bool? GPSExists { get; protected set; }
        /// <summary>
        /// Flag that signals whether the GPS receiver is connected or not.
        /// </summary>
        public bool IsConnected {
            // Reading the flag takes no lock, so a caller on another thread can see a value a
            // little behind the latest change.
            get {
                return bIsConnected;
            }
            // Nothing happens when the value is unchanged, so repeated Open or Close calls never
            // raise duplicate connection events.
            protected set {
                if (bIsConnected != value) {
                    bIsConnected = value;
                    // Losing the connection also forces coverage off, and the IsWorking setter
                    // then raises the state event itself. A new connection raises it here instead,
                    // because coverage has not changed yet.
                    if (!bIsConnected)
                        IsWorking = false;  // GPR receiver might not be connected but set to be working
                    else
                        NotifyStateChanged();
                    // The connection event is always raised after the state event, so a handler
                    // for it already sees the updated IsWorking.
                    NotifyConnectedStateChanged();
                }
            }
        }

        /// <summary>
        /// Flag that signals whether there is coverage by the GPS receiver or not, i.e. whether it can
        /// receiver signals from a satellite.
        /// </summary>
        public bool IsWorking {
            get {
                return bIsWorking;
            }
            // Only the timeout callback and NotifyGPSDataReceived change coverage; both hold
            // objIsWorkingLock while doing so.
            private set {
                if (bIsWorking != value) {
                    bIsWorking = value;
                    NotifyStateChanged();
                    // If IsWorking turns false but GPS is still connected and open, then activate timer for repeating latest good position
                    if (!bIsWorking && IsConnected && IsOpen && SendLatestPositionInterval > 0) {
                        timerResendGPSPosition?.Dispose();
                        timerResendGPSPosition = new Timer(RepeatGPSReading, null, SendLatestPositionInterval * 1000, SendLatestPositionInterval * 1000);
                    }
                }
            }
        }

        /// <summary>
        /// The latest GPS position received. If there isn't one set then Empty IGPSReadings is returned instead
        ///  so that callers doesn't need to check for nully values.
        /// </summary>
        public GPSReading CurrentReading {
            get {
                lock (objCurrentGPSReadingLock) {
                    // Callers get a copy, so changing the returned reading cannot alter the stored
                    // one. Empty is returned as the shared instance so that callers can compare it
                    // by reference.
                    return (gpsReadingCurrent == GPSReading.Empty ? GPSReading.Empty : new GPSReading(gpsReadingCurrent));
                }
            }
            protected set {
                lock (objCurrentGPSReadingLock) {
                    gpsReadingCurrent = value;
                }
            }
        }

        /// <summary>
        /// The latest good GPS position received, i.e. a position received with a GPS-fix.
        /// </summary>
        public GPSReading LatestValidReading {
            get {
                // Read without a lock; the field is only ever replaced as a whole, never changed
                // in place.
                if (lastGPSFixReading != GPSReading.Empty)
                    return new GPSReading(lastGPSFixReading);
                else
                    return GPSReading.Empty;
            }
        }
        /// <summary>
        /// Logger used to write log messages to.
        /// </summary>
        public ILogger Logger { protected get; set; }
        /// <summary>
        /// Number of milliseconds until it is decided that the GPS receiver has no coverage because no
        /// GPS data was received during that period. Zero means that this property is not used and that
        /// a change in coverage status can't be detected in this way. Default is 10 seconds.
        /// </summary>
        public int PositionTimeoutMilliseconds { get; set; }
        /// <summary>
        /// Maximum position interval setting. Default is 1000.
        /// </summary>
        public int MaxPositionInterval { get; set; }
        /// <summary>
        /// Minimum number of milliseconds between each sent GPS position event. Is useful because
        /// some GPS receivers can return GPS positions very often. Setting to zero means that no
        /// delay timer is used, and all GPS-signals are then always sent. Default is zero.
        /// </summary>
        public int MinPositionInterval { get; set; }
        /// <summary>
        /// If non-zero, the GPS receiver also repeats the latest good GPS reading at this
        /// interval, in seconds, when the GPS receiver has been successfully opened
        /// but GPS signals can't be received because of no coverage. Default is zero, meaning
        /// that this function is not activated.
        /// </summary>
        public int SendLatestPositionInterval { get; set; }

        /// <summary>
        /// If set, this object is called to modify each GPS reading before it is used.
        /// This can e.g. be used to smoothen any GPS noise.
        /// </summary>
        public IGPSReadingModifier GPSReadingModifier { get; set; }
        #endregion
        #region Events
        /// <summary>
        /// Delegate for handling new GPS positions.
        /// </summary>
        /// <param name="gpsReceiver">The GPS receiver that sends the event.</param>
        /// <param name="gpsReading">The latest GPS position received.</param>
        public delegate void GPSDataReceivedHandler(GPSReceiver gpsReceiver, GPSReading gpsReading);
        /// <summary>
        /// Event that signals that new GPS data has been received. The event is subject to settings concerning
        /// minimum update interval etc.
        /// </summary>
        public event GPSDataReceivedHandler GPSDataReceived;

        /// <summary>
        /// Delegate for handling unfiltered new GPS positions.
        /// </summary>
        /// <param name="gpsReceiver">The GPS receiver that sends the event.</param>
        /// <param name="gpsReading">The latest GPS position received.</param>
        public delegate void GPSDataReceivedUnfilteredHandler(GPSReceiver gpsReceiver, GPSReading gpsReading);
        /// <summary>
        /// Event that signals that new GPS data has been received. The event is not subject to the
        /// minimum update interval.
        /// </summary>
        public event GPSDataReceivedUnfilteredHandler GPSDataReceivedUnfiltered;


        /// <summary>
        /// Delegate for handling stored GPS positions.
        /// </summary>
        /// <param name="gpsReceiver">The GPS receiver that sends the event.</param>
        /// <param name="gpsReading">The GPS position read from the receiver's data store.</param>
        public delegate void StoredGPSDataReceivedHandler(GPSReceiver gpsReceiver, GPSReading gpsReading);
        /// <summary>
        /// Event that signals that GPS data has been read from the GPS receiver's internal storage.
        /// </summary>
        public event StoredGPSDataReceivedHandler StoredGPSDataReceived;

        /// <summary>
        /// Delegate for handling status change for the GPS receiver's connection to the actual
        /// hardware GPS receiver.
        /// </summary>
        /// <param name="gpsReceiver">The GPS receiver that sends the event.</param>
        /// <param name="bConnected">Flag that signals whether the receiver unit is connected or not.</param>
        public delegate void GPSConnectedStateChangedHandler(GPSReceiver gpsReceiver, bool bConnected);
        /// <summary>
        /// Event that signals that the GPS receiver has changed connection status with the
        /// actual hardware GPS receiver, either that it has connected to it, or lost the connection.
        /// </summary>
        public event GPSConnectedStateChangedHandler GPSConnectedStateChanged;

        /// <summary>
        /// Delegate for handling GPS status changes, either that GPS receiver has coverage or not,
        /// or that the connection state between receiver and GPS receiver has changed.
        /// </summary>
        public delegate void GPSStateChangedHandler(GPSReceiver gpsReceiver);
        /// <summary>
        /// Event that signals that some GPS status property has changed. It is only called on when either
        /// the GPS has coverage or not, or if the GPS receiver's connection state has changed. I.e. this
        /// event is not notified when new GPS data arrives.
        /// </summary>
        public event GPSStateChangedHandler GPSStateChanged;
        #endregion
        #region Private members
        private object objIsWorkingLock = new object();
        private object objCurrentGPSReadingLock = new object();
        private object objOkToSendGPSReadingLock = new object();

        private bool bIsConnected, bIsWorking;

        // Timer used to detect of no valid GPS position has been received for a while,
        // which is then used to deduct if there is GPS coverage or not
        private Timer timerNoGPSDataReceived;
        /// <summary>
        /// Each new timeout timer gets the next id. A callback from an older timer sees a stale id
        /// and does nothing, so only the latest timer can clear IsWorking.
        /// </summary>
        private int iCurrentTimerId = 0;

        private GPSReading gpsReadingCurrent;

        // Timer and GPSReading queue to be used for
        // signalling if a new GPSReading has been sent in a Timer-Tick time window
        private Timer timerOkToSendNewGPSEvent;
        /// <summary>
        /// Holds only the newest reading that arrived during the throttle window; earlier ones in
        /// that window are dropped.
        /// </summary>
        private GPSReading gpsReadingQueuedEvent = null;

        // Timer used to re-send the lastest GPS position to the client
        // when the GPS receiver has been connected and opened, but there is no GPS signal strength
        private Timer timerResendGPSPosition;
        // Var used to store the latest GPS position when there is a GPS-fix
        private GPSReading lastGPSFixReading;
        #endregion
        #region Constructor
        /// <summary>
        /// Initializes the GPS receiver with some default values.
        /// </summary>
        public GPSReceiver() {
            Logger = NullLogger.Instance;
            // Both readings start as Empty rather than null, so the getters and the Empty
            // comparisons never meet a null.
            CurrentReading = GPSReading.Empty;
            lastGPSFixReading = GPSReading.Empty;

            PositionTimeoutMilliseconds = 10000;
            MaxPositionInterval = 1000;
            SendLatestPositionInterval = 0;         // Don't send GPS readings if no GPS coverage
        }
        #endregion
        #region Protected members
        /// <summary>
        /// Tells the object to send a new GPS position to clients.
        /// </summary>
        protected void NotifyGPSDataReceived (GPSReading gpsReading) {
            // The modifier may drop a reading by returning null; in that case no state is updated
            // and no event is raised.
            if (GPSReadingModifier != null) {
                gpsReading = GPSReadingModifier.Modify(gpsReading);

                if (gpsReading == null)
                    return;
            }
    
            CurrentReading = gpsReading;

            // Only readings with a GPS or DGPS fix are kept for repeating. Other qualities leave
            // the last good reading unchanged.
            if (gpsReading.FixQuality == GPSReading.GPSFixQuality.GPSFix || gpsReading.FixQuality == GPSReading.GPSFixQuality.DGPSFix)
                lastGPSFixReading = gpsReading;

            lock (objIsWorkingLock) {
                // Start timeout timer that detects when NO GPS signals are received for a while
                if (PositionTimeoutMilliseconds > 0) {
                    timerNoGPSDataReceived?.Dispose();
                    timerNoGPSDataReceived = new Timer(NoGPSDataTimerCallback, ++iCurrentTimerId, PositionTimeoutMilliseconds, Timeout.Infinite);
                }

                // Signals where the receiver uses a network based fallback method to detect where it is
                // don't count as GPS coverage.
                IsWorking = (gpsReading.FixQuality != GPSReading.GPSFixQuality.NetworkBased);
            }

            // Unfiltered listeners get every reading, before the throttled event is handled.
            GPSDataReceivedUnfiltered?.Invoke(this, gpsReading);

            GPSDataReceivedHandler handlers = GPSDataReceived;
            if (handlers != null) {

                if (MinPositionInterval <= 0) {
                    handlers(this, gpsReading);
                } else {
                    lock (objOkToSendGPSReadingLock) {
                        // No timer means the window is open: the reading is sent at once, and a
                        // one-shot window of MinPositionInterval ms begins.
                        if (timerOkToSendNewGPSEvent == null) {
                            handlers(this, gpsReading);
                            timerOkToSendNewGPSEvent = new Timer(OkToSendNewGPSEventCallback, null, MinPositionInterval, Timeout.Infinite);
                        } else {
                            // Inside the window only the newest reading is kept; the callback
                            // sends it when the window ends.
                            this.gpsReadingQueuedEvent = gpsReading;
                        }
                    }
                }

            }
        }

        /// <summary>
        /// Runs when a throttle window ends. If a reading is queued it is sent and the window
        /// starts again. Otherwise the timer is removed, so the next reading is sent immediately.
        /// </summary>
        void OkToSendNewGPSEventCallback(object obj) {
            GPSDataReceivedHandler handlers = GPSDataReceived;
            lock (objOkToSendGPSReadingLock) {
                if (handlers != null) {
                    if (gpsReadingQueuedEvent != null) {
                        handlers(this, gpsReadingQueuedEvent);
                        gpsReadingQueuedEvent = null;
                        timerOkToSendNewGPSEvent.Change(MinPositionInterval, Timeout.Infinite);
                    } else {
                        timerOkToSendNewGPSEvent.Dispose();
                        timerOkToSendNewGPSEvent = null;
                    }
                } else {
                    // With no subscribers left, the queue is cleared and throttling is reset
                    // instead of sending.
                    gpsReadingQueuedEvent = null;
                    timerOkToSendNewGPSEvent.Dispose();
                    timerOkToSendNewGPSEvent = null;
                }
            }
        }

        /// <summary>
        /// Tells the object to send a new GPS position that has been read from stored GPS signals in the receiver
        /// over to the client. Typically used when the receiver has been connected again after a while, and has
        /// read all positions remembered when there was no connection.
        /// </summary>
        protected void NotifyStoredGPSDataReceived(GPSReading gpsReading) {
            StoredGPSDataReceived?.Invoke(this, gpsReading);
        }

        /// <summary>
        /// Notifies clients that the GPS receiver's state of the connection to the actual GPS receiver
        /// hardware unit has changed.
        /// </summary>
        private void NotifyConnectedStateChanged() {
            GPSConnectedStateChanged?.Invoke(this, IsConnected);
        }

        /// <summary>
        /// Notifies clients that one of the publicly visible state properties has been changed.
        /// </summary>
        private void NotifyStateChanged() {
            LogStatus();
            GPSStateChanged?.Invoke(this);
        }
        /// <summary>
        /// Writes a log message on the current GPS-status.
        /// </summary>
        protected void LogStatus() {
            // The message uses the current property values, so it reflects whichever of the two
            // changes has already been applied.
            Logger.LogObject(LogSeverity.Info,
                String.Format("GPSReceiver: GPS {0} connected, {1} coverage.", (IsConnected ? "is" : "not"),
                    (IsWorking ? "has" : "no")));
        }
        #endregion
        #region Private methods
        /// <summary>
        /// Callback method for when IsWorking-timer object expires, i.e. no GPS
        /// data has been received within the expected time. Then set IsWorking to False
        /// to indicate that there is no GPS-signal available.
        /// </summary>
        private void NoGPSDataTimerCallback(object objTimerId) {
            lock (objIsWorkingLock) {
                // Ignores a callback from a timer that has been replaced since; only the id of the
                // latest timer can turn coverage off.
                if ((int)objTimerId == iCurrentTimerId)
                    IsWorking = false;
            }
        }

        /// <summary>
        /// Callback for when a timer is expired signalling that we should send the
        /// latest position to the client again.
        /// </summary>
        private void RepeatGPSReading(object obj) {
            // The timer removes itself once coverage returns or the receiver is closed or
            // disconnected.
            if (IsWorking || !IsConnected || !IsOpen) {
                // Stop timer if not needed anymore
                if (timerResendGPSPosition != null) {
                    timerResendGPSPosition.Dispose();
                    timerResendGPSPosition = null;
                }
            } else if (lastGPSFixReading != GPSReading.Empty) {
                // The last good position is repeated marked as NoFix, so listeners can tell it
                // apart from a live fix. It keeps the original timestamp, heading, speed and
                // satellite count.
                GPSReading gpsReading = new GPSReading(
                    lastGPSFixReading.Coordinate,
                    GPSReading.GPSFixQuality.NoFix,
                    lastGPSFixReading.TimeStampGMTNullable,
                    lastGPSFixReading.HeadingNullable,
                    lastGPSFixReading.SpeedKmHNullable,
                    lastGPSFixReading.NoOfSatellitesNullable);

                GPSDataReceivedUnfiltered?.Invoke(this, gpsReading);
                // Repeats skip the modifier, the throttle and the coverage timeout, so they do not
                // count as coverage.
                GPSDataReceived?.Invoke(this, gpsReading);
                CurrentReading = gpsReading;
            }
        }
        #endregion
    }
}
