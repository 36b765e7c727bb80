/*
 * Turns one NMEA 0183 sentence into a GPSReading, or null when the sentence can't be used. Parse
 * finds the sentence type from its prefix and checks it against the accepted-types bitmask set in
 * the constructor. It then hands the sentence to the GGA or RMC parser. Each of these splits the
 * sentence on commas and checks the position fields. It converts degrees-and-minutes values to
 * signed decimal degrees through GPSToDEG and builds a WGS84 Coordinate. Exceptions from bad field
 * values are caught inside each parser and turned into a null result.
 */
using System;
using System.Linq;


namespace CytaRix.GIS.GPS {
    /// <summary>
    /// Parser that translates NMEA 0183 GPS signals into GPSReadings.
    /// Current supports GPGGA (fix data) and GPRMC (recommended minimum data).
    /// </summary>
    public class NMEAGPSParser : IGPSParser {
        /// <summary>
        /// Bitmask of NMEAType flags; only sentence types whose bit is set here are parsed.
        /// </summary>
        private NMEAType acceptedTypes;

        /// <summary>
        /// Flags can be combined, e.g. NMEAType.GPGGA | NMEAType.GPRMC; passing NONE makes Parse
        /// return null for every sentence.
        /// </summary>
        public NMEAGPSParser(NMEAType acceptedTypes) {
            this.acceptedTypes = acceptedTypes;
        }

        /// <summary>
        /// Initializes the parser to use all available message types.
        /// </summary>
        public NMEAGPSParser()
            : this(NMEAType.ANY) {
        }

        /// <summary>
        /// Parses a NMEA sentence and tries to convert it into a GPSReading object.
        /// </summary>
        /// <param name="strNMEASentence">Single NMEA sentence received from receiver.</param>
        /// <returns>A GPSReading object, or null if sentence couldn't be correctly parsed.</returns>
        public GPSReading Parse(string strNMEASentence)
        {
            GPSReading posReading = null;

            NMEAType type = GetNMEAType(strNMEASentence);
            // An unrecognised prefix gives NONE (0), which never passes the bitmask test, so such
            // sentences skip the switch and null is returned.
            if (IsAcceptedType(type))
            {
                switch (type)
                {
                    case NMEAType.GPGGA:
                        posReading = ParseGPGGA(strNMEASentence);
                        break;

                    case NMEAType.GPRMC:
                        posReading = ParseGPRMC(strNMEASentence);
                        break;

                    default:
                        posReading = null;
                        break;
                }
            }

            return posReading;
        }

        /// <summary>
        /// Each concrete type owns one bit so they can be OR-ed together; ANY sets all 31 low bits
        /// and therefore matches every defined type.
        /// </summary>
        [Flags]
        public enum NMEAType {
            NONE    = 0,
            GPGGA   = 0x00000001,
            GPRMC   = 0x00000002,

            ANY     = 0x7FFFFFFF
        }

        /// <summary>
        /// Checks whether the supplied NMEA message type is one of the accepted
        /// message types.
        /// </summary>
        /// <param name="type">NMEA message type.</param>
        /// <returns>True if accepted.</returns>
        private bool IsAcceptedType(NMEAType type) {
            // Bitwise AND of the two masks; e.g. acceptedTypes GPRMC (2) and type GPGGA (1) give
            // 0, so GGA sentences are rejected.
            return ((acceptedTypes & type) != 0);
        }

        /// <summary>
        /// Get the NMEA message type for a NMEA sentence.
        /// </summary>
        /// <param name="strNMEA">The NMEA sentence.</param>
        /// <returns>NMEA message type.</returns>
        private NMEAType GetNMEAType(string strNMEA) {
            // Only the exact "$GPGGA" and "$GPRMC" prefixes are recognised, so any other prefix
            // maps to NONE.
            if (strNMEA.StartsWith("$GPGGA"))
                return NMEAType.GPGGA;
            if (strNMEA.StartsWith("$GPRMC"))
                return NMEAType.GPRMC;
            return NMEAType.NONE;
        }

        /// <summary>
        /// Inputs are the unsigned NMEA magnitudes; after conversion, S negates the latitude and W
        /// negates the longitude, giving signed decimal degrees.
        /// </summary>
        private void GPSToDEG(double dfGPSLat, string strNS, double dfGPSLong, string strEW, out double dfOutNS, out double dfOutEW) {
            double dfLatDEG = Coordinate.ConvertDegreesAndMinutesToDegrees(dfGPSLat);
            double dfLongDEG = Coordinate.ConvertDegreesAndMinutesToDegrees(dfGPSLong);
            if (strEW == "W")
                dfLongDEG = -dfLongDEG;
            if (strNS == "S")
                dfLatDEG = -dfLatDEG;
            dfOutNS = dfLatDEG;
            dfOutEW = dfLongDEG;
        }

        private double KnotsToKmH(double dfKnots) {
            // One knot is 1.852 km/h, so 10 knots gives 18.52 km/h.
            return dfKnots * 1.852;
        }

