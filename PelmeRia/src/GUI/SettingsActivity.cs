/*
 * Hosts SettingsFragment as the preferences screen and handles its logout request. OnCreate places
 * the fragment in settings_content and subscribes to its LogoutClick event. The handler asks for
 * confirmation, and on the positive answer calls Session.DriverLogout and closes the activity. The
 * home button also closes it.
 */
using Android.App;
using Android.OS;
using Android.Views;
using PelmeRia.General;
using FenreTor.Apps.PlatformHandler;
using System.Linq;

namespace PelmeRia.GUI
{
  [Activity]
  class SettingsActivity : ActivityBase
  {
    SettingsFragment settingsFragment;    

    protected override void OnCreate( Bundle bundle )
    {
      base.OnCreate( bundle );

      // Set our view from the "settings" layout resource.
      SetContentView( Resource.Layout.settings );

      // Change the title.
      Title = GetString( Resource.String.preferences );

      // Show back button.
      SupportActionBar.SetDisplayHomeAsUpEnabled( true );
      SupportActionBar.SetHomeButtonEnabled( true );

      settingsFragment = new SettingsFragment();
      // LogoutClick fires only if the fragment enabled its logout item, which it does only when
      // the driver was validated at creation.
      settingsFragment.LogoutClick += settingsFragment_LogoutClick;
      FragmentManager.BeginTransaction().Replace( Resource.Id.settings_content, settingsFragment ).Commit();
     
    }

    private void settingsFragment_LogoutClick ( object sender, System.EventArgs e )
    {
      string message = GetString ( Resource.String.pref_logout_message );
      // The positive button reuses pref_logout_title as its label. Any response other than
      // POSITIVE leaves the session as it is.
      PelmeRia.General.Session.PlatformHandler.ShowMessageNonBlocking
                                                    ( this.GetString(Resource.String.pref_logout_title), message,
                                                       this.Resources.GetString( Resource.String.pref_logout_title ),
                                                       this.Resources.GetString( Resource.String.btnCancel ),
                                                       null, true, eDialogIcons.QUESTION, ( resp ) =>
                                                                {
                                                                  if ( resp == eDialogResponse.POSITIVE )
                                                                  {
                                                                    Session.DriverLogout();
                                                                    Finish();
                                                                  }
                                                                } );

    }

    public override bool OnOptionsItemSelected( IMenuItem item )
    {
      // Home is the back arrow enabled in OnCreate and closes the screen. Every other item goes to
      // the base class.
      if ( ( Android.Resource.Id.Home == item.ItemId ) )
      {
        Finish();
        return true;
      }

      return base.OnOptionsItemSelected( item );
    }
  }
}
