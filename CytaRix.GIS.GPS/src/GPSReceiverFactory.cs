/*
 * Builds a GPSReceiver for a requested GPSType. Both supported types yield an AndroidGPSReceiver
 * on the given Android context.
 */
using System;
using Android.Content;

namespace CytaRix.GIS.GPS {

    public class GPSReceiverFactory {
        public static GPSReceiver CreateGPSReceiver(GPSType gpsType, Context context) {
            GPSReceiver gpsReceiver = null;
            switch (gpsType) {
            case GPSType.ANDROID_GPS:
                gpsReceiver = new AndroidGPSReceiver(context);
                break;
            case GPSType.ANDROID_GPS_AND_NETWORK:
                gpsReceiver = new AndroidGPSReceiver(context,
                                                     true);
                break;
            // UNKNOWN and ANDROID_FUSED land here, so the caller gets NotSupportedException rather
            // than a null receiver.
            default:
                throw new NotSupportedException(string.Format("GPSReceiverFactory can't create a GPSReceiver with GPSType={0}.", gpsType.ToString()));
            }
            return gpsReceiver;
        }
    }
}
