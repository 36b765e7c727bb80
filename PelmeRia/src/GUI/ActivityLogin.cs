/*
 * Runs a two-step login screen: the user first validates a customer key against the portal, and
 * only then can enter a driver name, phone and group and log in. ValidateCustomerOnClick starts
 * the portal check, and PortalClient_PortalConnectionResult sets bCustomerKeyValidated on success.
 * It then calls UpdateCustomerKeyValidationState, which fetches driver groups on a worker thread
 * and, back on the UI thread, shows either the driver section or the key entry.
 * DriverDetailsChanged gates the login button on the validated flag, a selected group and a
 * non-blank name and phone. A confirmed login goes through Session.BeginDriverLogin, whose
 * callback closes the activity on success or restores the login button on failure.
 */
using System;
using System.Collections.Generic;
using System.Threading;

using Android.App;
using Android.OS;
using Android.Text;
using Android.Views;
using Android.Widget;

using AndroidX.RecyclerView;

using PelmeRia.General;
using PelmeRia.Data;
using PelmeRia.cytarix.webservices.portalservice;
using FenreTor.Apps;
using PlatformHandler = FenreTor.Apps.PlatformHandler;

namespace PelmeRia.GUI
{
    /// <summary>
    /// One layout holds both the customer key section and the driver section; the driver section is
    /// only made visible once a key is validated and groups are loaded.
    /// </summary>
    [Activity]
    public class ActivityLogin : ActivityBase
    {
        Button validateCustomer = null!, loginButton = null!;
        ProgressBar validateProgress = null!, loginProgress = null!;
        LinearLayout driverValidationLayout = null!;
        Spinner driverGroups = null!;
        EditText customerKey = null!, driverName = null!, driverPhone = null!;
        /// <summary>
        /// True once the portal accepted the customer key. It is restored from Session on create
        /// and reset when the key is cleared or no groups can be loaded. Every branch of the UI
        /// state and the login gate reads it.
        /// </summary>
        bool bCustomerKeyValidated = false;
        /// <summary>
        /// Driver groups fetched for the validated key; null until the first fetch, and
        /// LoadDriverGroups reads null as a failed call. The spinner adapter is built from this
        /// list, so spinner positions index straight into it.
        /// </summary>
        List<DriverGroup> driverGroupsCollection = null!;

        protected override void OnCreate(Bundle bundle)
        {
            base.OnCreate(bundle);

            SetContentView(Resource.Layout.login);
            Title = GetString(Resource.String.log_in);

            SupportActionBar!.SetDisplayHomeAsUpEnabled(true);
            SupportActionBar.SetHomeButtonEnabled(true);

            // Get our button from the layout resource,
            // and attach an event to it

            validateCustomer = FindViewById<Button>(Resource.Id.validateForCustomerButton)!;
            loginButton = FindViewById<Button>(Resource.Id.driverLoginButton)!;
            validateProgress = FindViewById<ProgressBar>(Resource.Id.progressCustomerCodeValidation)!;
            loginProgress = FindViewById<ProgressBar>(Resource.Id.progressDriverLogin)!;
            driverValidationLayout = FindViewById<LinearLayout>(Resource.Id.driverValidationLayout)!;
            driverGroups = FindViewById<Spinner>(Resource.Id.groupSpinner)!;
            customerKey = FindViewById<EditText>(Resource.Id.textfield_customerCode)!;
            driverName = FindViewById<EditText>(Resource.Id.textfield_driverName)!;
            driverPhone = FindViewById<EditText>(Resource.Id.textfield_driverPhone)!;

            // Restore values in case we come back from the background
            bCustomerKeyValidated = Session.CustomerCodeValidated;
            if (bCustomerKeyValidated)
            {
                // Only the key is put back here; the driver fields are filled later from
                // Session.Driver, once groups have loaded.
                customerKey.Text = Session.CustomerKey;
            }

            // Handlers are attached before the initial state updates below, so text set later by
            // UpdateCustomerKeyValidationState also re-runs the login gate.
            customerKey.TextChanged += CustomerKey_TextChanged;
            driverName.TextChanged += DriverName_TextChanged;
            driverPhone.TextChanged += DriverPhone_TextChanged;
            driverGroups.ItemSelected += DriverGroups_ItemSelected;

            validateCustomer.Click += ValidateCustomerOnClick; ;
            loginButton.Click += LoginButton_Click;

            loginProgress.Visibility = ViewStates.Gone;
            // With a restored validated key this fetches the groups again and shows the driver
            // section; otherwise it resets the key controls.
            UpdateCustomerKeyValidationState();
            // Sets the initial enabled state of the login button, which stays false until a key is
            // validated.
            DriverDetailsChanged();
        }

