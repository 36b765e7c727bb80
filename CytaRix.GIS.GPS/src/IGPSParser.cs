namespace CytaRix.GIS.GPS {
	/// <summary>
	/// Interface for parsing GPS NMEA data into GPSReadings.
	/// </summary>
	public interface IGPSParser {

		/// <summary>
		/// This function checks whether a string is a GPS string understood by the parser.
		/// If so it returns a GPSReading, otherwise it returns null.
		/// </summary>
		/// <param name="strData">A GPS string (e.g. NMEA, GPX, standard(?))</param>
		/// <returns>GPS reading or null.</returns>
		GPSReading Parse(string strData);
	}
}
