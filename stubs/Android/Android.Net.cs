// Stand-in for Android.Net and Android.Net.Wifi: Uri, and the network state the device's settings
// describe (net.* and wifi.* in device.settings).
using System;

namespace Android.Net
{
    public abstract partial class Uri : Java.Lang.Object, Android.OS.IParcelable
    {
        public static Uri Parse(string uriString)
        {
            return new StringUri(uriString);
        }

        public static Uri FromFile(Java.IO.File file)
        {
            return new StringUri(new System.Uri(file.AbsolutePath).AbsoluteUri);
        }

        internal abstract string Text { get; }

        public override string ToString()
        {
            return Text;
        }

        public override bool Equals(object obj)
        {
            return obj is Uri u && u.Text == Text;
        }

        public override int GetHashCode()
        {
            return Text.GetHashCode();
        }
    }

    internal sealed class StringUri : Uri
    {
        readonly string text;

        internal StringUri(string text)
        {
            this.text = text;
        }

        internal override string Text
        {
            get { return text; }
        }
    }
}

namespace Android.Net
{
    public enum ConnectivityType
    {
        Mobile = 0,
        Wifi = 1,
        Bluetooth = 7,
        Ethernet = 9,
    }

    public enum TransportType
    {
        Cellular = 0,
        Wifi = 1,
        Bluetooth = 2,
        Ethernet = 3,
    }

    public partial class Network : Java.Lang.Object
    {
        internal Network(string type)
        {
            Type = type;
        }

        internal string Type { get; }
    }

    public partial class NetworkCapabilities : Java.Lang.Object
    {
        readonly string type;

        internal NetworkCapabilities(string type)
        {
            this.type = type;
        }

        public bool HasTransport(TransportType transportType)
        {
            return Kind(type) == (int)transportType;
        }

        /// <summary>net.type of device.settings as a transport.</summary>
        internal static int Kind(string type)
        {
            switch (type)
            {
                case "wifi":
                    return (int)TransportType.Wifi;
                case "cellular":
                    return (int)TransportType.Cellular;
                case "bluetooth":
                    return (int)TransportType.Bluetooth;
                case "ethernet":
                    return (int)TransportType.Ethernet;
                default:
                    return -1;
            }
        }
    }

    public partial class NetworkInfo : Java.Lang.Object
    {
        readonly string type;

        internal NetworkInfo(string type)
        {
            this.type = type;
        }

        public virtual ConnectivityType Type
        {
            get
            {
                switch (type)
                {
                    case "wifi":
                        return ConnectivityType.Wifi;
                    case "bluetooth":
                        return ConnectivityType.Bluetooth;
                    case "ethernet":
                        return ConnectivityType.Ethernet;
                    default:
                        return ConnectivityType.Mobile;
                }
            }
        }
    }

    /// <summary>The device's active network: device.settings net.type = wifi, cellular, ethernet,
    /// bluetooth or none.</summary>
    public partial class ConnectivityManager : Java.Lang.Object
    {
        internal ConnectivityManager()
        {
        }

        static string Type
        {
            get { return StandIn.Device.Setting("net.type", "wifi"); }
        }

        public virtual Network ActiveNetwork
        {
            get { return Type == "none" ? null : new Network(Type); }
        }

        public virtual NetworkInfo ActiveNetworkInfo
        {
            get { return Type == "none" ? null : new NetworkInfo(Type); }
        }

        public virtual NetworkCapabilities GetNetworkCapabilities(Network network)
        {
            return network == null ? null : new NetworkCapabilities(network.Type);
        }
    }
}

namespace Android.Net.Wifi
{
    public partial class WifiInfo : Java.Lang.Object
    {
        internal WifiInfo()
        {
        }

        /// <summary>device.settings wifi.rssi (dBm).</summary>
        public virtual int Rssi
        {
            // The value is read from the setting anew on every get, whereas Android's WifiInfo is
            // a snapshot taken when ConnectionInfo was called.
            get { return int.Parse(StandIn.Device.Setting("wifi.rssi", "-127")); }
        }
    }

    public partial class WifiManager : Java.Lang.Object
    {
        internal WifiManager()
        {
        }

        public virtual WifiInfo ConnectionInfo
        {
            get { return new WifiInfo(); }
        }
    }
}