        private void DriverGroups_ItemSelected(object? sender, AdapterView.ItemSelectedEventArgs e)
        {
            DriverDetailsChanged();
        }

        private void DriverPhone_TextChanged(object? sender, TextChangedEventArgs e)
        {
            DriverDetailsChanged();
        }

        private void DriverName_TextChanged(object? sender, TextChangedEventArgs e)
        {
            DriverDetailsChanged();
        }

        /// <summary>
        /// Only the validate button depends on the key text; blank or whitespace-only text keeps it
        /// disabled.
        /// </summary>
        private void CustomerKey_TextChanged(object? sender, TextChangedEventArgs e)
        {
            validateCustomer.Enabled = !string.IsNullOrWhiteSpace(customerKey.Text);
        }

        /// <summary>
        /// Shows the entered name, phone and group for confirmation; only a positive answer starts
        /// the login, and any other answer leaves the screen unchanged.
        /// </summary>
        private void LoginButton_Click(object? sender, EventArgs e)
        {
            String message = $"{Resources!.GetString(Resource.String.name)}: {driverName.Text}\n{Resources.GetString(Resource.String.tel_number)}: {driverPhone.Text}\n{Resources.GetString(Resource.String.group)}: {driverGroups.SelectedItem}";
            Session.PlatformHandler.ShowMessageNonBlocking(Resources.GetString(Resource.String.driverLoginConfirmation), message, GetString(Resource.String.log_in), Resources.GetString(Resource.String.Accept), null, true, PlatformHandler.eDialogIcons.QUESTION, (PlatformHandler.eDialogResponse res) =>
            {
                if (res == PlatformHandler.eDialogResponse.POSITIVE)
                {
                    // Button and progress bar swap so that no second login can start while one is
                    // pending; Session_DriverLoginCompleted swaps them back on failure.
                    loginButton.Visibility = ViewStates.Gone;
                    loginProgress.Visibility = ViewStates.Visible;
                    // Valid because the spinner adapter is built from driverGroupsCollection and
                    // the button is only enabled when a position of 0 or more is selected.
                    DriverGroup driverGroup = driverGroupsCollection[driverGroups.SelectedItemPosition];
                    // The outcome arrives in Session_DriverLoginCompleted, which moves its work
                    // onto the UI thread itself.
                    Session.BeginDriverLogin(Session_DriverLoginCompleted, new DriverInfo() { DriverName = driverName.Text, MobilePhoneNo = driverPhone.Text, DriverGroup = driverGroup, DriverId = -1 });
                }
            });
        }

        /// <summary>
        /// The same button either validates or clears the key, depending on bCustomerKeyValidated;
        /// UpdateCustomerKeyValidationState switches its text to match.
        /// </summary>
        private void ValidateCustomerOnClick(object? sender, EventArgs eventArgs)
        {
            if(!bCustomerKeyValidated)
            {
                // While the portal call is pending, the button is hidden and the key field is
                // locked so a second request can't be started. PortalClient_PortalConnectionResult
                // shows the button again, and the state update re-enables the field if the key was
                // not accepted.
                validateProgress.Visibility = ViewStates.Visible;
                validateCustomer.Visibility = ViewStates.Gone;
                customerKey.Enabled = false;
                // Surrounding whitespace is trimmed from the key before it is sent.
                Session.ConnectToPortalAsync(customerKey.Text.Trim(), PortalClient_PortalConnectionResult);
            }
            else
            {
                // "Clear" customer code
                bCustomerKeyValidated = false;
                driverValidationLayout.Visibility = ViewStates.Gone;
                // Passing true also empties the key field, which in turn leaves the validate
                // button disabled.
                UpdateCustomerKeyValidationState(true);
            }
        }

        private void DriverDetailsChanged()
        {
            // Example: with a validated key, a group at position 0, name "A" and phone " ", the
            // result is false because the phone is only whitespace.
            loginButton.Enabled = bCustomerKeyValidated && driverGroups.SelectedItemPosition >= 0 && !string.IsNullOrWhiteSpace(driverName.Text) && !string.IsNullOrWhiteSpace(driverPhone.Text);
        }

