using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using CytaRix.GIS;
using CytaRix.Logging;


namespace CytaRix.GIS.GPS
{
    /// <summary>
    /// Simulates a GPS receiver. Can set up a range of coordinates that the GPS receiver
    /// should move between step-by-step.
    ///
    /// Or you can supply a GPX-file with coordinates that the GPS receiver should follow.
    /// </summary>
    public class SimulatedGPSReceiver : GPSReceiver
    {
        private Coordinate startPosition;
        private Coordinate endPosition;
        double? radiusDegrees;
        private int steps;
        private double secondsBetweenPositions;

        private gpxType gpxFile;

        private IList<Coordinate> positions;

        private volatile Thread simulationThread;

		#region Constructor
        /// <summary>
        /// Initializes the simulator.
        /// </summary>
        /// <param name="startPosition">First position for simulation.</param>
        /// <param name="endPosition">Last position for simulation.</param>
        /// <param name="steps">Number of steps between first and last position.</param>
        /// <param name="secondsBetweenPositions">Number of seconds between each simulated position message.</param>
        public SimulatedGPSReceiver(Coordinate startPosition, Coordinate endPosition, int steps, double secondsBetweenPositions) {
            this.startPosition = startPosition;
            this.endPosition = endPosition;
            this.steps = steps;
            this.secondsBetweenPositions = secondsBetweenPositions;
         }

        /// <summary>
        /// Initializes the simulator to move in a circle around a center position.
        /// </summary>
        /// <param name="centerPosition">Center of the simulated circle.</param>
        /// <param name="radiusDegrees">Radius of the circle, in degrees.</param>
        /// <param name="steps">Number of steps for one lap of the circle.</param>
        /// <param name="secondsBetweenPositions">Number of seconds between each simulated position message.</param>
        public SimulatedGPSReceiver(Coordinate centerPosition, double radiusDegrees, int steps, double secondsBetweenPositions) {
            this.startPosition = centerPosition;
            this.radiusDegrees = radiusDegrees;
            this.steps = steps;
            this.secondsBetweenPositions = secondsBetweenPositions;
        }

        /// <summary>
        /// Initializes the simulator, using an existing GPX-file.
        /// </summary>
        /// <param name="gpxFile">GPX-file to simulate</param>
        /// <param name="secondsBetweenPositions">Number of seconds between each simulated position message.</param>
        public SimulatedGPSReceiver(gpxType gpxFile, double secondsBetweenPositions)
        {
            this.secondsBetweenPositions = secondsBetweenPositions;
            this.gpxFile = gpxFile;
            // Steps is the last valid index, so a GPX file with N points runs points 0 to N-1.
            this.steps = GetPositionsInGpx(gpxFile) - 1;
        }

        public SimulatedGPSReceiver(IList<Coordinate> positions, double secondsBetweenPositions) {
            this.positions = positions;
            this.secondsBetweenPositions = secondsBetweenPositions;
            this.steps = positions.Count - 1;
        }
		 #endregion

		#region Open and Close
        /// <summary>
        /// Opens the GPS receiver so that it is available for receiving data.
        /// </summary>
        public override void Open() {
            if (!IsOpen) {
                Logger.Info("GPSReceiver: Opening.");

                // Existence, open state and connection are set before the thread starts, so the
                // first simulated reading is never skipped by the IsConnected check.
                GPSExists = true;
                IsOpen = true;
                IsConnected = true;
                
                Logger.Debug("GPSReceiver: Opened.");
                Logger.LogObject(LogSeverity.Info,
                                 String.Format("GPSReceiver: GPS {0}connected.", (IsConnected ? "" : "not ")));

                Thread SimulationThread = new Thread(this.SimulationThread);
                SimulationThread.Name = "GPSReceiver.SimulationThread";
                SimulationThread.IsBackground = true;
                simulationThread = SimulationThread;
                SimulationThread.Start();
            }
        }

