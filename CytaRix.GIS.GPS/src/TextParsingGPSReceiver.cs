using System;
using System.Collections.Generic;
using System.Threading;
using CytaRix.Logging;

namespace CytaRix.GIS.GPS {

	/// <summary>
	/// Turns raw text from a communicator into readings on a background thread; the first parser
	/// that returns a non-null reading wins, so parser order sets priority.
	/// </summary>
	public class TextParsingGPSReceiver : GPSReceiver, IGPSCommunicatorListener {

		private List<string> lstReceivedDataQueue;
		private Thread threadProcessReceivedData;

		private List<IGPSParser> lstParsers;

		protected IGPSCommunicator GPSCommunicator { get; private set; }
		protected ManualResetEvent CloseEvent { get; private set; }

		/// <summary>
		/// A null communicator is allowed: Open then reports connected and only EnqueueExternalData
		/// feeds the queue.
		/// </summary>
		public TextParsingGPSReceiver(IGPSCommunicator gpsCommunicator, params IGPSParser[] parsers) {
			GPSCommunicator = gpsCommunicator;
			lstReceivedDataQueue = new List<string>();
			CloseEvent = new ManualResetEvent(false);

			lstParsers = new List<IGPSParser>();
			if (parsers != null) {
				lstParsers.AddRange(parsers);
			}

			if (this.GPSCommunicator != null) {
				// The communicator is bound once here; the listener is not meant to change
				// afterwards.
				this.GPSCommunicator.SetListener(this);
			}
		}

		public void AddParser(IGPSParser gpsParser) {
			// A new list is swapped in, so a parse running on the background thread keeps its own.
			lstParsers = new List<IGPSParser>(lstParsers) { gpsParser };
		}

		public override void Open() {
			if (!IsOpen) {
				Logger.Info("GPSReceiver: Opening.");

				// Start background thread to process received data.
				CloseEvent.Reset();
				// The thread starts before the communicator opens so data arriving during Open is
				// already drained.
				threadProcessReceivedData = new Thread(ProcessReceivedDataThread);
				threadProcessReceivedData.Name = "TextBasedGPSReceiver.ProcessReceivedDataThread";
				threadProcessReceivedData.IsBackground = true;
				threadProcessReceivedData.Start();

				// Open GPSCommunicator.
				IsOpen = true;
				// IsOpen is set first so a connection-state callback during Open is not masked to
				// false.
				IsConnected = GPSCommunicator == null ? true : GPSCommunicator.Open();

				Logger.Debug("GPSReceiver: Opened.");
				Logger.LogObject(LogSeverity.Info, string.Format("GPSReceiver: GPS {0}connected.", IsConnected ? "" : "not "));
			}
		}

		public override void Close() {
			if (IsOpen) {
				Logger.Info("GPSReceiver: Closing.");

				// Stop background thread.
				CloseEvent.Set();
				// The thread checks CloseEvent at most every 250 ms, so the join normally ends
				// quickly; after 20 s it is aborted.
				if (!threadProcessReceivedData.Join(20000)) { // Max 20 seconds.
					threadProcessReceivedData.Abort();
					threadProcessReceivedData = null;
				}

				// Close communicator.
				IsConnected = false;
				if (GPSCommunicator != null) {
					GPSCommunicator.Close();
				}

				IsOpen = false;
				Logger.Debug("GPSReceiver: Closed.");
			}
		}

		#region IGPSCommunicatorListener implementation
		/// <summary>
		/// Data received from GPSCommunicator.
		/// Raw data is appended to a queue. Is processed in a background thread.
		/// </summary>
		public void GPSCommunicator_DataReceived(string strData) {
			// Runs on the communicator's thread; it only queues, so parsing never blocks the
			// communicator.
			EnqueueReceivedData(strData);
		}

		/// <summary>
		/// GPSCommunicator changed connection state.
		/// </summary>
		public void GPSCommunicator_GPSConnectionStateChanged(bool bOpen) {
			// A connection report while closed never marks the receiver connected.
			IsConnected = IsOpen && bOpen;
		}
		#endregion

		/// <summary>
		/// Lets callers inject text that bypasses the communicator; it is processed like received
		/// data.
		/// </summary>
		public void EnqueueExternalData(string data) {
			lock (lstReceivedDataQueue) {
				lstReceivedDataQueue.Add(data);
			}
		}

		private void EnqueueReceivedData(string strData) {
			lock (lstReceivedDataQueue) {
				lstReceivedDataQueue.Add(strData);
			}
		}

		private List<string> DequeueAllReceivedData() {
			lock (lstReceivedDataQueue) {
				// Copies and clears under one lock so nothing added between the two steps is lost.
				List<string> lst = new List<string>(lstReceivedDataQueue);
				lstReceivedDataQueue.Clear();
				return lst;
			}
		}

		/// <summary>
		/// Thread continously checks receive queue and processes received raw data.
		/// </summary>
		private void ProcessReceivedDataThread() {
			// Data is processed in batches every 250 ms; items still queued when close is
			// signalled are not processed.
			while (true) {

				// Check close?
				if (CloseEvent.WaitOne(250, false)) { //.250 sec.
					break;
				}

				// Process all received data.
				List<string> lstReceivedDataToProcess = DequeueAllReceivedData();
				foreach (string strData in lstReceivedDataToProcess) {
					try {
						ProcessReceivedData(strData);
					} catch (Exception e) {
						// One failing item is logged and skipped so the thread keeps running.
						Logger.LogException(LogSeverity.Error,
						                    "TextBasedGPSReceiver: Exception while processing received data. (Ignored.)",
						                    e);
					}
				}
			}
		}

		/// <summary>
		/// Overrule this method to process raw received string data
		/// in terms of the GPSReceiver.
		/// Should parse nmea, gpx data etc.
		/// This method also gets called for unparseable data
		/// (@see UnparseableGPSDataReceived()).
		/// </summary>
		/// <param name="strData">Str data.</param>
		protected virtual void ProcessReceivedData(string strData) {
			GPSReading gpsReading = ParseGPSData(strData);
			if (gpsReading != null) {
				NotifyGPSDataReceived(gpsReading);
			} else {
				UnparseableGPSDataReceived(strData);
			}
		}

		/// <summary>
		/// Goes through all known parsers until one of them returns a valid GPSReading.
		/// </summary>
		/// <param name="strData">Str data.</param>
		/// <returns></returns>
		private GPSReading ParseGPSData(string strData) {
			// Try all known parsers.
			foreach (IGPSParser gpsParser in lstParsers) {
				// A parser that throws ends the loop for this item; the exception is caught and
				// logged by the thread.
				GPSReading gpsReading = gpsParser.Parse(strData);
				if (gpsReading != null) {
					return gpsReading;
				}
			}
			return null;
		}

		/// <summary>
		/// Gets called for all unparseable GPS data strings.
		/// Overrule to detect NMEA sentences of interest.
		/// Example:
		/// if(strData.StartsWith("$PTNL")) {
		///    // parse PTNL.
		/// } else {
		///    base.UnparseableGPSDataReceived(strData);
		/// }
		/// </summary>
		/// <param name="strData">Str data.</param>
		protected virtual void UnparseableGPSDataReceived(string strData) {
		}

	}
}