        private GPSReading ParseGPGGA(string strNMEA) {
            if (!strNMEA.StartsWith("$GPGGA"))
                return null;

            string[] astrParts = strNMEA.Split(new char[] { ',' });
            // GGA fields are read up to index 7 (satellite count), so fewer than 8 comma-separated
            // parts can't hold them.
            if (astrParts.Length < 8)
                return null;

            try {
                DateTime dtNow = DateTime.UtcNow;
                // GGA carries no date, so the time of day is added to today's UTC date at
                // midnight.
                DateTime dtTimeStampGMT = new DateTime(dtNow.Year, dtNow.Month, dtNow.Day, 0, 0, 0);
                bool bHasTimeStampGMT = false;

                string strTimeStampGMT = astrParts[1];
                string strGPSLat = astrParts[2];
                string strNS = astrParts[3];
                string strGPSLong = astrParts[4];
                string strEW = astrParts[5];
                string strGPSFixQuality = astrParts[6];
                string strNoOfSatellites = astrParts[7];

                strTimeStampGMT.Trim();
                strGPSLat.Trim();
                strNS.Trim();
                strGPSLong.Trim();
                strEW.Trim();
                strNoOfSatellites.Trim();
                // An empty or non-numeric satellite field throws here; the catch below turns that
                // into a null reading even when the position itself is valid.
                int iNoOfSatellites = int.Parse(strNoOfSatellites);
                strGPSFixQuality.Trim();

                GPSReading.GPSFixQuality fixQuality;
                // GGA quality "1" means a GPS fix and "2" a DGPS fix; "0" and every other value
                // are treated as no fix.
                if (strGPSFixQuality == "1")
                    fixQuality = GPSReading.GPSFixQuality.GPSFix;
                else if (strGPSFixQuality == "2")
                    fixQuality = GPSReading.GPSFixQuality.DGPSFix;
                else
                    fixQuality = GPSReading.GPSFixQuality.NoFix;

                if ((strGPSLat.Length > 0) && (strNS.Length > 0) && (strGPSLong.Length > 0) && (strEW.Length > 0)) {
                    double GPSLat = double.Parse(strGPSLat, System.Globalization.NumberFormatInfo.InvariantInfo);
                    double GPSLong = double.Parse(strGPSLong, System.Globalization.NumberFormatInfo.InvariantInfo);
                    // The check runs on the raw ddmm.mmmm values, so 9000 stands for 90°00' of
                    // latitude and 18000 for 180°00' of longitude.
                    if ((GPSLat < 0) || (GPSLat > 9000) || (GPSLong < 0) || (GPSLong > 18000))
                        return null;

                    // && binds tighter than ||, so this rejects the sentence when the hemisphere
                    // letter is neither N nor S, or the direction is neither E nor W.
                    if (((strNS != "N") && (strNS != "S")) ||
                         (strEW != "E") && (strEW != "W"))
                        return null;

                    if (strTimeStampGMT.Length > 0) {
                        // The field is hhmmss.ss: e.g. 123519.5 gives iSec 19 (the fraction is
                        // dropped), then 1235 leaves iMin 35 and iHour 12, and that span is added
                        // to midnight of today's UTC date.
                        double dfTime = double.Parse(strTimeStampGMT, System.Globalization.NumberFormatInfo.InvariantInfo);
                        int iSec = (int)(dfTime % 100);
                        dfTime = (int)dfTime / 100;
                        int iMin = (int)(dfTime % 100);
                        int iHour = (int)dfTime / 100;
                        TimeSpan diff = new TimeSpan(0, iHour, iMin, iSec);
                        dtTimeStampGMT += diff;
                        bHasTimeStampGMT = true;
                    }

                    double DEGLat, DEGLong;
                    GPSToDEG(GPSLat, strNS, GPSLong, strEW, out DEGLat, out DEGLong);
                    Coordinate coord = new Coordinate(DEGLat, DEGLong, RefsysType.WGS84);
                    // GGA carries no heading or speed, so those are null, while the satellite
                    // count comes from the sentence.
                    GPSReading gpsData = new GPSReading(
                        coord,
                        fixQuality,
                        (bHasTimeStampGMT ? new DateTime?(dtTimeStampGMT) : null),
                        null,       // Heading
                        null,       // Speed
                        iNoOfSatellites,
                        null);
                    return gpsData;
                } else {    // Didn't check out
                    return null;
                }
            } catch {
                return null;
            }
        }

