/*
 * Holds the views of one queued-assignment row in a RecyclerView so they are looked up only once.
 * It forwards taps on the row background to a listener together with the row's position.
 */
using System;
using Android.App;
using Android.Content;
using Android.Graphics;
using Android.OS;
using Android.Views;
using Android.Widget;
using AndroidX.RecyclerView.Widget;

namespace PelmeRia.GUI
{
  public class QueuedAssignmentViewHolder : RecyclerView.ViewHolder
  {
    public LinearLayout Background { get; set; }
    public Button ActivateAssignment { get; set; }
    public TextView Route { get; set; }
    public TextView Time { get; set; }
    public TextView Status { get; set; }
    public TextView Action { get; set; }

    public QueuedAssignmentViewHolder( View itemView, Action<int> listener ) : base( itemView )
    {
      Background = itemView.FindViewById<LinearLayout>( Resource.Id.llSearchResult );
      // AdapterPosition is read when the click happens, not when the holder is built. The listener
      // therefore gets the row's current position even after items move or the holder is reused.
      Background.Click += ( sender, e ) => listener( base.AdapterPosition );
      ActivateAssignment = itemView.FindViewById<Button>( Resource.Id.btnSearchResultCount );
      Route = itemView.FindViewById<TextView>( Resource.Id.tvRoute );
      Time = itemView.FindViewById<TextView>( Resource.Id.tvTime );
      Status = itemView.FindViewById<TextView>( Resource.Id.tvStatus );
      Action = itemView.FindViewById<TextView>( Resource.Id.tvAction );
    }
  }
}