        /// <summary>
        /// Closes the GPS receiver so that it is no longer available for receiving data.
        /// </summary>
        public override void Close() {
            if (IsOpen) {
                Logger.Info("GPSReceiver: Closing.");

                // The simulation thread ends at its next step once it is no longer the current one.
                simulationThread = null;
                IsConnected = false;
                IsOpen = false;

                Logger.Debug("GPSReceiver: Closed.");
            }
        }
		#endregion
        #region Private members

        private void SimulationThread() {
            Coordinate prevPosition = null;
            for (; ; ) {
                int gpxTrack = 0, gpxSegment = 0, prevGpxPosition = 0;

                // The loop includes steps, so a line or circle repeats its start or end point. For
                // a circle, i = steps lands on the same point as i = 0.
                for (int i = 0; i <= steps; i++) {
                    if (simulationThread != Thread.CurrentThread)
                        return;
                    if (IsConnected) {
                        Coordinate newPosition = null;
                        double? heading = null;

                        if (gpxFile != null)
                        {
                            trksegType currentGpxSegment = gpxFile.trk[gpxTrack].trkseg[gpxSegment];
                            // Once i runs past the current segment, the points used so far become
                            // the offset, and the next segment or track is chosen.
                            if (i - prevGpxPosition > currentGpxSegment.trkpt.Count() - 1)
                            {
                                prevGpxPosition = i;
                                if (gpxSegment + 1 < gpxFile.trk[gpxTrack].trkseg.Count())
                                    gpxSegment++;
                                else
                                {
                                    gpxTrack++;
                                    gpxSegment = 0;
                                }
                            }

                            currentGpxSegment = gpxFile.trk[gpxTrack].trkseg[gpxSegment];
                            wptType gpxPosition = currentGpxSegment.trkpt[i - prevGpxPosition];
                            double lat = (double) gpxPosition.lat;
                            double lon = (double) gpxPosition.lon;
                            newPosition = new Coordinate(lat, lon, RefsysType.WGS84);
                        }
                        else if (positions != null) {
                            newPosition = positions[i];
                        }
                        else if (radiusDegrees.HasValue) {
                            newPosition = new Coordinate(
                                startPosition.NS + radiusDegrees.Value * Math.Cos (2.0 * Math.PI * i / (double)steps),
                                startPosition.EW + radiusDegrees.Value * Math.Sin (2.0 * Math.PI * i / (double)steps),
                                startPosition.Refsys);
                        }
                        else {
                            newPosition = new Coordinate(
                                startPosition.NS + (endPosition.NS - startPosition.NS) * i / (double)steps,
                                startPosition.EW + (endPosition.EW - startPosition.EW) * i / (double)steps,
                                startPosition.Refsys);                            
                        }

                        // Calculate heading
                        if (prevPosition != null) {
                            // AngleTo from the previous point is turned by 180 and wrapped into
                            // the range 0 to 360.
                            heading = prevPosition.AngleTo(newPosition) - 180;
                            if (heading < 0)
                                heading += 360;
                        }


                        GPSReading gpsReading = new GPSReading(newPosition, GPSReading.GPSFixQuality.GPSFix,
                            DateTime.UtcNow, heading, (prevPosition != null ? prevPosition.SimpleDistanceTo(newPosition) / secondsBetweenPositions * 3.6 : (double?)null), null);
                        NotifyGPSDataReceived(gpsReading);

                        prevPosition = newPosition;
                    }

                    // The sleep also happens while disconnected, so the step index keeps advancing
                    // during a disconnection.
                    Thread.Sleep ((int)(secondsBetweenPositions * 1000.0));
                }
            }
        }

        private int GetPositionsInGpx(gpxType gpx)
        {
            int ret = 0;
            foreach (trkType track in gpx.trk)
                foreach (trksegType segment in track.trkseg)
                    foreach (wptType position in segment.trkpt)
                        ret++;

            return ret;
        }
        #endregion
    }
}
