namespace CytaRix.GIS.GPS {
	/// <summary>
	/// Interface to modify gps readings.
	/// </summary>
	public interface IGPSReadingModifier {

		/// <summary>
		/// Call to modify GPS reading:
		/// Provide callers gps readings to create a new modified readings.
		/// </summary>
		/// <param name="gpsReading">Original gps reading.</param>
		/// <returns>Modified gps reading.</returns>
		GPSReading Modify(GPSReading gpsReading);
	}
}
