using System;

using Android.App;
using Android.OS;
using Android.Widget;
using Android.Views;
using Android.Content;
using Android.Provider;
using Android.Graphics;
using Android.Net;
using Java.IO;


namespace PelmeRia.GUI
{
    /// <summary>
    /// Notice screen that only has to be accepted; accepting closes it.
    /// </summary>
    [Activity(Label = "ActivityVido")]
    public class ActivityVido: ActivityBase
    {
        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            // Enable the home button
            SupportActionBar!.SetDisplayShowHomeEnabled(true);
            // Set our view from the layout resource
            SetContentView(Resource.Layout.activity_vido);

            Title = "Vido";

            Button acceptVido = FindViewById<Button>(Resource.Id.btn_acceptVido)!;
            acceptVido.Click += AcceptVido_Click;
        }

       
        private void AcceptVido_Click(object? sender, EventArgs e)
        {
            // Accepting stores nothing, it only closes the screen.
            Finish(); // Close this view and go back to previous view
        }
    }
}
