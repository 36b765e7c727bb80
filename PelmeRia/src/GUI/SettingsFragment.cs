/*
 * Builds the preference screen from Resource.Xml.preferences and wires its items. The logout item
 * is enabled and shows the driver's name only when Session.DriverValidated holds, and its click is
 * passed to the host through LogoutClick. The ringtone picker is enabled only while the
 * default-ringtone checkbox is unchecked, and checking that box plays the bell sound once. Other
 * items open the log file or permissions screens or show the installed version name.
 */
using Android.Content.PM;
using Android.Media;
using Android.OS;
using Android.Preferences;
using PelmeRia.General;

namespace PelmeRia.GUI
{
  public class SettingsFragment : PreferenceFragment
  {
    public event System.EventHandler LogoutClick;

    public override void OnCreate( Bundle savedInstanceState )
    {
      base.OnCreate( savedInstanceState );
      AddPreferencesFromResource( Resource.Xml.preferences );

      Preference logoutButtonPref = FindPreference( "logoutButton" );
      // DriverValidated is read only once, here. The logout item does not change if the session
      // changes while the screen is open.
      if ( Session.DriverValidated )
      {
        logoutButtonPref.Enabled = true;
        string tmpSummary = Resources.GetString( Resource.String.pref_driverId );
        // pref_driverId is a format string whose placeholder receives the driver's name.
        tmpSummary = string.Format( tmpSummary, Session.Driver.DriverName );
        logoutButtonPref.Summary = tmpSummary;

        logoutButtonPref.PreferenceClick += logoutButton_PreferenceClick;
      }
      else
      {
        logoutButtonPref.Enabled = false;
      }

      Preference defaultRingtoneButtonPref = FindPreference( "useDefaultRingtone" );
      defaultRingtoneButtonPref.PreferenceClick += useDefaultRintoneCheckbox_PreferenceClick;
      Preference ringtoneButtonPref = FindPreference( "ringtone" );
      // Sets the starting state from the saved checkbox value;
      // useDefaultRintoneCheckbox_PreferenceClick keeps the two in step afterwards.
      ringtoneButtonPref.Enabled = !( ( TwoStatePreference )defaultRingtoneButtonPref ).Checked;

      Preference logFileButtonPref = FindPreference( "logFileButton" );
      logFileButtonPref.PreferenceClick += LogFileButton_PreferenceClick;

      FindPreference( "permissionsButton" ).PreferenceClick += delegate
                                                 {
                                                   Android.Content.Intent intent = new Android.Content.Intent();
                                                   intent.SetClass( Activity, typeof( ActivityPermissions ) );
                                                   StartActivity( intent );
                                                 };

      // Add the apps's version to the version field.
      Preference versionButtonPref = FindPreference( "versionButton" );
      // Flags 0 ask for basic package info only, which already includes VersionName.
      PackageInfo pInfo = Activity.PackageManager.GetPackageInfo( Android.App.Application.Context.ApplicationInfo.PackageName, 0 );
      versionButtonPref.Summary = pInfo.VersionName;
    }

    void LogFileButton_PreferenceClick (object sender, Preference.PreferenceClickEventArgs e)
    {
      Android.Content.Intent intent = new Android.Content.Intent();
      intent.SetClass ( this.Activity, typeof ( ActivityLogFile ) );
      StartActivity ( intent );
    }

    private void logoutButton_PreferenceClick ( object sender, Preference.PreferenceClickEventArgs e )
    {
      if ( LogoutClick != null )
        LogoutClick( this, null );

      // Marks the click as consumed, so the preference does no further default handling.
      e.Handled = true;
    }

    private void useDefaultRintoneCheckbox_PreferenceClick ( object sender, Preference.PreferenceClickEventArgs e )
    {
      TwoStatePreference preference = ( TwoStatePreference )sender;
      Preference ringtonePref = FindPreference( "ringtone" );
      // The checkbox toggles itself before PreferenceClick runs, so Checked is the state the user
      // just chose.
      ringtonePref.Enabled = !preference.Checked;

      if ( preference.Checked )
      {
        // MediaPlayer.Create returns a prepared player, so Start can be called right away.
        var player = MediaPlayer.Create ( this.Context, Resource.Raw.bell );
        player.Looping = false;
        // The player is released once the preview has played.
        player.Completion += delegate { player.Release(); };
        player.Start();                            
      }
    }
  }
}
