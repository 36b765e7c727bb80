namespace CytaRix.GIS.GPS {
	
	/// <summary>
	/// A helper class that handles the communication with a GPS device.
	/// Communicator and listener are tied together.
	/// Therefore changing the listener is not supported.
	/// </summary>
	public interface IGPSCommunicator {
		/// <summary>
		/// Called once by the owner; replacing the listener later is not supported.
		/// </summary>
		void SetListener(IGPSCommunicatorListener listener);

		/// <summary>
		/// Opens the GPSCommunicator. Communication is received in background thread.
		/// </summary>
		/// <returns>true if opening was successful (device is connected).</returns>
		bool Open();

		/// <summary>
		/// Closes the GPSCommunicator. This also stops the background thread.
		/// </summary>
		void Close();

		/// <summary>
		/// Sends data to the connected device like c-maps xml or cgn data.
		/// </summary>
		bool SendData(string strData);
	}

	/// <summary>
	/// Interface for GPSCommunicator class to coummunicate with it's owner (e.g. GPSReceiver class).
	/// </summary>
	public interface IGPSCommunicatorListener {
		/// <summary>
		/// Data string received.
		/// 
		/// !! Do not call directly from background thread. !!
		/// !! The listener may need to dispatch to other thread. !!
		/// </summary>
		/// <param name="strData">Str data.</param>
		void GPSCommunicator_DataReceived(string strData);

		/// <summary>
		/// The communicator has connection to the receiver (bOpen==true,
		/// e.g. c-maps) or not (bOpen==false).
		/// </summary>
		/// <param name="bOpen">If set to <c>true</c> connection established.</param>
		void GPSCommunicator_GPSConnectionStateChanged(bool bOpen);
	}
}
