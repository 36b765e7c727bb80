/*
 * Runs the main assignments screen: a two-tab pager holding a new-assignment fragment and a
 * queued-assignment fragment, an on-call status bar, and an options menu for simulation, settings
 * and permissions. OnCreate builds the pager adapter and either creates both fragments or restores
 * them from the bundle, using the same keys that OnSaveInstanceState writes. The on-call bar is
 * redrawn from Session state by Session_OnCallVehicleUpdated, which only runs after
 * SetOnCallListener subscribes it and can delete stored assignments. The permissions icon is
 * recomputed on resume and when the menu is built, from notification, do-not-disturb, battery and
 * unused-app-restriction checks, and it finishes asynchronously. Tab badges show the
 * queued-assignment count read from Session.AssignmentRepository.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;
using Android.App;
using Android.Content;
using Android.Content.Res;
using Android.Gms.Common;
using Android.Graphics;
using Android.Media;
using Android.OS;
using Android.Util;
using Android.Views;
using Android.Widget;
using AndroidX.AppCompat.App;
using AndroidX.Core.Content;
using AndroidX.Fragment.App;
using AndroidX.ViewPager.Widget;
using CytaRix.Logging;
using Google.Android.Material.Tabs;
using PelmeRia.Data;
using PelmeRia.General;
using FenreTor.Apps;
using PlatformHandler = FenreTor.Apps.PlatformHandler;
using AndroidX.Core.Content.Pm;
using Android.Runtime;
using AlertDialog = AndroidX.AppCompat.App.AlertDialog;
using Fragment = AndroidX.Fragment.App.Fragment;
using FragmentManager = AndroidX.Fragment.App.FragmentManager;
using NotificationManager = PelmeRia.General.NotificationManager;
using ZalvenexWin.Droid;

namespace PelmeRia.GUI
{
	/// <summary>
	/// SingleTask means a launch that targets an existing instance arrives through OnNewIntent
	/// rather than creating a second activity. The listed configuration changes (keyboard,
	/// orientation, screen size) are handled in place, so rotation does not recreate the activity
	/// or rerun OnCreate.
	/// </summary>
	[Activity(Label = "@string/app_name", LaunchMode = Android.Content.PM.LaunchMode.SingleTask, Name = "com.vendor.pelmeria.AssignmentsActivity"
		, ConfigurationChanges = Android.Content.PM.ConfigChanges.Keyboard | Android.Content.PM.ConfigChanges.KeyboardHidden | Android.Content.PM.ConfigChanges.Orientation | Android.Content.PM.ConfigChanges.ScreenSize
	)]
	public class NewAssignmentsActivity : ActivityBase
	{
		/// <summary>
		/// Menu item ids that OnOptionsItemSelected switches on. Each item is also added in its own
		/// group, and group 1 (cancel simulation) is the only one that OnPrepareOptionsMenu enables
		/// or disables.
		/// </summary>
		public const int MENU_ITEM_SIMULATE = 1;
		public const int MENU_ITEM_CANCEL_SIMULATION = 2;
		public const int MENU_ITEM_PREFERENCES = 3;
		public const int MENU_ITEM_PERMISSIONS = 4;

		/// <summary>
		/// Labels inside the on-call bar. Both UpdateOnCallStatus and UpdateOnCallStatusOffline
		/// rewrite them.
		/// </summary>
		private TextView m_tvOnCallStatus;
		private TextView m_tvOnCallVehicle;

        /// <summary>
        /// The pager shows the two fragments that pagerAdapter holds, and tablayout is bound to it
        /// in OnCreate.
        /// </summary>
        private ViewPager pager;
        public AssignmentsTabPagerAdapter pagerAdapter;
		/// <summary>
		/// Set when a simulation is scheduled and cleared when it is cancelled.
		/// OnPrepareOptionsMenu reads it to decide whether the cancel item can be tapped.
		/// </summary>
		public bool HasSetSimulation { get; set; }
		public RelativeLayout LayoutOnCallStatus { get; private set; }
		public ProgressBar ProgressBarCallOutStatus { get; private set; }
		private TabLayout tablayout;

		/// <summary>
		/// Stays null until OnCreateOptionsMenu runs. UpdatePermissionsMenuItem does nothing while
		/// it is null, so a call from OnResume before the menu exists has no effect.
		/// </summary>
		IMenuItem menuItemPermissions;

		/// <summary>
		/// Any exception during setup is logged and then rethrown, so a failed start still crashes
		/// the activity rather than leaving it half built.
		/// </summary>
		protected override void OnCreate( Bundle bundle )
		{
			base.OnCreate( bundle );

            try
            {
				SupportActionBar.SetDisplayShowHomeEnabled( true );
				SupportActionBar.SetIcon( Resource.Drawable.Icon );

				SetContentView( Resource.Layout.ActivityNewAssignments );

				// The status bar is clickable. Its handler either offers to log out of on-call or
				// opens ActivateOnCallActivity.
				LayoutOnCallStatus = FindViewById<RelativeLayout>( Resource.Id.layoutOnCallStatus );
				LayoutOnCallStatus.Click += LayoutOnCallStatus_Click;

				m_tvOnCallStatus = (TextView)FindViewById( Resource.Id.tvOnCallStatus );
				m_tvOnCallVehicle = (TextView)FindViewById( Resource.Id.tvOnCallVehicle );

				ProgressBarCallOutStatus = FindViewById<ProgressBar>( Resource.Id.progressBarCallOutStatus );

				// Get our UI controls from the loaded layout
				tablayout = FindViewById<TabLayout>( Resource.Id.tabs );
				pager = FindViewById<ViewPager>( Resource.Id.viewpager );

				// Setup Adapter
				if ( pagerAdapter == null )
				{
					// On a restore, the fragment manager may already hold the fragments. They are
					// fetched by key so that no duplicate instances are created; a fresh instance
					// is made only when a key yields null.
					pagerAdapter = new AssignmentsTabPagerAdapter( SupportFragmentManager );

					if ( bundle == null )
					{
						pagerAdapter.NewAssignmentsFragment = new FragmentNewAssignment();
						pagerAdapter.QueuedAssignmentsFragment = new FragmentQueuedAssignments();
					}
					else
					{
						pagerAdapter.NewAssignmentsFragment = (FragmentNewAssignment)SupportFragmentManager.GetFragment( bundle, "FragmentNewAssignment" );

						if ( pagerAdapter.NewAssignmentsFragment == null )
						{
							pagerAdapter.NewAssignmentsFragment = new FragmentNewAssignment();
						}

						pagerAdapter.QueuedAssignmentsFragment = (FragmentQueuedAssignments)SupportFragmentManager.GetFragment( bundle, "FragmentQueuedAssignments" );

						if ( pagerAdapter.QueuedAssignmentsFragment == null )
						{
							pagerAdapter.QueuedAssignmentsFragment = new FragmentQueuedAssignments();
						}
					}
                }
				
				// The adapter must be assigned before SetupWithViewPager, because the tab layout
				// creates its tabs from the adapter's Count and page titles.
				pager.Adapter = pagerAdapter;
				pager.CurrentItem = TabPosition.Assignment;
                // A limit this far above the two pages keeps both fragments alive when the user
                // switches tabs, so neither is torn down and rebuilt.
                pager.OffscreenPageLimit = 99;

				// SetupWithViewPager recreates the tabs with default views. SetTabViews must
				// therefore run after it, or the custom badge views would be replaced.
				tablayout.SetupWithViewPager( pager );

				SetTabViews();

				// When the activity is launched from a notification, the fragment is told so
				// before the intent is handed to the notification manager. OnNewIntent repeats
				// this step for later launches.
				if ( Intent?.Extras != null )
				{
					( (FragmentNewAssignment)pagerAdapter.NewAssignmentsFragment ).StartedFromNotification = Intent.GetBooleanExtra( "from_notification", false );
					NotificationManager.Instance.HandleNotification( Intent, true );
				}
            }
			catch (Exception ex)
			{
				Session.Logger.LogException(LogSeverity.Error, "Could not start new assignments activity", ex);
				throw;
			}
		}

		protected override void OnStop()
		{
            base.OnStop();
		}

        protected override void OnResume()
		{
			base.OnResume();

			// Apps whose version code is below a fixed threshold trigger a background check that
			// may show a dialog pointing to the store.
			if ( PackageManager.GetPackageInfo( PackageName, 0 ).VersionCode < 50704200 )
				ShowGooglePlayMessage();

			UpdatePermissionsMenuItem();
		}

		/// <summary>
		/// Combines several system checks into one flag and then sets the menu icon: a green
		/// question mark if all pass, a yellow warning otherwise. The icon is only set inside the
		/// callback for unused-app restrictions, so it changes only after that asynchronous status
		/// arrives.
		/// </summary>
		private void UpdatePermissionsMenuItem()
		{
			/*
			 * Two conditions:
			 * 1. All options enabled
			 * 2. Some options not enabled
			 */
			if ( menuItemPermissions != null )
			{
				// --- Check if all options are enabled ---
				var allPermissionsOk = true;

				// Notifications
				if (Application.Context.GetSystemService(Context.NotificationService) is Android.App.NotificationManager notificationManager)
				{
					// Notifications count as allowed when they are enabled for the app and, on
					// Android O and later, when the named channel either does not exist yet or has
					// an importance other than None.
					var canSendNotification = true;

					// Can send notification in general
					if ( notificationManager.AreNotificationsEnabled() )
					{
						// Can send notification on specific channel
						if ( Android.OS.Build.VERSION.SdkInt >= Android.OS.BuildVersionCodes.O )
						{
							var channel = notificationManager.GetNotificationChannel( "ZalvenexNotificationChannel" );
							if ( channel == null ) // not found think it's okay
								canSendNotification = true;
							else
								canSendNotification = channel.Importance != NotificationImportance.None;
						}
					}
					else
						canSendNotification = false;

					// Uses a non-short-circuit AND. The result is the same as && for booleans, and
					// canSendNotification is still logged on the next line.
					allPermissionsOk = allPermissionsOk & canSendNotification;

					Session.LogInfo( $"Can send notifications: {canSendNotification}" );

					// Override DND ( Can turn off DND even if the user has manually enabled it to bypass )
					if ( Android.OS.Build.VERSION.SdkInt >= Android.OS.BuildVersionCodes.M )
					{
						// Policy access lets the app change do-not-disturb. On Android versions
						// before M this check is skipped and does not affect the result.
						allPermissionsOk = allPermissionsOk && notificationManager.IsNotificationPolicyAccessGranted;

						Session.LogInfo( $"Notification policy access granted: { notificationManager.IsNotificationPolicyAccessGranted }" );
					}

					// Notifications can bypass DND (a channel not created yet cannot)
					if ( Android.OS.Build.VERSION.SdkInt >= Android.OS.BuildVersionCodes.O )
					{
						// A missing channel gives null here, so canBypassDnd is false. Unlike the
						// importance check above, a channel that has not been created yet fails
						// this check.
						bool canBypassDnd = notificationManager.GetNotificationChannel( "ZalvenexNotificationChannel" )?.CanBypassDnd() == true;
						allPermissionsOk = allPermissionsOk && canBypassDnd;

						Session.LogInfo( $"Can bypass DND: { canBypassDnd }" );
					}
				}

				// Battery optimisation is checked against Session.ApplicationPackageName, not
				// PackageName. Below Android M it is skipped.
				if ( GetSystemService( Context.PowerService ) is PowerManager powerManager )
				{
					if ( Android.OS.Build.VERSION.SdkInt >= Android.OS.BuildVersionCodes.M )
					{
						allPermissionsOk = allPermissionsOk && powerManager.IsIgnoringBatteryOptimizations( Session.ApplicationPackageName );

						Session.LogInfo( $"Ignoring battery optimizations: {powerManager.IsIgnoringBatteryOptimizations( Session.ApplicationPackageName )}" );
					}
				}

				// App in 'unusedapprestrictions'
				var status = PackageManagerCompat.GetUnusedAppRestrictionsStatus( this );
				// The status is a future. The listener runs on the main executor and captures the
				// local allPermissionsOk, so the synchronous checks above must all finish before
				// the listener runs for their results to count.
				status.AddListener( new UnusedPermissionsListener( status, appRestrictionsStatus =>
				{
					// Only restrictions disabled (2) or not available (1) count as acceptable here,
					// which matches the value logged below. Any other status turns the permissions
					// icon into a warning.
					var appRestrictionsOk = appRestrictionsStatus == ActivityPermissions.UnusedAppRestrictionsDisabled
					|| appRestrictionsStatus == ActivityPermissions.UnusedAppRestrictionsFeatureNotAvailable;

					allPermissionsOk = allPermissionsOk && appRestrictionsOk;

					Session.LogInfo( $"Unused app restrictions status: { appRestrictionsStatus }, should be 1 or 2" );

					// The listener already runs on the main executor. RunOnUiThread then runs the
					// icon update directly, since the call is already on the UI thread.
					RunOnUiThread( () =>
					{
						if ( allPermissionsOk )
						{
							menuItemPermissions.SetIcon( Resource.Drawable.qmark );

							if ( Android.OS.Build.VERSION.SdkInt >= Android.OS.BuildVersionCodes.O )
								menuItemPermissions.SetIconTintList( ColorStateList.ValueOf( Android.Graphics.Color.Green ) );
						}
						else
						{
							menuItemPermissions.SetIcon( Resource.Drawable.warning );

							if ( Android.OS.Build.VERSION.SdkInt >= Android.OS.BuildVersionCodes.O )
								menuItemPermissions.SetIconTintList( ColorStateList.ValueOf( Android.Graphics.Color.Yellow ) );
						}
					} );

				} ), ContextCompat.GetMainExecutor( this ) );
            }
        }

		/// <summary>
		/// Removes the handler that SetOnCallListener adds, so Session stops calling into a
		/// destroyed activity.
		/// </summary>
		protected override void OnDestroy()
		{
			Session.OnCallVehicleUpdated -= Session_OnCallVehicleUpdated;

			base.OnDestroy();
		}

		/// <summary>
		/// OnCreate does not subscribe the handler. The on-call bar only reacts to vehicle updates
		/// once another part of the app calls this method.
		/// </summary>
		public void SetOnCallListener()
		{
			Session.OnCallVehicleUpdated += Session_OnCallVehicleUpdated;
		}

		/// <summary>
		/// Fragments are saved only when they are attached. Putting a fragment that has not been
		/// added into the bundle would fail, and OnCreate falls back to new instances when a key is
		/// absent.
		/// </summary>
		protected override void OnSaveInstanceState( Bundle outState )
		{
			base.OnSaveInstanceState( outState );

			if ( pagerAdapter?.NewAssignmentsFragment?.IsAdded == true )
				SupportFragmentManager.PutFragment( outState, "FragmentNewAssignment", pagerAdapter.NewAssignmentsFragment );
			if ( pagerAdapter?.QueuedAssignmentsFragment?.IsAdded == true )
				SupportFragmentManager.PutFragment( outState, "FragmentQueuedAssignments", pagerAdapter.QueuedAssignmentsFragment );
		}

		/// <summary>
		/// Because of SingleTask, later notification taps arrive here instead of OnCreate. The
		/// from_notification flag defaults to false when the extra is absent.
		/// </summary>
		protected override void OnNewIntent( Intent intent )
		{
			base.OnNewIntent( intent );

			( (FragmentNewAssignment)pagerAdapter.NewAssignmentsFragment ).StartedFromNotification = intent.GetBooleanExtra( "from_notification", false );

			NotificationManager.Instance.HandleNotification( intent, true );
		}

		/// <summary>
		/// The new-assignment fragment is told about focus changes before anything else happens.
		/// This method assumes OnCreate has already created pagerAdapter.
		/// </summary>
		public override void OnWindowFocusChanged(bool hasFocus)
		{
			base.OnWindowFocusChanged( hasFocus );

			( (FragmentNewAssignment)pagerAdapter.NewAssignmentsFragment ).HasFocus = hasFocus;

			if ( hasFocus )
			{
                // Cancel any assignment notifications
				var notificationManager = (Android.App.NotificationManager)GetSystemService( Context.NotificationService );
				// CancelAll removes every notification this app is showing, not only assignment
				// ones.
				notificationManager.CancelAll();
			}
		}

		/// <summary>
		/// The message is formatted with the vehicle even when the unvalidated branch returns early
		/// without using it.
		/// </summary>
		private void LayoutOnCallStatus_Click( object sender, EventArgs e )
		{
			/*
			 * If driver is not validated we do not want the user to login or logout.
			 * A message with should therefore be shown instead.
			 */
			if ( Session.DriverIsOnCall( out var vehicle ) )
			{
				// Not validated
				var message = string.Format(GetString(Resource.String.OnCallStatusMessage), vehicle.ToString() );

				// When the driver is on call but not validated, only a short check-connection
				// message appears and no dialog is shown.
				if ( !Session.DriverValidated )
				{
					Session.PlatformHandler.ShowQuickMessageNonBlocking( Strings.CheckConnection );
					return;
				}

				// Validated
				Session.PlatformHandler.ShowMessageNonBlocking( GetString( Resource.String.OnCallStatusHeader )
					, message
					, Resources.GetString( Resource.String.DialogButtonLogOut )
					, Resources.GetString( Resource.String.DialogButtonClose )
					, null, true, PlatformHandler.eDialogIcons.INFO, dialogResult =>
					{
						if ( dialogResult == PlatformHandler.eDialogResponse.POSITIVE)
						{
							// Validation is checked again when the dialog is answered, because it
							// may have changed while the dialog was open.
							if ( Session.DriverValidated )
							{
								Session.RemoveDriverOnCall();
							}
						}
					} );
			}
			else
			{
				// When the driver is not on call, tapping the bar opens the screen for activating
				// on-call.
				var intent = new Intent();
				intent.SetClass( this, typeof( ActivateOnCallActivity ) );
				StartActivity( intent );
			}
		}

		/// <summary>
		/// Runs on whatever thread Session raises the event from, so all UI work is marshalled to
		/// the UI thread. The progress bar is hidden and the status bar shown, since an update
		/// means the on-call state is now known.
		/// </summary>
		private void Session_OnCallVehicleUpdated( Vehicle vehicle, NotificationManager.OnCallDriverChange remoteUpdate, bool pollUpdate = false )
		{
			RunOnUiThread( () =>
			{
				LayoutOnCallStatus.Visibility = ViewStates.Visible;
				ProgressBarCallOutStatus.Visibility = ViewStates.Gone;
				UpdateOnCallStatus();

				// Stored assignments are wiped when a remote change arrives (another device took
				// the vehicle) or when a poll reports no vehicle. For example, pollUpdate true
				// with vehicle null deletes them, while pollUpdate true with a vehicle keeps them.
				if ( remoteUpdate != null || ( pollUpdate && vehicle == null ) )
				{
					// Delete any assignents to ensure no assignments that was served by mistake stays in the database.
					var queuedAssignments = Session.AssignmentRepository.GetQueuedAssignments();
					// The repository's delete takes a list of assignment ids. An empty queue
					// yields an empty list.
					Session.AssignmentRepository.Delete( queuedAssignments.Select( a => a.AssignmentId ).ToList() );

					// The current assignment is stored separately from the queue, so it is deleted
					// on its own.
					if ( Session.CurrentAssignment != null )
						Session.AssignmentRepository.Delete( new List<int> { Session.CurrentAssignment.AssignmentId } );
				}

				// The format string is given NewDriver for both of its placeholders.
				if ( remoteUpdate != null )
				{
					Session.PlatformHandler.ShowMessageNonBlocking( string.Empty, string.Format(Android.App.Application.Context.GetString(Resource.String.TakenFromAnotherDevice), remoteUpdate.NewDriver, remoteUpdate.NewDriver ), null, null, Android.App.Application.Context.GetString( Resource.String.ButtonOK ), true, PlatformHandler.eDialogIcons.ALERT, null );
				}
			} );
		}

		/// <summary>
		/// Positions are accepted only when they are below pager.ChildCount. Any other value is
		/// ignored silently.
		/// </summary>
		public void SetActiveTab( int position )
		{
            if (position >= 0 && position < pager.ChildCount)
                pager.CurrentItem = position;
		}

		/// <summary>
		/// Assumes pagerAdapter exists and that its queued fragment really is a
		/// FragmentQueuedAssignments. Otherwise the cast throws.
		/// </summary>
		public void InitializeQueueFragment()
		{
			((FragmentQueuedAssignments)pagerAdapter.QueuedAssignmentsFragment).InitializeFragment();
		}

		/// <summary>
		/// Called after on-call events. The background colour and labels follow
		/// Session.DriverIsOnCall, and the vehicle line is hidden when the driver is not on call.
		/// </summary>
		private void UpdateOnCallStatus()
		{
			RunOnUiThread( () =>
			{
				if ( Session.DriverIsOnCall( out var vehicle ) )
				{
					LayoutOnCallStatus.SetBackgroundColor( new Color( ContextCompat.GetColor( this, Resource.Color.onCallOnline ) ) );
					m_tvOnCallStatus.Text = GetString( Resource.String.TextOnCallOnline );

					m_tvOnCallVehicle.Text = $"{vehicle.ToString()}";
					m_tvOnCallVehicle.Visibility = ViewStates.Visible;
				}
				else
				{
					LayoutOnCallStatus.SetBackgroundColor( new Color( ContextCompat.GetColor( this, Resource.Color.onCallOffline ) ) );
					m_tvOnCallStatus.Text = GetString( Resource.String.TextOnCallOfflineDefault );

					m_tvOnCallVehicle.Text = string.Empty;
					m_tvOnCallVehicle.Visibility = ViewStates.Gone;
				}
			} );
		}

		/// <summary>
		/// Same layout rules as UpdateOnCallStatus, but the status text is Strings.OfflineVehicle
		/// in both branches. Only the colour and the vehicle line still reflect whether the driver
		/// is on call.
		/// </summary>
		public void UpdateOnCallStatusOffline()
		{
			RunOnUiThread( () =>
			{
				if ( Session.DriverIsOnCall( out var vehicle ) )
				{
					LayoutOnCallStatus.SetBackgroundColor( new Color( ContextCompat.GetColor( this, Resource.Color.onCallOnline ) ) );
					m_tvOnCallStatus.Text = Strings.OfflineVehicle;

					m_tvOnCallVehicle.Text = $"{vehicle.ToString()}";
					m_tvOnCallVehicle.Visibility = ViewStates.Visible;
				}
				else
				{
					LayoutOnCallStatus.SetBackgroundColor( new Color( ContextCompat.GetColor( this, Resource.Color.onCallOffline ) ) );
					m_tvOnCallStatus.Text = Strings.OfflineVehicle;

					m_tvOnCallVehicle.Text = string.Empty;
					m_tvOnCallVehicle.Visibility = ViewStates.Gone;
				}
			} );
		}

		/// <summary>
		/// Each item is added in its own group (0 to 3), which lets OnPrepareOptionsMenu toggle the
		/// cancel item alone through group 1.
		/// </summary>
		public override bool OnCreateOptionsMenu(IMenu menu)
		{
			base.OnCreateOptionsMenu( menu );

			menu.Add( 0, MENU_ITEM_SIMULATE, 0, Resource.String.MenuTextSimulation ).SetIcon( Android.Resource.Drawable.IcMenuCompass );
			menu.Add( 1, MENU_ITEM_CANCEL_SIMULATION, 0, Resource.String.MenuTextCancelSimulation ).SetIcon( Android.Resource.Drawable.IcMenuCloseClearCancel );
			menu.Add( 2, MENU_ITEM_PREFERENCES, 0, Resource.String.MenuTextPreferences ).SetIcon( Android.Resource.Drawable.IcMenuPreferences );
			// Kept in a field so the permission checks can change its icon later.
			// ShowAsAction.Always places it in the action bar.
			menuItemPermissions = menu.Add( 3, MENU_ITEM_PERMISSIONS, 0, Resource.String.MenuSectionPermissions );
			menuItemPermissions.SetShowAsAction( ShowAsAction.Always );

			// Runs here as well as in OnResume, because the OnResume call does nothing while the
			// menu item has not yet been created.
			UpdatePermissionsMenuItem();

			return true;
		}

        public override bool OnPrepareOptionsMenu(IMenu menu)
		{
			base.OnPrepareOptionsMenu( menu );

            // Cancelling a simulation is only possible after one has been scheduled in this
            // activity, as recorded by HasSetSimulation.
            if (HasSetSimulation)
                menu.SetGroupEnabled( 1, true );
            else
                menu.SetGroupEnabled( 1, false );

			return true;
		}

		/// <summary>
		/// The request runs on a new Task and waits on .Result, so it blocks only that background
		/// thread. A failed status code shows nothing. A thrown network exception stays inside the
		/// task and is not observed here.
		/// </summary>
		private void ShowGooglePlayMessage()
		{
			new Task( () => 
			{
				// https://stackoverflow.com/questions/37957765/xamarin-httpclient-a-task-was-cancelled
				using ( var client = new HttpClient() )
				{
					//Must be added in manifest:
					// <uses-permission android:name="android.permission.INTERNET" />

					var response = client.GetAsync( @"http://webservices.vendor.example/QAAppPortal/Apps/" + PackageName + "/GooglePlayInfo/info.txt" ).Result;

					// The response body is decoded as UTF-8 text and shown as the dialog message.
					if ( response.IsSuccessStatusCode )
					{
						var bytes = response.Content.ReadAsByteArrayAsync().Result;
						var infoText = Encoding.UTF8.GetString( bytes, 0, bytes.Length );

						//Get back on the UI Thread
						//Display the response
						RunOnUiThread( () =>
						{
							Session.PlatformHandler.ShowMessageNonBlocking( null, infoText, Strings.GoToGooglePlay, Strings.Later, null, false, PlatformHandler.eDialogIcons.ALERT, dialogResponse =>
							{
								if ( dialogResponse == PlatformHandler.eDialogResponse.POSITIVE )
								{
									// http://developer.android.com/distribute/tools/promote/linking.html
									try
									{
										// The market scheme opens the store app. A device without
										// a store throws ActivityNotFoundException, which is
										// logged and reported to the user.
										StartActivity( new Intent( Intent.ActionView, Android.Net.Uri.Parse( @"market://details?id=se.vendor.PelmeRia2.android" ) ) );
									}
									catch ( ActivityNotFoundException ex )
									{
										Session.LogException( LogSeverity.Error, "Google Play not available on user's device.", ex );

										Session.PlatformHandler.ShowMessageNonBlocking( null, Strings.GooglePlayNotAvailable, Strings.ButtonOK, null, null, true, PlatformHandler.eDialogIcons.ALERT, r => { } );
									}
								}
							} );
						} );
					}
				}
			} ).Start();
		}

		/// <summary>
		/// Each handled case returns true to consume the selection. Unknown ids go to the base
		/// class.
		/// </summary>
		public override bool OnOptionsItemSelected(IMenuItem item)
		{
            switch (item.ItemId)
			{
				case MENU_ITEM_SIMULATE:
					Session.LogInfo( "Simulation menu option selected." );
                    // A simulation is refused while an assignment is active, and a plain dialog
                    // explains why.
                    if (Session.HasActiveAssignment)
                    {
                        Session.LogInfo( "An active assignment already exist. Simulation not started." );
                        var builder = new AlertDialog.Builder( this );
                        builder.SetMessage( Resources.GetString( Resource.String.SimulationNotStartedActiveAssignment ) );
                        builder.SetCancelable( false );
                        builder.SetNeutralButton( "OK", ( sender, e ) => { ( sender as AlertDialog ).Cancel(); } );
                        builder.Create().Show();
                    }
                    else
                    {
                        LayoutInflater inflater = LayoutInflater.From( this );
                        // The simulation dialog is inflated from its own layout. The spinner lists
                        // the delay labels from SimulationDelaysStrings.
                        var layout = inflater.Inflate( Resource.Layout.ViewSimulationDialog, (ViewGroup)FindViewById( Resource.Id.viewSimulationDialog ) );
                        var spinner = (Spinner)layout.FindViewById( Resource.Id.simulationSpinner );
                        ArrayAdapter adapter = ArrayAdapter.CreateFromResource( this, Resource.Array.SimulationDelaysStrings, Android.Resource.Layout.SimpleSpinnerItem );
                        adapter.SetDropDownViewResource( Android.Resource.Layout.SimpleSpinnerDropDownItem );
                        spinner.Adapter = adapter;

                        TextView tv = (TextView)layout.FindViewById( Resource.Id.SimulationSpinnerLabel );
                        tv.Text = GetText( Resource.String.SimulationSpinnerDescription );

                        AlertDialog.Builder simulationBuilder = new AlertDialog.Builder( this );
                        simulationBuilder.SetView( layout );
                        simulationBuilder.SetMessage( GetString( Resource.String.SimulationDialogMessage ) )
                            .SetCancelable( false )
                            .SetPositiveButton( "OK", ( sender, e ) =>
                            {
                                // The selected position indexes two parallel resource arrays: the
                                // label array for the toast and the integer array for the delay.
                                // Both arrays must have the same length and order; position 2, for
                                // example, pairs items[2] with itemValues[2].
                                int selectedPosition = ( (Spinner)layout.FindViewById( Resource.Id.simulationSpinner ) ).SelectedItemPosition;
                                string[] items = Resources.GetStringArray( Resource.Array.SimulationDelaysStrings );
                                string selectedString = items[selectedPosition];
                                int[] itemValues = Resources.GetIntArray( Resource.Array.SimulationDelaysValues );
                                int delay = itemValues[selectedPosition];
                                NotificationManager.Instance.ScheduleSimulationNotification( delay );
                                Toast.MakeText( ApplicationContext, GetString( Resource.String.SimulationScheduledNotification ) + " " + selectedString + ".", ToastLength.Short ).Show();
                                // Set only after scheduling succeeds, which is what enables the
                                // cancel menu item.
                                HasSetSimulation = true;
                                Session.LogInfo( "Simulation was scheduled." );
                            } )
                            .SetNegativeButton( GetString( Resource.String.NoButtonText ), ( sender, e ) =>
                            {
                                Session.LogInfo( "User did not start simulation." );
                                ( sender as AlertDialog ).Cancel();
                            } );
                        simulationBuilder.Create().Show();
					}

                    return true;

				case MENU_ITEM_CANCEL_SIMULATION:
					Session.LogInfo( "Cancel simulation menu option selected." );
                    // The notification manager is asked whether a simulation is pending, rather
                    // than relying on HasSetSimulation, so the cancel item does nothing harmful
                    // when no simulation is pending.
                    if (NotificationManager.Instance.HasScheduledSimulationNotification)
                    {
						NotificationManager.Instance.CancelScheduledSimulationNotification();
						Toast.MakeText( ApplicationContext, GetString( Resource.String.SimulationCanceled ), ToastLength.Short ).Show();
						HasSetSimulation = false;
						Session.LogInfo( "Simulation was canceled." );
                    }
                    else
					{
						Session.LogInfo( "There is no simulation pending." );
					}
                    return true;

				case MENU_ITEM_PREFERENCES:
					Session.LogInfo( "Preferences menu option selected." );
					var preferencesIntent = new Intent( BaseContext, typeof( SettingsActivity ) );
					StartActivity( preferencesIntent );

					return true;

				// Opens the permissions screen, where the user can fix whatever made the icon show
				// a warning.
				case MENU_ITEM_PERMISSIONS:
					var intent = new Intent();
					intent.SetClass( this, typeof( ActivityPermissions ) );
					StartActivity( intent );
					return true;

				default:
					return base.OnOptionsItemSelected(item);
            }
		}

		/// <summary>
		/// Reads the queued count before switching to the UI thread. A null repository gives 0,
		/// which hides the badge.
		/// </summary>
		private void SetTabViews()
		{
			var numQueuedAssignments = Session.AssignmentRepository?.GetQueuedAssignments().Count ?? 0;

			RunOnUiThread( () =>
			{
				// This is needed because setupWithViewPager clears the previous layout and when changing
				// layout this is needed for the changes to be applied.
				for ( int i = 0; i < tablayout.TabCount; i++ )
				{
					var tab = tablayout.GetTabAt(i);
					var numOfItems = 0;

					// Only tab 1 (the queue) carries a count. Tab 0 is always built with 0, so its
					// badge stays hidden.
					if (i == 1)
						numOfItems = numQueuedAssignments;

					var view = pagerAdapter.GetTabView( i, numOfItems );

					tab.SetCustomView( view );
				}
			} );
		}

		/// <summary>
		/// This method (if called from the Main UI Thread) RunOnUiThread can be omitted.
		/// </summary>
		public void UpdateTabViews()
		{
			// Updates the existing custom tab views in place instead of recreating them. The loop
			// stops at the first tab with no custom view, which leaves any later tabs unchanged.
			RunOnUiThread( () =>
			{
                for (int i = 0; i < tablayout.TabCount; i++)
                {
					var tab = tablayout.GetTabAt( i );
	                if (tab.CustomView == null)
		                return;

	                var title = tab.CustomView.FindViewById<TextView>(Resource.Id.tabTitle);
	                var badgeContainer = tab.CustomView.FindViewById<LinearLayout>(Resource.Id.badgeContainer);
	                var badge = tab.CustomView.FindViewById<TextView>(Resource.Id.tabBadge);

                    if ( i == 1 )
		            {
                        // Unlike SetTabViews, this reads the repository without a null check, so
                        // Session.AssignmentRepository must be set by the time it runs.
                        var numOfItems = Session.AssignmentRepository.GetQueuedAssignments().Count;
                        if (numOfItems == 0)
                        {
                            badgeContainer.Visibility = ViewStates.Gone;
                        }
                        else
                        {
		                    badgeContainer.Visibility = ViewStates.Visible;
                            badge.Text = numOfItems.ToString();
                        }
		            }
                }
			} );
		}
	}

	/// <summary>
	/// Serves exactly two pages. Its fragment fields are filled by the activity before the adapter
	/// is attached to the pager.
	/// </summary>
	public class AssignmentsTabPagerAdapter : FragmentPagerAdapter
	{
		/// <summary>
		/// Titles are taken from Strings once, when the adapter is built, and indexed by page
		/// position, so only positions 0 and 1 are valid.
		/// </summary>
		readonly Java.Lang.ICharSequence[] titles = CharSequence.ArrayFromStringArray(new[] { Strings.Assignment, Strings.Queue });

		/// <summary>
		/// Set directly by the activity, either as new instances or as instances restored from the
		/// bundle.
		/// </summary>
		public Fragment NewAssignmentsFragment;
		public Fragment QueuedAssignmentsFragment;

		/// <summary>
		/// Constructor used by the Xamarin runtime when it wraps an existing Java adapter object.
		/// </summary>
		public AssignmentsTabPagerAdapter(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer)
        {
        }

        public AssignmentsTabPagerAdapter(FragmentManager fragmentManager) : base(fragmentManager) { }

		public override Fragment GetItem(int iPosition)
		{
			switch ( iPosition )
			{
				case 0:
					return NewAssignmentsFragment;

				case 1:
					return QueuedAssignmentsFragment;

				// Any position other than 1 returns the new-assignment fragment. Count limits real
				// requests to 0 and 1.
				default:
					return NewAssignmentsFragment;
			}
		}

		public override int Count
		{
			get { return 2; }
		}

		public override Java.Lang.ICharSequence GetPageTitleFormatted( int position )
		{
			return titles[position];
		}

		/// <summary>
		/// Inflates a fresh tab view holding the page title and a badge. A badge of 0 hides the
		/// badge container, and any other number is shown as text; for example, 3 queued items show
		/// "3".
		/// </summary>
		public View GetTabView( int position, int badge )
		{
			// https://stackoverflow.com/questions/41236130/create-badge-icon-for-tablayout-in-android
			// https://videojet.com.au/blog/how-to-inflate-a-view-programmatically/

			View view = LayoutInflater.From( Android.App.Application.Context ).Inflate( Resource.Layout.TabItem, null );
			TextView title = (TextView)view.FindViewById( Resource.Id.tabTitle );
			var badgeContainer = view.FindViewById<LinearLayout>(Resource.Id.badgeContainer);
			TextView tvBadge = (TextView)view.FindViewById( Resource.Id.tabBadge );

			title.Text = titles[position].ToString();
            if ( badge == 0 )
            {
                badgeContainer.Visibility = ViewStates.Gone;
                return view;
            }
            badgeContainer.Visibility = ViewStates.Visible;
            tvBadge.Text = badge.ToString();

			return view;
		}
	}
}
