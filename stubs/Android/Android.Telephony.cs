// Stand-in for Android.Telephony: the device's mobile radio as device.settings describes it
// (phone.imei, net.mobile = gprs|edge|umts|hspa|lte ..., signal.level 0-4, signal.gsm, cell.lte.level);
// Device.SetSignal changes the signal and tells the listeners.
using System;
using System.Collections.Generic;
using System.Linq;

namespace Android.Telephony
{
    public enum NetworkType
    {
        Unknown = 0,
        Gprs = 1,
        Edge = 2,
        Umts = 3,
        Cdma = 4,
        Evdo0 = 5,
        EvdoA = 6,
        OneXrtt = 7,
        Hsdpa = 8,
        Hsupa = 9,
        Hspa = 10,
        Iden = 11,
        EvdoB = 12,
        Lte = 13,
        Ehrpd = 14,
        Hspap = 15,
    }

    [Flags]
    public enum PhoneStateListenerFlags
    {
        None = 0,
        SignalStrengths = 256,
    }

    public partial class SignalStrength : Java.Lang.Object
    {
        internal SignalStrength(int level, bool gsm)
        {
            Level = level;
            IsGsm = gsm;
        }

        public virtual int Level { get; }

        public virtual bool IsGsm { get; }
    }

    public partial class PhoneStateListener : Java.Lang.Object
    {
        public virtual void OnSignalStrengthsChanged(SignalStrength signalStrength)
        {
        }
    }

    public abstract partial class CellSignalStrength : Java.Lang.Object
    {
        public abstract int Level { get; }
    }

    public sealed partial class CellSignalStrengthLte : CellSignalStrength
    {
        readonly int level;

        internal CellSignalStrengthLte(int level)
        {
            this.level = level;
        }

        public override int Level
        {
            get { return level; }
        }
    }

    public abstract partial class CellInfo : Java.Lang.Object
    {
        public virtual bool IsRegistered { get; internal set; }
    }

    public sealed partial class CellInfoLte : CellInfo
    {
        internal CellInfoLte(int level)
        {
            CellSignalStrength = new CellSignalStrengthLte(level);
            IsRegistered = true;
        }

        public CellSignalStrengthLte CellSignalStrength { get; }
    }

    public partial class TelephonyManager : Java.Lang.Object
    {
        const string ReadPhoneState = "android.permission.READ_PHONE_STATE";
        readonly List<PhoneStateListener> listeners = new List<PhoneStateListener>();

        internal TelephonyManager()
        {
        }

        /// <summary>Registers for signal changes; the current signal comes at once, as on Android.
        /// None unregisters the listener.</summary>
        public virtual void Listen(PhoneStateListener listener, PhoneStateListenerFlags events)
        {
            if (events == PhoneStateListenerFlags.None)
            {
                lock (listeners)
                    listeners.Remove(listener);
                return;
            }
            // Listening again with the same listener adds it a second time, so it gets each change
            // twice. Android keeps one registration per listener and replaces its events.
            lock (listeners)
                listeners.Add(listener);
            var now = Current;
            StandIn.Device.Post(() => listener.OnSignalStrengthsChanged(now));
        }

        internal static SignalStrength Current
        {
            get { return new SignalStrength(int.Parse(StandIn.Device.Setting("signal.level", "0")), StandIn.Device.Setting("signal.gsm", "true") == "true"); }
        }

        internal void Notify()
        {
            List<PhoneStateListener> targets;
            lock (listeners)
                targets = listeners.ToList();
            var now = Current;
            StandIn.Device.Post(() => targets.ForEach(l => l.OnSignalStrengthsChanged(now)));
        }

        /// <summary>The registered LTE cell, when device.settings gives cell.lte.level.</summary>
        public virtual IList<CellInfo> AllCellInfo
        {
            get
            {
                // No location permission is checked here, while Android requires one to return
                // cell info.
                string level = StandIn.Device.Setting("cell.lte.level", null);
                return level == null ? new List<CellInfo>() : new List<CellInfo> { new CellInfoLte(int.Parse(level)) };
            }
        }

        public virtual NetworkType DataNetworkType
        {
            // Data and voice share the net.mobile setting here. On Android the two may report
            // different types.
            get { return NetworkType; }
        }

        public virtual NetworkType NetworkType
        {
            get
            {
                NetworkType t;
                return Enum.TryParse(StandIn.Device.Setting("net.mobile", "Unknown"), true, out t) ? t : NetworkType.Unknown;
            }
        }

        public virtual string Imei
        {
            get { return DeviceId; }
        }

        public virtual string DeviceId
        {
            get
            {
                if (!StandIn.Device.IsGranted(ReadPhoneState))
                    throw new Java.Lang.SecurityException("getDeviceId: The user " + StandIn.Device.Setting("app.uid", "10100") + " does not meet the requirements to access device identifiers.");
                return StandIn.Device.Setting("phone.imei", null);
            }
        }
    }
}

namespace StandIn
{
    public static partial class Device
    {
        /// <summary>The mobile signal changes (level 0-4, GSM or not).</summary>
        public static void SetSignal(int level, bool gsm)
        {
            SetSetting("signal.level", level.ToString());
            SetSetting("signal.gsm", gsm ? "true" : "false");
            ((Android.Telephony.TelephonyManager)GetSystemService(Android.Content.Context.TelephonyService)).Notify();
        }

        static partial void CreateCoreService(string name, ref Java.Lang.Object service)
        {
            switch (name)
            {
                case Android.Content.Context.LocationService:
                    service = new Android.Locations.LocationManager();
                    break;
                case Android.Content.Context.ConnectivityService:
                    service = new Android.Net.ConnectivityManager();
                    break;
                case Android.Content.Context.TelephonyService:
                    service = new Android.Telephony.TelephonyManager();
                    break;
                case Android.Content.Context.WifiService:
                    service = new Android.Net.Wifi.WifiManager();
                    break;
            }
        }
    }
}