        /// <summary>
        /// The driver groups of a validated key are fetched on a worker thread, off the UI thread;
        /// the views are then always updated on the UI thread.
        /// </summary>
        private void UpdateCustomerKeyValidationState(bool bAllowClearCustomerKeyTextField = false)
        {
            new Thread(() =>
            {
                // Groups are fetched only for a validated key; otherwise driverGroupsCollection
                // keeps whatever it held before.
                if (bCustomerKeyValidated)
                    driverGroupsCollection = Session.CalloutServiceClient.GetDriverGroups();
                RunOnUiThread(() =>
                {
                    // The flag is read on the UI thread when this runs, not captured earlier, so
                    // the views follow its value at that moment.
                    if (bCustomerKeyValidated)
                    {
                        validateCustomer.Text = Resources!.GetString(Resource.String.clearCustomerKey)!;
                        customerKey.Enabled = false;

                        // Check the fetched driver groups
                        if (LoadDriverGroups())
                        {
                            // Fill out driver groups
                            driverName.Text = Session.Driver != null ? Session.Driver.DriverName : string.Empty;
                            driverPhone.Text = Session.Driver != null ? Session.Driver.MobilePhoneNo : string.Empty;
                            // -1 stands for no stored driver, and the selection step below is then
                            // skipped.
                            int iDriverGroup = Session.Driver != null ? Session.Driver.DriverGroup.Id : -1;
                            // A new adapter is built on every validated update, so spinner
                            // positions match the current driverGroupsCollection.
                            driverGroups.Adapter = new ArrayAdapter<DriverGroup>(this, Android.Resource.Layout.SimpleSpinnerDropDownItem, driverGroupsCollection!);
                        
                            if(iDriverGroup >= 0)
                            {
                                // Finds the spinner position of the stored driver's group by id.
                                int index = driverGroupsCollection!.FindIndex((DriverGroup dg) => { return dg.Id == iDriverGroup; });
                                driverGroups.SetSelection(index);
                            }

                            // Show "Driver" section
                            driverValidationLayout.Visibility = ViewStates.Visible;
                            // Re-checks the login gate now that the flag is true and the fields
                            // and selection are set.
                            DriverDetailsChanged();
                        }
                    
                    }
                    else
                    {
                        validateCustomer.Text = Resources!.GetString(Resource.String.validateForCustomerButton)!;
                        customerKey.Enabled = true;
                        // Only an explicit clear empties the field; a rejected key stays in the
                        // field so it can be edited.
                        if(bAllowClearCustomerKeyTextField)
                        {
                            customerKey.Text = string.Empty;
                        }
                        // Recomputed because the text may have just been cleared above.
                        validateCustomer.Enabled = !string.IsNullOrWhiteSpace(customerKey.Text);
                        driverValidationLayout.Visibility = ViewStates.Gone;
                    }
                });
            }).Start();
        }

        /// <summary>
        /// Returns true when at least one group is loaded; otherwise it shows a message and reverts
        /// the screen to the unvalidated state.
        /// </summary>
        private bool LoadDriverGroups()
        {
            // The groups were fetched off the UI thread by UpdateCustomerKeyValidationState.
            if (driverGroupsCollection != null && driverGroupsCollection.Count > 0)
            {
                return true;
            }
            else
            {
                // Null means the fetch failed; an empty list means the call worked but no groups
                // exist for the customer.
                if (driverGroupsCollection == null)
                {
                    // call failed
                    Session.PlatformHandler.ShowMessageNonBlocking(string.Empty, Resources!.GetString(Resource.String.loadDriverGroupsErrorOffline), "OK", null, null, true, PlatformHandler.eDialogIcons.ALERT, (PlatformHandler.eDialogResponse res) => { });
                }
                else
                {
                    Session.PlatformHandler.ShowMessageNonBlocking(string.Empty, Resources!.GetString(Resource.String.noDriverGroupsDefined), "OK", null, null, true, PlatformHandler.eDialogIcons.ALERT, (PlatformHandler.eDialogResponse res) => { });
                }
                
                // Resetting the flag and calling UpdateCustomerKeyValidationState again re-enables
                // the key field and switches the button back to validate. With the flag false,
                // that call makes no fetch and does not reach this method again.
                bCustomerKeyValidated = false;
                driverValidationLayout.Visibility = ViewStates.Gone;
                UpdateCustomerKeyValidationState();
                return false;
            }
        }

