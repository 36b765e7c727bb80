using Android.App;
using Android.OS;
using PelmeRia.General;
using Android.Views;
using Android.Widget;
using System.Threading;
using PelmeRia.Data;
using System;

namespace PelmeRia.GUI
{
  /// <summary>
  /// Dialog that looks up a vehicle by registration number on a background thread. A found vehicle
  /// goes to the caller's handler and the dialog closes.
  /// </summary>
  public class SearchVehicleRegNrDialogFragment : DialogFragment
  {
    EditText regNrField;
    ProgressBar searchProgress;
    TextView errorText;
    Button searchButton;

    public delegate void VehicleFoundEventHandler ( Vehicle vehicle );
    private VehicleFoundEventHandler vehicleFoundHandler;
   
    public SearchVehicleRegNrDialogFragment ( VehicleFoundEventHandler vehicleFoundHandler )
    {
      this.vehicleFoundHandler = vehicleFoundHandler;
    }

    public static void Show ( Activity activity, VehicleFoundEventHandler vehicleFoundHandler )
    {
      SearchVehicleRegNrDialogFragment dialog = new SearchVehicleRegNrDialogFragment( vehicleFoundHandler );
      // RetainInstance keeps this fragment across configuration changes such as rotation, and with
      // it the handler passed to the constructor.
      dialog.RetainInstance = true;

      dialog.Show( activity.FragmentManager, "SearchVehicleRegNrDialog" );
    }

    public override void OnCreate( Bundle savedInstanceState )
    {
      base.OnCreate ( savedInstanceState );
    }

    public override Dialog OnCreateDialog( Bundle savedInstanceState )
    {
      AlertDialog.Builder builder = new AlertDialog.Builder( Activity );

      View dialogView = Activity.LayoutInflater.Inflate( Resource.Layout.SearchVehicleRegNrLayout, null );
      builder.SetView( dialogView );

      builder.SetNegativeButton( Resource.String.btnCancel, delegate { return; } );
      builder.SetTitle( Resource.String.lblEnterRegNr );

      // Get references to the different gui components.
      regNrField = dialogView.FindViewById<EditText>( Resource.Id.search_vehicle_regnr_field );
      searchProgress = dialogView.FindViewById<ProgressBar>( Resource.Id.search_progress );
      errorText = dialogView.FindViewById<TextView>( Resource.Id.error_txt );
      searchButton = dialogView.FindViewById<Button>( Resource.Id.btnSearch );

      // The search uses a button inside the layout, not a dialog button. This way the dialog stays
      // open while the search runs and after a failed search.
      searchButton.Click += searchButton_Click;      

      // Hide the progress bar and error text.
      searchProgress.Visibility = ViewStates.Invisible;
      errorText.Visibility = ViewStates.Invisible;

      // Return the dialog.
      return builder.Create();
    }

    private void searchButton_Click ( object sender, System.EventArgs e )
    {
      // Display progress bar, hide error text and disable the regnr field.
      searchProgress.Visibility = ViewStates.Visible;
      errorText.Visibility = ViewStates.Invisible;
      // The field and the button stay locked while the request is in flight and are re-enabled
      // only on failure.
      regNrField.Enabled = false;
      searchButton.Enabled = false;

      // Start the search in a background thread.
      Thread searchThread = new Thread( new ThreadStart( SearchThread ) );
      searchThread.Start();
    }

    private void SearchThread()
    {
      // Use the reg nr in the regNrField to fetch the vehicle with all information.
      Vehicle vehicle = Session.CalloutServiceClient.GetVehicleByRegNr( regNrField.Text, Session.Driver.DriverId );

      // Notify the GUI thread about the search completion, unless the dialog has been closed meanwhile.
      Activity?.RunOnUiThread( () =>
      {
        searchProgress.Visibility = ViewStates.Invisible;
        
        if ( vehicle != null )
        {
          if ( vehicleFoundHandler != null )
            vehicleFoundHandler( vehicle );
          
          // The dialog closes only on success. With no handler set, the vehicle is dropped but the
          // dialog still closes.
          Dismiss();
        }
        else
        {
          // Show error a little label informing about unable to connect to the server.
          errorText.Visibility = ViewStates.Visible;

          // Enable user to edit the reg nr to search on again if desired.
          regNrField.Enabled = true;
          searchButton.Enabled = true;
        }
      } );
    }
  }
}
