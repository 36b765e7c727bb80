/*
 * Passes only GSM signal-strength readings from Android telephony on to subscribers of
 * SignalStrengthChanged.
 */
using Android.Telephony;

namespace FenreTor.Apps.PlatformHandler
{
    /// <summary>
    /// Meldet Änderungen der Signalstärke, sofern es sich um ein GSM-Signal handelt.
    /// </summary>
    public class GsmSignalStrengthListener : PhoneStateListener
    {
        public delegate void SignalStrengthChangedDelegate(SignalStrength strength);

        public event SignalStrengthChangedDelegate? SignalStrengthChanged;

        public override void OnSignalStrengthsChanged(SignalStrength newSignalStrength)
        {
            // Non-GSM readings, and readings that arrive while nobody is subscribed, are dropped
            // rather than kept.
            if (newSignalStrength.IsGsm == true &&
                SignalStrengthChanged != null)
            {
                SignalStrengthChanged.Invoke(newSignalStrength);
            }
        }
    }
}
