/*
 * Lets the driver choose a stored vehicle to go on call with, and keeps that list of vehicles up
 * to date. OnCreate fills the list from Session.VehicleRepository through LoadVehicleList, and the
 * adapter's delete buttons call LoadVehicleList again to refresh it. Tapping a row asks for
 * confirmation, then calls Session.PutDriverOnCall and closes the activity if it succeeds. If it
 * fails but the vehicle exists, a second question offers to retry with the third argument true.
 * The add menu item opens SearchVehicleRegNrDialogFragment, and each vehicle it finds is stored
 * and shown at the top.
 */
using Android.App;
using Android.OS;
using Android.Views;
using PelmeRia.General;
using FenreTor.Apps.PlatformHandler;
using System.Collections.Generic;
using System.Linq;
using Android.Widget;
using System.Threading;

namespace PelmeRia.GUI
{
  [Activity]
  public class ActivateOnCallActivity : ActivityBase
  {
    /// <summary>
    /// Item id of the add entry, created in OnCreateOptionsMenu and matched in
    /// OnOptionsItemSelected.
    /// </summary>
    const int MENU_ITEM_ADD = 0;
    ListView listViewOnCallVehicles;
    /// <summary>
    /// Rows follow this list's order, so a clicked row position indexes it directly. The adapter is
    /// rebuilt every time the list is replaced or changed.
    /// </summary>
    List<PelmeRia.Data.Vehicle> vehiclesOnCall;

    protected override void OnCreate ( Bundle bundle )
    {
      base.OnCreate ( bundle );

      // Set our view from the "ActivateOnCall" layout resource.
      SetContentView ( Resource.Layout.ActivateOnCall );

      // Change the title.
      Title = GetString ( Resource.String.lblPutOnCall );

      // Show back button.
      SupportActionBar.SetDisplayHomeAsUpEnabled ( true );
      SupportActionBar.SetHomeButtonEnabled ( true );

      // Setup vehicle list view and event handler.
      listViewOnCallVehicles = FindViewById<ListView> ( Resource.Id.on_call_vehicle_list );
      listViewOnCallVehicles.ItemClick += ListViewOnCallVehicles_ItemClick;

      // Populate the list view with all previously added vehicles.
      LoadVehicleList();
    }

    private void ListViewOnCallVehicles_ItemClick ( object sender, AdapterView.ItemClickEventArgs e )
    {
      // Show confirmation dialog with the clicked vehicle as information.
      PelmeRia.Data.Vehicle vehicle = vehiclesOnCall[e.Position];
      // The message resource is a format string whose placeholder receives vehicle.ToString().
      string message = string.Format ( Resources.GetString ( Resource.String.lblYouAreLoggingInOnVehicleMessage ), vehicle.ToString() );

      // Only the POSITIVE response acts in the callback; any other response leaves the driver off
      // call.
      PelmeRia.General.Session.PlatformHandler.ShowMessageNonBlocking ( Resources.GetString ( Resource.String.lblYouAreLoggingInOnVehicle ), message, Resources.GetString ( Resource.String.btnYes ), Resources.GetString ( Resource.String.btnNo ), null, true, eDialogIcons.INFO, ( res ) =>
        {
          // Yes button clicked.
          if ( res == eDialogResponse.POSITIVE )
          {
            bool vehicleExists;
            // The first attempt passes false as the third argument. On failure, vehicleExists
            // picks the branch: true leads to the retry question, false to the could-not-find
            // message.
            if ( Session.PutDriverOnCall ( vehicle.RegNr, out vehicleExists, false ) )
              Finish();
            else if ( vehicleExists )
            {
               // If the vehicle's VehicleId was needed, but not found, allow logging in with a null VehicleId. 
              new Thread( new ThreadStart( delegate
               {
                  // This second question is raised from a new thread started inside the first
                  // dialog's callback. Its own callback makes the retry.
                  PelmeRia.General.Session.PlatformHandler.ShowMessageNonBlocking( string.Empty, this.Resources.GetString( Resource.String.TestVehicleNotFoundAsk ),
                                                                                       this.Resources.GetString( Resource.String.btnYes ), this.Resources.GetString( Resource.String.btnNo ), null, false, eDialogIcons.QUESTION, response =>
                                                                                    {
                                                                                      // Log in anyway!
                                                                                      if ( response == eDialogResponse.POSITIVE )
                                                                                      {
                                                                                        bool exists;
                                                                                        // The retry passes true. If it also fails, the
                                                                                        // driver sees the same could-not-find message as
                                                                                        // when the vehicle does not exist.
                                                                                        if ( Session.PutDriverOnCall( vehicle.RegNr, out exists, true ) )
                                                                                          Finish();
                                                                                        else
                                                                                          PelmeRia.General.Session.PlatformHandler.ShowQuickMessageNonBlocking( Strings.CouldNotFindVehicle + "\n" + Strings.CheckConnection );
                                                                                      }  
                                                                                    } );
               } ) ).Start();
            }
            else
              PelmeRia.General.Session.PlatformHandler.ShowQuickMessageNonBlocking( Strings.CouldNotFindVehicle + "\n" + Strings.CheckConnection );
          }
        } );
    }