        /// <summary>
        /// Applies the same rule as CustomerKey_TextChanged.
        /// </summary>
        void TextFieldCustomerKeyEditingChanged(object? sender, EventArgs e)
        {
            validateCustomer.Enabled = !string.IsNullOrWhiteSpace(customerKey.Text);
        }

        /// <summary>
        /// Handles the portal's answer to the key check. All of its work is wrapped in
        /// RunOnUiThread because it touches views.
        /// </summary>
        private void PortalClient_PortalConnectionResult(PortalResponse? response)
        {
            RunOnUiThread(() =>
            {
                // For every outcome, progress is hidden and the button is shown again before the
                // result is inspected.
                validateProgress.Visibility = ViewStates.Gone;
                validateCustomer.Visibility = ViewStates.Visible;
                if (response != null)
                {
                    switch (response.ResultCode)
                    {
                        // A redirect is not accepted as a valid key here, so the flag stays false.
                        case eResultCode.eResultRedirect:
                            Session.PlatformHandler.ShowMessageNonBlocking(Resources!.GetString(Resource.String.invalidCodeValidation), Resources.GetString(Resource.String.redirectMsgOnCustomerKeyValidation), "OK", null, null, true, PlatformHandler.eDialogIcons.ALERT, (PlatformHandler.eDialogResponse res) => { });
                            break;
                        case eResultCode.SUCCESS_NO_UPDATE:
                        case eResultCode.SUCCESS_NEW_UPDATE:
                            // Either no update or a new update
                            bCustomerKeyValidated = true;
                            break;
                        default:
                            // Invalid code
                            Session.PlatformHandler.ShowMessageNonBlocking(Resources!.GetString(Resource.String.keyValidationError), Resources.GetString(Resource.String.portalKeyCheckError), "OK", null, null, true, PlatformHandler.eDialogIcons.ALERT, (PlatformHandler.eDialogResponse res) => { });
                            break;
                    }
                }
                else
                {
                    // Error checking customer key
                    if(Session.ValidOfflineDriverLogin())
                    {
                        // There is no portal response, but a stored offline login is valid, so the
                        // driver counts as logged in and the activity finishes.
                        Session_DriverLoginCompleted(true, true);
                    }
                    else
                    {
                        RunOnUiThread(() =>
                        {
                            Session.PlatformHandler.ShowMessageNonBlocking(string.Empty, Resources!.GetString(Resource.String.loadDriverGroupsErrorOffline), "OK", null, null, true, PlatformHandler.eDialogIcons.ALERT, (PlatformHandler.eDialogResponse res) => { });
                        });
                    }
                }

                // Runs for every outcome: after a success it fetches groups and shows the driver
                // section, otherwise it resets the key controls.
                UpdateCustomerKeyValidationState();
            });
        }

        /// <summary>
        /// Completion callback of Session.BeginDriverLogin; it is also called directly for an
        /// offline login.
        /// </summary>
        private void Session_DriverLoginCompleted(bool loggedIn, bool offline)
        {
            RunOnUiThread(() =>
            {
                if (loggedIn)
                {
                    // Send app version information
                    Session.SendAppVersion();
                    // Both session calls are issued before Finish closes the screen.
                    Session.PollForAssignmentUpdate();
                    Finish();
                }
                else
                {
                    // On failure, the login button returns so the login can be retried; the
                    // offline flag chooses which message is shown.
                    loginProgress.Visibility = ViewStates.Gone;
                    loginButton.Visibility = ViewStates.Visible;
                    if(offline)
                    {
                        Session.PlatformHandler.ShowMessageNonBlocking(Resources!.GetString(Resource.String.loadDriverGroupsErrorOffline), string.Empty, "OK", null, null, true, PlatformHandler.eDialogIcons.ALERT, (PlatformHandler.eDialogResponse res) => { });
                    }
                    else
                    {
                        Session.PlatformHandler.ShowMessageNonBlocking(Resources!.GetString(Resource.String.driverLoginError), string.Empty, "OK", null, null, true, PlatformHandler.eDialogIcons.ALERT, (PlatformHandler.eDialogResponse res) => { });
                    }
                }
            });
        }
    }
}