        private GPSReading ParseGPRMC(string strNMEA) {
            if (!strNMEA.StartsWith("$GPRMC"))
                return null;

            string[] astrParts = strNMEA.Split(new char[] { ',' });
            // RMC fields are read up to index 9 (date), so at least 10 parts are required.
            if (astrParts.Length < 10)
                return null;

            try {
                string strTimeStampGMT = astrParts[1];
                string strFixQuality = astrParts[2];
                string strGPSLat = astrParts[3];
                string strNS = astrParts[4];
                string strGPSLong = astrParts[5];
                string strEW = astrParts[6];
                string strSpeedKnots = astrParts[7];
                string strHeading = astrParts[8];
                string strDateStampGMT = astrParts[9];

                strTimeStampGMT.Trim();
                strGPSLat.Trim();
                strNS.Trim();
                strGPSLong.Trim();
                strEW.Trim();
                strSpeedKnots.Trim();
                strHeading.Trim();
                strDateStampGMT.Trim();

                // All four position fields must be non-empty; an RMC sentence without a position
                // yields null rather than a reading without a coordinate.
                if ((strGPSLat.Length > 0) && (strNS.Length > 0) && (strGPSLong.Length > 0) && (strEW.Length > 0)) {
                    double GPSLat = double.Parse(strGPSLat, System.Globalization.NumberFormatInfo.InvariantInfo);
                    double GPSLong = double.Parse(strGPSLong, System.Globalization.NumberFormatInfo.InvariantInfo);
                    if ((GPSLat < 0) || (GPSLat > 9000) || (GPSLong < 0) || (GPSLong > 18000))
                        return null;

                    if (((strNS != "N") && (strNS != "S")) ||
                         (strEW != "E") && (strEW != "W"))
                        return null;

                    // Parse time and date
                    DateTime dtNow = DateTime.UtcNow;
                    int iYear;
                    int iMonth;
                    int iDay;
                    // The date field is ddmmyy: the last two digits are added to the current
                    // century (current UTC year / 100 * 100), the middle two give the month and
                    // the first two the day.
                    if (strDateStampGMT.Length > 0) {
                        iYear = dtNow.Year / 100 * 100;
                        double dfDate = double.Parse(strDateStampGMT, System.Globalization.NumberFormatInfo.InvariantInfo);
                        iYear += ((int)dfDate % 100);
                        dfDate = (int)dfDate / 100;
                        iMonth = ((int)dfDate % 100);
                        iDay = (int)dfDate / 100;
                    } else {
                        // Without a date field, today's UTC date is used instead.
                        iYear = dtNow.Year;
                        iMonth = dtNow.Month;
                        iDay = dtNow.Day;
                    }
                    int iHour;
                    int iMinute;
                    int iSecond;
                    if (strTimeStampGMT.Length > 0) {
                        // Same hhmmss.ss split as in the GGA parser; fractional seconds are
                        // dropped.
                        double dfTime = double.Parse(strTimeStampGMT, System.Globalization.NumberFormatInfo.InvariantInfo);
                        iSecond = (int)(dfTime % 100);
                        dfTime = (int)dfTime / 100;
                        iMinute = (int)(dfTime % 100);
                        iHour = (int)dfTime / 100;
                    } else {
                        // Without a time field, the current UTC time of day is used.
                        iHour = dtNow.Hour;
                        iMinute = dtNow.Minute;
                        iSecond = dtNow.Second;
                    }
                    // Out-of-range parts, such as month 13 or second 60, make this constructor
                    // throw, and the catch turns the sentence into null.
                    DateTime dtTimeStampGMT = new DateTime(iYear, iMonth, iDay, iHour, iMinute, iSecond);

                    // Parse heading
                    double? dfHeading = null;
                    if (strHeading.Length > 0) {
                        dfHeading = double.Parse(strHeading, System.Globalization.NumberFormatInfo.InvariantInfo);
                    }

                    // Parse speed
                    double? dfSpeedKmh = null;
                    if (strSpeedKnots.Length > 0) {
                        // RMC gives speed over ground in knots; it is stored in km/h.
                        dfSpeedKmh = KnotsToKmH(double.Parse(strSpeedKnots, System.Globalization.NumberFormatInfo.InvariantInfo));
                    }

                    // Parse fix quality
                    GPSReading.GPSFixQuality fixQuality;
                    // RMC status "A" (active) maps to GPSFix and any other status to NoFix, so RMC
                    // never reports a DGPS fix.
                    if (strFixQuality == "A")
                        fixQuality = GPSReading.GPSFixQuality.GPSFix;
                    else
                        fixQuality = GPSReading.GPSFixQuality.NoFix;

                    // Calculate degrees position
                    double DEGLat, DEGLong;
                    GPSToDEG(GPSLat, strNS, GPSLong, strEW, out DEGLat, out DEGLong);

                    Coordinate coord = new Coordinate(DEGLat, DEGLong, RefsysType.WGS84);
                    // RMC has no satellite count, so that value is null, while the timestamp is
                    // always set.
                    GPSReading gpsData = new GPSReading(
                        coord,
                        fixQuality,
                        dtTimeStampGMT,
                        dfHeading,
                        dfSpeedKmh,
                        null,       // Number of satellites
                        null);
                    return gpsData;
                } else {    // Didn't check out
                    return null;
                }
            } catch {
                return null;
            }
        }
    }
}
