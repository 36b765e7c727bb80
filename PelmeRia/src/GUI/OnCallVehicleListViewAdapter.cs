/*
 * Shows each stored vehicle as a row with its registration number, name and a delete button.
 * Deleting removes the vehicle from Session.VehicleRepository. When the adapter belongs to an
 * ActivateOnCallActivity, that activity then reloads, which replaces this adapter.
 */
using PelmeRia.General;
using Android.Content;
using Android.Views;
using Android.Widget;
using System;
using PelmeRia.Data;

namespace PelmeRia.GUI
{
  public class OnCallVehicleListViewAdapter : ArrayAdapter<Vehicle>
  {
    Context parentContext;

    public OnCallVehicleListViewAdapter( Context context, Vehicle[] vehicles ) : base( context, Resource.Layout.OnCallVehicleListItem, vehicles )
    {
      parentContext = context;
    }    

    public override View GetView( int position, View convertView, ViewGroup parent )
    {
      LayoutInflater inflater = ( LayoutInflater )Context.GetSystemService( Context.LayoutInflaterService );

      View listRow = convertView;
      if ( listRow == null )
      {
        listRow = inflater.Inflate( Resource.Layout.OnCallVehicleListItem, parent, false );
      }


      Vehicle vehicle = GetItem( position );
      listRow.FindViewById<TextView>( Resource.Id.vehicle_reg_nr ).Text = vehicle.RegNr;
      listRow.FindViewById<TextView>( Resource.Id.vehicle_name ).Text = vehicle.Name;
      ImageButton imbDelete = listRow.FindViewById<ImageButton>( Resource.Id.imbDelete );
      // The row position goes in the button's Tag so the shared click handler knows which vehicle
      // to delete. It is written on every GetView call because a recycled row can show another
      // position.
      imbDelete.Tag = position;
      // A recycled row already has the handler; removing it first keeps one per button.
      imbDelete.Click -= ImbDelete_Click;
      imbDelete.Click += ImbDelete_Click;
      return listRow;
    }

    private void ImbDelete_Click ( object sender, EventArgs e )
    {
      int index;
      // The Tag holds a boxed int turned into text. If TryParse fails, index stays 0.
      int.TryParse( ( ( ImageButton )sender ).Tag.ToString(), out index );

      Vehicle vehicle = GetItem( index );
      
      Session.VehicleRepository.DeleteVehicle( vehicle.RegNr );

      // Refresh this list.
      ActivateOnCallActivity parentActivity = parentContext as ActivateOnCallActivity;
      // Under any other context, the repository still loses the vehicle but the list is not
      // refreshed.
      if ( parentActivity != null )
        parentActivity.LoadVehicleList();
    }
  }
}
