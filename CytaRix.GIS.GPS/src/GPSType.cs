/*
 * Lists the receiver kinds that GPSReceiverFactory can be asked to build.
 */
namespace CytaRix.GIS.GPS {

	public enum GPSType {
		UNKNOWN,
		ANDROID_GPS,
		ANDROID_GPS_AND_NETWORK,
		ANDROID_FUSED
	}
}