    /// <summary>
    /// Public because OnCallVehicleListViewAdapter calls it after deleting a vehicle. It replaces
    /// vehiclesOnCall with a fresh repository list and builds a new adapter over it.
    /// </summary>
    public void LoadVehicleList()
    {
      // Populate the list view with all previously added vehicles.
      vehiclesOnCall = Session.VehicleRepository.GetAllVehicles();
      // The adapter gets an array copy, so later edits to vehiclesOnCall appear only when a new
      // adapter is set.
      listViewOnCallVehicles.Adapter = new OnCallVehicleListViewAdapter( this, vehiclesOnCall.ToArray() );
    }

    private void ButtonAddOnCallVehicle_Click ( object sender, System.EventArgs e )
    {
      SearchVehicleRegNrDialogFragment.Show( this, new SearchVehicleRegNrDialogFragment.VehicleFoundEventHandler( VehicleFoundEventHandler ) );
    }

    /// <summary>
    /// Called by the search dialog with the vehicle it found. The duplicate test uses exact string
    /// equality on RegNr, so "abc123" and "ABC123" count as different vehicles.
    /// </summary>
    private void VehicleFoundEventHandler ( PelmeRia.Data.Vehicle vehicle )
    {
      // Only add if not already added.
      if ( !vehiclesOnCall.Any( v => v.RegNr == vehicle.RegNr ) )
      {
        // Add and insert in list as first, since new items always can be found at the top. A
        // vehicle the repository did not store is not shown.
        if ( !Session.VehicleRepository.AddVehicle( vehicle ) )
          return;
        vehiclesOnCall.Insert ( 0, vehicle );
        // Inserting at 0 shifts every older row down by one. Rebuilding the adapter keeps row
        // positions matching vehiclesOnCall for the item click handler.
        listViewOnCallVehicles.Adapter = new OnCallVehicleListViewAdapter( this, vehiclesOnCall.ToArray() );
      }
    }

    public override bool OnCreateOptionsMenu ( IMenu menu )
    {
      base.OnCreateOptionsMenu ( menu );

      // Add.
      menu.Add ( 0, MENU_ITEM_ADD, 0, Resource.String.add ).SetIcon ( Resource.Drawable.abc_ic_clear_mtrl_alpha ).SetShowAsAction ( ShowAsAction.Always ); ;
      
      // Returning true makes the menu with the add item visible.
      return true;
    }

    public override bool OnOptionsItemSelected ( IMenuItem item )
    {
      // Home is the back arrow enabled in OnCreate and simply closes the activity. Unknown items
      // go to the base class.
      switch ( item.ItemId )
      {
        case MENU_ITEM_ADD:
          SearchVehicleRegNrDialogFragment.Show( this, new SearchVehicleRegNrDialogFragment.VehicleFoundEventHandler( VehicleFoundEventHandler ) );
          return true;
        case Android.Resource.Id.Home:
          Finish();
          return true;
        default:
          return base.OnOptionsItemSelected ( item );
      }
    }    
  }
}
