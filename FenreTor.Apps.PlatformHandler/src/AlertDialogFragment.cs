/*
 * Shows modal Android dialogs and hands the user's answer back through a callback: message boxes,
 * text input, single- and multi-choice lists, plain lists, progress spinners and bars, and date
 * and time pickers. Each static Show method builds a retained fragment and fills its private
 * fields with texts, options, theme and one callback. It then adds the fragment under a fixed tag,
 * and the framework later calls OnCreateDialog, which picks a Create method from alertType. The
 * Close, Update and visibility methods find the live fragment again by that same tag, so the tag
 * ties each Show call to its later calls. Text typed into an edit box is saved in OnDestroyView
 * and put back when the dialog is rebuilt.
 */
using System;
using System.Collections.Generic;
using Android.App;
using Android.Content;
using Android.OS;
using Android.Runtime;
using Android.Text;
using Android.Views;
using Android.Widget;
using AndroidX.Fragment.App;
using DialogFragment = AndroidX.Fragment.App.DialogFragment;
using FragmentTransaction = AndroidX.Fragment.App.FragmentTransaction;

namespace FenreTor.Apps.PlatformHandler
{
    /// <summary>
    /// One instance serves one dialog. Its kind is fixed by alertType in the Show method's
    /// initializer and is not changed anywhere afterwards.
    /// </summary>
    public class AlertDialogFragment : DialogFragment
    {
        /// <summary>
        /// Selects which Create method OnCreateDialog runs. MessageBox is the field default for an
        /// instance built without a Show method.
        /// </summary>
        private enum eAlertType
        {
            MessageBox,
            EditBox,
            SingleChoice,
            MultiChoice,
            ProgressMessage,
            ProgressBar,
            DatePicker,
            TimePicker,
            List,
        }

        private eAlertType alertType = eAlertType.MessageBox;
        private string title = null!;
        private string message = null!;
        private string defaultText = null!;
        private string positiveButtonText = null!;
        private string negativeButtonText = null!;
        private string neutralButtonText = null!;
        private bool multiLine = false;
        private bool allowBackButton = false;
        private bool numeric = false;
        private bool selectionCausesClose = false;
        private string[] items = null!;
        /// <summary>
        /// Index reported to the single-choice and list callbacks. It is overwritten on every item
        /// tap and kept across dialog rebuilds because the fragment object itself is retained.
        /// </summary>
        private int selectedIndex;
        /// <summary>
        /// Checked indexes in the order they were set: the initial ones first, then each newly
        /// checked item appended. This same list object is handed to the callback.
        /// </summary>
        private List<int> selectedIndexes = new List<int>();
        /// <summary>
        /// The value -1 means the message box shows no icon.
        /// </summary>
        private int dialogIconRes;
        private Action<eDialogResponse, string> actionTextInput = null!;
        private Action<eDialogResponse> actionButtonClicked = null!;
        private Action<eDialogResponse, int> actionSelectedIndex = null!;
        private Action<eDialogResponse, List<int>> actionSelectedItems = null!;
        private Action<DateTime> actionSelectedDate = null!;
        private Action<DateTime> actionSelectedTime = null!;
        /// <summary>
        /// Set only by CreateEditBox. It is read by the button handlers, OnCancel and
        /// OnDestroyView.
        /// </summary>
        private EditText? editText;
        /// <summary>
        /// Start value for both pickers: the date part for the date picker, and hour and minute for
        /// the time picker.
        /// </summary>
        private DateTime selectedTime;
        /// <summary>
        /// Non-null only after an edit box view was torn down. When it is set, CreateEditBox
        /// restores this text and selection instead of defaultText.
        /// </summary>
        private string? rememberedText = null;
        private int rememberedSelectionStart = 0;
        private int rememberedSelectionEnd = 0;

        private DialogTheme CurrentTheme { get; set; }
        /// <summary>
        /// Maps the theme to a style resource for the dialog constructors. A value of 0 passes no
        /// explicit style, so Android falls back to the context's default dialog theme.
        /// </summary>
        private int CurrentThemeResId
        {
            get
            {
                switch (CurrentTheme)
                {
                    case DialogTheme.Default:
                        return 0;

                    case DialogTheme.Elevated:
                        return Resource.Style.ElevatedDialog;

                    default:
                        return 0;
                }
            }
        }

        // Überladung für Default-Stil
        public static void ShowMessageBox(FragmentActivity activity, string title, string message,
                                          string positiveButtonText, string negativeButtonText,
                                          string neutralButtonText, bool allowBackButton, int dialogIconRes,
                                          Action<eDialogResponse> actionButtonClicked)
        {
            // Delegates with DialogTheme.Default, so both overloads build the same dialog.
            ShowMessageBox(activity, title, message, positiveButtonText, negativeButtonText,
                           neutralButtonText, allowBackButton, dialogIconRes,
                           DialogTheme.Default, actionButtonClicked);
        }

        // Haupt-Methode mit Theme
        public static void ShowMessageBox(FragmentActivity activity, string title, string message,
                                          string positiveButtonText, string negativeButtonText,
                                          string neutralButtonText, bool allowBackButton, int dialogIconRes,
                                          DialogTheme theme,
                                          Action<eDialogResponse> actionButtonClicked)
        {
            // RetainInstance keeps this object and its callback alive across configuration
            // changes. The dialog is then rebuilt from these same fields rather than from a
            // bundle.
            AlertDialogFragment alertDialogFragment = new AlertDialogFragment()
            {
                RetainInstance = true,
                alertType = eAlertType.MessageBox,
                title = title,
                message = message,
                positiveButtonText = positiveButtonText,
                negativeButtonText = negativeButtonText,
                neutralButtonText = neutralButtonText,
                allowBackButton = allowBackButton,
                dialogIconRes = dialogIconRes,
                actionButtonClicked = actionButtonClicked,
                CurrentTheme = theme
            };

            FragmentTransaction fragmentTransaction = activity.SupportFragmentManager.BeginTransaction();
            // CloseMessageBox looks up this tag. If two message boxes are added under the same
            // tag, the lookup returns only one of them.
            fragmentTransaction.Add(alertDialogFragment, "MessageBox");
            // Allowing state loss lets the dialog be added even after the activity saved its
            // state, where a plain commit would throw. The add is carried out later on the main
            // thread, not inside this call.
            fragmentTransaction.CommitAllowingStateLoss();
        }

        public static void CloseMessageBox(FragmentActivity activity)
        {
            // Returns null when no message box was added or it is already gone. The cast assumes
            // the tag belongs to a DialogFragment.
            DialogFragment? _dialogFragment = (DialogFragment?)activity.SupportFragmentManager.FindFragmentByTag("MessageBox");

            if (_dialogFragment != null)
            {
                // Closes the dialog and removes the fragment, even if the activity's state was
                // already saved.
                _dialogFragment.DismissAllowingStateLoss();
            }
        }

        // Überladung für Default-Stil
        public static void ShowEditBox(FragmentActivity activity, string title, string defaultText,
                                       string positiveButtonText, string negativeButtonText,
                                       string neutralButtonText, bool multiLine, bool allowBackButton,
                                       bool numeric,
                                       Action<eDialogResponse, string> actionTextInput)
        {
            ShowEditBox(activity, title, defaultText, positiveButtonText, negativeButtonText,
                        neutralButtonText, multiLine, allowBackButton, numeric,
                        DialogTheme.Default, actionTextInput);
        }

        // Haupt-Methode mit Theme
        public static void ShowEditBox(FragmentActivity activity, string title, string defaultText,
                                       string positiveButtonText, string negativeButtonText,
                                       string neutralButtonText, bool multiLine, bool allowBackButton,
                                       bool numeric, DialogTheme theme,
                                       Action<eDialogResponse, string> actionTextInput)
        {
            // defaultText is used only the first time the box is built. After a rebuild, the
            // remembered text takes its place.
            AlertDialogFragment alertDialogFragment = new AlertDialogFragment()
            {
                RetainInstance = true,
                alertType = eAlertType.EditBox,
                title = title,
                defaultText = defaultText,
                positiveButtonText = positiveButtonText,
                negativeButtonText = negativeButtonText,
                neutralButtonText = neutralButtonText,
                multiLine = multiLine,
                allowBackButton = allowBackButton,
                numeric = numeric,
                actionTextInput = actionTextInput,
                CurrentTheme = theme
            };

            FragmentTransaction fragmentTransaction = activity.SupportFragmentManager.BeginTransaction();
            // No method in this class looks this tag up, so the dialog closes through its buttons
            // or, when allowed, the back key.
            fragmentTransaction.Add(alertDialogFragment, "ShowEditBox");
            fragmentTransaction.CommitAllowingStateLoss();
        }

        // Überladung für Default-Stil - Single Choice
        public static void ShowSingleChoice(FragmentActivity activity, string title, string[] items, int selectedIndex,
                                            string positiveButtonText, string negativeButtonText,
                                            bool allowBackButton, bool selectionCausesClose,
                                            Action<eDialogResponse, int> actionSelectedIndex)
        {
            ShowSingleChoice(activity, title, items, selectedIndex,
                             positiveButtonText, negativeButtonText,
                             allowBackButton, selectionCausesClose,
                             DialogTheme.Default, actionSelectedIndex);
        }

        // Haupt-Methode mit Theme - Single Choice
        public static void ShowSingleChoice(FragmentActivity activity, string title, string[] items, int selectedIndex,
                                            string positiveButtonText, string negativeButtonText,
                                            bool allowBackButton, bool selectionCausesClose,
                                            DialogTheme theme,
                                            Action<eDialogResponse, int> actionSelectedIndex)
        {
            // selectedIndex is both the pre-checked item and the value OK reports if nothing is
            // tapped. For example, passing 2 checks the third item and OK returns 2.
            AlertDialogFragment alertDialogFragment = new AlertDialogFragment()
            {
                RetainInstance = true,
                alertType = eAlertType.SingleChoice,
                title = title,
                items = items,
                selectedIndex = selectedIndex,
                positiveButtonText = positiveButtonText,
                negativeButtonText = negativeButtonText,
                allowBackButton = allowBackButton,
                actionSelectedIndex = actionSelectedIndex,
                selectionCausesClose = selectionCausesClose,
                CurrentTheme = theme
            };

            FragmentTransaction fragmentTransaction = activity.SupportFragmentManager.BeginTransaction();
            fragmentTransaction.Add(alertDialogFragment, "ShowSingleChoice");
            fragmentTransaction.CommitAllowingStateLoss();
        }

        // Überladung für Default-Stil - Multi Choice
        public static void ShowMultiChoice(FragmentActivity activity, string title, string[] items, int[] selectedIndexes,
                                           string positiveButtonText, string negativeButtonText,
                                           bool allowBackButton,
                                           Action<eDialogResponse, List<int>> actionSelectedItems)
        {
            ShowMultiChoice(activity, title, items, selectedIndexes,
                            positiveButtonText, negativeButtonText,
                            allowBackButton, DialogTheme.Default,
                            actionSelectedItems);
        }

        // Haupt-Methode mit Theme - Multi Choice
        public static void ShowMultiChoice(FragmentActivity activity, string title, string[] items, int[] selectedIndexes,
                                           string positiveButtonText, string negativeButtonText,
                                           bool allowBackButton, DialogTheme theme,
                                           Action<eDialogResponse, List<int>> actionSelectedItems)
        {
            // The int array is copied into a new list, so taps change the fragment's list and
            // never the caller's array.
            AlertDialogFragment alertDialogFragment = new AlertDialogFragment()
            {
                RetainInstance = true,
                alertType = eAlertType.MultiChoice,
                title = title,
                items = items,
                positiveButtonText = positiveButtonText,
                negativeButtonText = negativeButtonText,
                allowBackButton = allowBackButton,
                actionSelectedItems = actionSelectedItems,
                CurrentTheme = theme,
                selectedIndexes = new List<int>(selectedIndexes)
            };

            FragmentTransaction fragmentTransaction = activity.SupportFragmentManager.BeginTransaction();
            fragmentTransaction.Add(alertDialogFragment, "ShowMultiChoice");
            fragmentTransaction.CommitAllowingStateLoss();
        }

        // Überladung für Default-Stil - List Dialog
        public static void ShowListDialog(FragmentActivity activity, string title, string[] items,
                                          string positiveButtonText, string negativeButtonText,
                                          bool allowBackButton, bool selectionCausesClose,
                                          Action<eDialogResponse, int> actionSelectedIndex)
        {
            ShowListDialog(activity, title, items,
                           positiveButtonText, negativeButtonText,
                           allowBackButton, selectionCausesClose,
                           DialogTheme.Default, actionSelectedIndex);
        }

        // Haupt-Methode mit Theme - List Dialog
        public static void ShowListDialog(FragmentActivity activity, string title, string[] items,
                                          string positiveButtonText, string negativeButtonText,
                                          bool allowBackButton, bool selectionCausesClose,
                                          DialogTheme theme,
                                          Action<eDialogResponse, int> actionSelectedIndex)
        {
            AlertDialogFragment alertDialogFragment = new AlertDialogFragment()
            {
                RetainInstance = true,
                alertType = eAlertType.List,
                title = title,
                items = items,
                positiveButtonText = positiveButtonText,
                negativeButtonText = negativeButtonText,
                allowBackButton = allowBackButton,
                actionSelectedIndex = actionSelectedIndex,
                selectionCausesClose = selectionCausesClose,
                CurrentTheme = theme
            };

            FragmentTransaction fragmentTransaction = activity.SupportFragmentManager.BeginTransaction();
            fragmentTransaction.Add(alertDialogFragment, "ShowListDialog");
            fragmentTransaction.CommitAllowingStateLoss();
        }

        // ProgressMessage mit Theme
        public static void ShowProgressMessage(FragmentActivity activity, string message, DialogTheme theme = DialogTheme.Default)
        {
            // Only message and theme are set. With no buttons and Cancelable turned off in
            // CreateProgressMessage, only CloseProgressMessage ends this dialog.
            AlertDialogFragment alertDialogFragment = new AlertDialogFragment()
            {
                RetainInstance = true,
                alertType = eAlertType.ProgressMessage,
                message = message,
                CurrentTheme = theme
            };

            FragmentTransaction fragmentTransaction = activity.SupportFragmentManager.BeginTransaction();
            fragmentTransaction.Add(alertDialogFragment, "ShowProgressMessage");
            fragmentTransaction.CommitAllowingStateLoss();
        }

        public static bool ProgressMessageVisible(FragmentActivity activity)
        {
            DialogFragment? _dialogFragment = (DialogFragment?)activity.SupportFragmentManager.FindFragmentByTag("ShowProgressMessage");

            if (_dialogFragment == null)
            {
                return false;
            }
            else
            {
                // The fragment can be found by tag before its dialog exists, because the add is
                // committed asynchronously; in that window Dialog is null and nothing is showing.
                return _dialogFragment.Dialog?.IsShowing == true;
            }
        }

        /// <summary>
        /// Changes only the text of a running progress message. If no fragment or dialog is found,
        /// it does nothing.
        /// </summary>
        public static void UpdateProgressMessage(FragmentActivity activity, string message)
        {
            DialogFragment? _dialogFragment = (DialogFragment?)activity.SupportFragmentManager.FindFragmentByTag("ShowProgressMessage");

            if (_dialogFragment != null)
            {
                // Dialog stays null until OnCreateDialog has run, so an update sent right after
                // ShowProgressMessage is skipped, not queued.
                ProgressDialog? _progressDialog = (ProgressDialog?)_dialogFragment.Dialog;

                if (_progressDialog != null)
                {
                    _progressDialog.SetMessage(message);
                }
            }
        }

        public static void CloseProgressMessage(FragmentActivity activity)
        {
            DialogFragment? _dialogFragment = (DialogFragment?)activity.SupportFragmentManager.FindFragmentByTag("ShowProgressMessage");

            if (_dialogFragment != null)
            {
                _dialogFragment.DismissAllowingStateLoss();
            }
        }

        // ProgressBar mit Theme
        public static void ShowProgressBar(FragmentActivity activity, string message, DialogTheme theme = DialogTheme.Default)
        {
            AlertDialogFragment alertDialogFragment = new AlertDialogFragment()
            {
                RetainInstance = true,
                alertType = eAlertType.ProgressBar,
                message = message,
                CurrentTheme = theme
            };

            FragmentTransaction fragmentTransaction = activity.SupportFragmentManager.BeginTransaction();
            fragmentTransaction.Add(alertDialogFragment, "ShowProgressBar");
            fragmentTransaction.CommitAllowingStateLoss();
        }

        /// <summary>
        /// Same lookup pattern as UpdateProgressMessage, but it sets the bar value of the dialog
        /// tagged ShowProgressBar.
        /// </summary>
        public static void UpdateProgressBar(FragmentActivity activity, int progress)
        {
            DialogFragment? _dialogFragment = (DialogFragment?)activity.SupportFragmentManager.FindFragmentByTag("ShowProgressBar");

            if (_dialogFragment != null)
            {
                ProgressDialog? _progressDialog = (ProgressDialog?)_dialogFragment.Dialog;

                if (_progressDialog != null)
                {
                    // Max is 100, so the value reads as a percentage; for example, 45 fills 45 of
                    // 100 steps.
                    _progressDialog.Progress = progress;
                }
            }
        }

        public static void CloseProgressBar(FragmentActivity activity)
        {
            DialogFragment? _dialogFragment = (DialogFragment?)activity.SupportFragmentManager.FindFragmentByTag("ShowProgressBar");

            if (_dialogFragment != null)
            {
                _dialogFragment.DismissAllowingStateLoss();
            }
        }

        // DatePicker, Überladung für Default-Stil
        public static void ShowDatePicker(FragmentActivity activity, string title, DateTime selectedDate, Action<DateTime> actionSelectedDate)
        {
            ShowDatePicker(activity, title, selectedDate, DialogTheme.Default, actionSelectedDate);
        }

        public static void ShowDatePicker(FragmentActivity activity, string title, DateTime selectedDate, DialogTheme theme, Action<DateTime> actionSelectedDate)
        {
            // Only year, month and day of selectedDate reach the picker; its time part is ignored.
            AlertDialogFragment alertDialogFragment = new AlertDialogFragment()
            {
                RetainInstance = true,
                alertType = eAlertType.DatePicker,
                title = title,
                selectedTime = selectedDate,
                actionSelectedDate = actionSelectedDate,
                CurrentTheme = theme
            };

            FragmentTransaction fragmentTransaction = activity.SupportFragmentManager.BeginTransaction();
            fragmentTransaction.Add(alertDialogFragment, "ShowDatePicker");
            fragmentTransaction.CommitAllowingStateLoss();
        }

        // TimePicker, Überladung für Default-Stil
        public static void ShowTimePicker(FragmentActivity activity, string title, DateTime selectedTime, Action<DateTime> actionSelectedTime)
        {
            ShowTimePicker(activity, title, selectedTime, DialogTheme.Default, actionSelectedTime);
        }

        public static void ShowTimePicker(FragmentActivity activity, string title, DateTime selectedTime, DialogTheme theme, Action<DateTime> actionSelectedTime)
        {
            // Only hour and minute of selectedTime reach the picker; its date part is ignored.
            AlertDialogFragment alertDialogFragment = new AlertDialogFragment()
            {
                RetainInstance = true,
                alertType = eAlertType.TimePicker,
                title = title,
                selectedTime = selectedTime,
                actionSelectedTime = actionSelectedTime,
                CurrentTheme = theme
            };

            FragmentTransaction fragmentTransaction = activity.SupportFragmentManager.BeginTransaction();
            fragmentTransaction.Add(alertDialogFragment, "ShowTimePicker");
            fragmentTransaction.CommitAllowingStateLoss();
        }

        public AlertDialogFragment()
            : base()
        {
        }

        /// <summary>
        /// Used by the Xamarin runtime when a Java-side instance needs a managed wrapper.
        /// </summary>
        public AlertDialogFragment(nint handle, JniHandleOwnership transfer)
            : base(handle, transfer)
        {
        }

        /// <summary>
        /// Runs when the dialog is cancelled, for example by the back key, which can only happen
        /// while Cancelable is true. Each Show method sets at most one callback, so at most one of
        /// these calls fires. Multi-choice and picker callbacks are not told about a cancel.
        /// </summary>
        public override void OnCancel(IDialogInterface dialog)
        {
            actionButtonClicked?.Invoke(eDialogResponse.BACK);
            // Reports the text exactly as it stands at the moment of the cancel.
            actionTextInput?.Invoke(eDialogResponse.BACK, editText!.Text!);
            actionSelectedIndex?.Invoke(eDialogResponse.BACK, selectedIndex);
            base.OnCancel(dialog);
        }

        public override void OnDestroyView()
        {
            if (editText != null)
            {
                // Text und Auswahl der EditBox für die Neuerstellung des Dialogs merken
                rememberedText = editText.Text;
                rememberedSelectionStart = editText.SelectionStart;
                rememberedSelectionEnd = editText.SelectionEnd;
            }

            // On rotation, a retained fragment's dialog is torn down with its view. Clearing the
            // dismiss message keeps that teardown from counting as a dismissal that would remove
            // the fragment, so the dialog is rebuilt instead.
            if (Dialog != null && this.RetainInstance)
            {
                Dialog.SetDismissMessage(null!);
            }

            base.OnDestroyView();
        }

        /// <summary>
        /// The framework calls this each time the dialog is built, including after a view teardown
        /// of the retained fragment. The bundle is not read, because all state lives in the fields.
        /// </summary>
        public override Dialog OnCreateDialog(Bundle bundle)
        {
            switch (alertType)
            {
                case eAlertType.MessageBox:
                    return CreateMessageBox();
                case eAlertType.EditBox:
                    return CreateEditBox();
                case eAlertType.SingleChoice:
                    return CreateSingleChoice();
                case eAlertType.MultiChoice:
                    return CreateMultiChoice();
                case eAlertType.ProgressMessage:
                    return CreateProgressMessage();
                case eAlertType.ProgressBar:
                    return CreateProgressBar();
                case eAlertType.DatePicker:
                    return CreateDatePicker();
                case eAlertType.TimePicker:
                    return CreateTimePicker();
                case eAlertType.List:
                    return CreateListDialog();
                default:
                    // Reached only for a value outside the enum.
                    return null!;
            }
        }

        private ProgressDialog CreateProgressBar()
        {
            ProgressDialog progressDialog = new ProgressDialog(Activity, CurrentThemeResId);
            progressDialog.SetTitle("");
            progressDialog.SetMessage(message);
            // A maximum of 100 with a determinate horizontal bar makes UpdateProgressBar values
            // percentages. Progress starts at 0.
            progressDialog.Max = 100;
            progressDialog.Indeterminate = false;
            progressDialog.SetProgressStyle(ProgressDialogStyle.Horizontal);
            // Set on the fragment rather than the dialog, because DialogFragment copies its own
            // flag onto the dialog. As a result, back does not close the bar.
            this.Cancelable = false;
            return progressDialog;
        }

        private AlertDialog CreateMessageBox()
        {
            // Activity is the host the fragment is attached to, which holds while the framework
            // calls OnCreateDialog.
            AlertDialog.Builder alertDialogBuilder = new AlertDialog.Builder(Activity, CurrentThemeResId);

            if (title != null)
            {
                alertDialogBuilder.SetTitle(title);
            }

            alertDialogBuilder.SetMessage(message);

            // The value -1 skips the icon; any other value is passed on as a drawable resource id.
            if (dialogIconRes != -1)
            {
                alertDialogBuilder.SetIcon(dialogIconRes);
            }

            // A button appears only for a non-null, non-empty text, so an empty string hides it.
            // Android dismisses the dialog after any of these buttons is clicked.
            if (positiveButtonText != null && positiveButtonText != "")
            {
                alertDialogBuilder.SetPositiveButton(positiveButtonText, (object sender, DialogClickEventArgs e) =>
                {
                    // The null check lets a message box be shown without a callback.
                    actionButtonClicked?.Invoke(eDialogResponse.POSITIVE);
                });
            }

            if (negativeButtonText != null && negativeButtonText != "")
            {
                alertDialogBuilder.SetNegativeButton(negativeButtonText, (object sender, DialogClickEventArgs e) =>
                {
                    actionButtonClicked?.Invoke(eDialogResponse.NEGATIVE);
                });
            }

            if (neutralButtonText != null && neutralButtonText != "")
            {
                alertDialogBuilder.SetNeutralButton(neutralButtonText, (object sender, DialogClickEventArgs e) =>
                {
                    actionButtonClicked?.Invoke(eDialogResponse.NEUTRAL);
                });
            }

            // With allowBackButton false, back and outside taps do nothing, so only the buttons
            // close the box.
            Cancelable = allowBackButton;
            return alertDialogBuilder.Create()!;
        }

        private AlertDialog CreateEditBox()
        {
            // A new EditText is made on every build. Only the old one's text and selection
            // survive, through OnDestroyView.
            editText = new EditText(Activity);

            if (multiLine == true)
            {
                // Five visible lines, aligned top-left, with suggestions turned off.
                editText.InputType = InputTypes.ClassText | InputTypes.TextFlagMultiLine | InputTypes.TextFlagNoSuggestions;
                editText.SetLines(5);
                editText.SetSingleLine(false);
                editText.Gravity = GravityFlags.Left | GravityFlags.Top;
            }
            else
            {
                editText.InputType = InputTypes.ClassText | InputTypes.TextFlagNoSuggestions;
                editText.SetSingleLine(true);
            }

            // Runs after the text settings, so numeric wins over multiLine: the box shows one line
            // and takes decimal numbers.
            if (numeric == true)
            {
                editText.SetSingleLine(false);
                editText.SetLines(1);
                editText.InputType = InputTypes.ClassNumber | InputTypes.NumberFlagDecimal;
            }

            // gemerkten Text nach Neuerstellung des Dialogs wiederherstellen
            if (rememberedText != null)
            {
                editText.Text = rememberedText;
                editText.SetSelection(rememberedSelectionStart, rememberedSelectionEnd);
            }
            else
            {
                editText.Text = defaultText;
                // The first build selects all of defaultText so typing replaces it; for example, a
                // default of length 3 selects 0 to 3.
                editText.SetSelection(0, editText.Text!.Length);
            }

            AlertDialog.Builder alertDialogBuilder = new AlertDialog.Builder(Activity, CurrentThemeResId);

            if (title != null)
            {
                alertDialogBuilder.SetTitle(title);
            }

            alertDialogBuilder.SetView(editText);

            if (positiveButtonText != null && positiveButtonText != "")
            {
                alertDialogBuilder.SetPositiveButton(positiveButtonText, (object sender, DialogClickEventArgs e) =>
                {
                    // Reads the text at click time from the EditText of the current build.
                    actionTextInput.Invoke(eDialogResponse.POSITIVE, editText.Text!);
                });
            }

            if (negativeButtonText != null && negativeButtonText != "")
            {
                alertDialogBuilder.SetNegativeButton(negativeButtonText, (object sender, DialogClickEventArgs e) =>
                {
                    actionTextInput.Invoke(eDialogResponse.NEGATIVE, editText.Text!);
                });
            }

            if (neutralButtonText != null && neutralButtonText != "")
            {
                alertDialogBuilder.SetNeutralButton(neutralButtonText, (object sender, DialogClickEventArgs e) =>
                {
                    // The neutral button passes null in place of the text.
                    actionTextInput.Invoke(eDialogResponse.NEUTRAL, null!);
                });
            }

            Cancelable = allowBackButton;
            AlertDialog alertDialog = alertDialogBuilder.Create()!;
            // Opens the soft keyboard when the dialog window appears, so the user can type at
            // once.
            alertDialog.Window!.SetSoftInputMode(SoftInput.StateAlwaysVisible);
            return alertDialog;
        }

        private AlertDialog CreateSingleChoice()
        {
            AlertDialog.Builder alertDialogBuilder = new AlertDialog.Builder(Activity, CurrentThemeResId);

            if (title != null)
            {
                alertDialogBuilder.SetTitle(title);
            }

            // When a tap closes the dialog, neither button is added, because the tap itself
            // reports the choice.
            if (positiveButtonText != null && positiveButtonText != "" && selectionCausesClose == false)
            {
                alertDialogBuilder.SetPositiveButton(positiveButtonText, (object sender, DialogClickEventArgs e) =>
                {
                    actionSelectedIndex.Invoke(eDialogResponse.POSITIVE, selectedIndex);
                });
            }

            if (negativeButtonText != null && negativeButtonText != "" && selectionCausesClose == false)
            {
                alertDialogBuilder.SetNegativeButton(negativeButtonText, (object sender, DialogClickEventArgs e) =>
                {
                    actionSelectedIndex.Invoke(eDialogResponse.NEGATIVE, selectedIndex);
                });
            }

            Cancelable = allowBackButton;
            // Pre-checks selectedIndex. Each tap stores its index, so OK, Cancel or back report
            // the latest choice.
            alertDialogBuilder.SetSingleChoiceItems(items, selectedIndex, (object? sender, DialogClickEventArgs e) =>
            {
                selectedIndex = e.Which;

                if (selectionCausesClose == true)
                {
                    // Dismiss is called before the callback, so the fragment is already being
                    // removed when the caller is notified.
                    Dismiss();
                    actionSelectedIndex.Invoke(eDialogResponse.POSITIVE, selectedIndex);
                }
            });

            return alertDialogBuilder.Create()!;
        }

        private AlertDialog CreateMultiChoice()
        {
            AlertDialog.Builder alertDialogBuilder = new AlertDialog.Builder(Activity, CurrentThemeResId);

            if (title != null)
            {
                alertDialogBuilder.SetTitle(title);
            }

            if (positiveButtonText != null && positiveButtonText != "")
            {
                alertDialogBuilder.SetPositiveButton(positiveButtonText, (object sender, DialogClickEventArgs e) =>
                {
                    // Receives the live list, including every check change made while the dialog
                    // was open.
                    actionSelectedItems.Invoke(eDialogResponse.POSITIVE, selectedIndexes);
                });
            }

            if (negativeButtonText != null && negativeButtonText != "")
            {
                alertDialogBuilder.SetNegativeButton(negativeButtonText, (object sender, DialogClickEventArgs e) =>
                {
                    // NEGATIVE also gets the list with the user's changes, not the initial
                    // selection.
                    actionSelectedItems.Invoke(eDialogResponse.NEGATIVE, selectedIndexes);
                });
            }

            Cancelable = allowBackButton;

            // Builds the initial check marks; for example, 4 items with selectedIndexes [0, 2]
            // give true, false, true, false. Every index must lie below items.Length.
            bool[] checks = new bool[items.Length];

            foreach (int checkIndex in selectedIndexes)
            {
                checks[checkIndex] = true;
            }

            // Each toggle keeps selectedIndexes in step with the check marks: checking appends the
            // index and unchecking removes it. So [0, 2] followed by a check of 1 gives [0, 2, 1],
            // unsorted. A rebuild restores the marks from this list.
            alertDialogBuilder.SetMultiChoiceItems(items, checks, (object? sender, DialogMultiChoiceClickEventArgs e) =>
            {
                if (e.IsChecked == true)
                {
                    selectedIndexes.Add(e.Which);
                }
                else
                {
                    selectedIndexes.Remove(e.Which);
                }
            });

            return alertDialogBuilder.Create()!;
        }

        private AlertDialog CreateListDialog()
        {
            AlertDialog.Builder alertDialogBuilder = new AlertDialog.Builder(Activity, CurrentThemeResId);

            if (title != null)
            {
                alertDialogBuilder.SetTitle(title);
            }

            if (positiveButtonText != null && positiveButtonText != "" && selectionCausesClose == false)
            {
                alertDialogBuilder.SetPositiveButton(positiveButtonText, (object sender, DialogClickEventArgs e) =>
                {
                    actionSelectedIndex.Invoke(eDialogResponse.POSITIVE, selectedIndex);
                });
            }

            if (negativeButtonText != null && negativeButtonText != "" && selectionCausesClose == false)
            {
                alertDialogBuilder.SetNegativeButton(negativeButtonText, (object sender, DialogClickEventArgs e) =>
                {
                    actionSelectedIndex.Invoke(eDialogResponse.NEGATIVE, selectedIndex);
                });
            }

            Cancelable = allowBackButton;
            // A tap checks its item and leaves the dialog open for OK; no item is checked at
            // first, and selectedIndex stays 0 until an item is tapped, so OK without a tap reports 0.
            alertDialogBuilder.SetSingleChoiceItems(items, -1, (object? sender, DialogClickEventArgs e) =>
            {
                selectedIndex = e.Which;

                if (selectionCausesClose == true)
                {
                    // As in the single-choice dialog, the dialog is dismissed first and the tapped
                    // index is then reported as POSITIVE.
                    Dismiss();
                    actionSelectedIndex.Invoke(eDialogResponse.POSITIVE, selectedIndex);
                }
            });

            return alertDialogBuilder.Create()!;
        }

        private DatePickerDialog CreateDatePicker()
        {
            // Android months count from 0, so DateTime's 1-based month is lowered by one; for
            // example, March (month 3) opens as 2. The handler runs when the user confirms a date.
            DatePickerDialog datePickerDialog = new DatePickerDialog(Activity, CurrentThemeResId,
                                                                    (object sender, DatePickerDialog.DateSetEventArgs e) =>
                                                                    {
                                                                        actionSelectedDate.Invoke(e.Date);
                                                                    },
                                                                    selectedTime.Year, selectedTime.Month - 1, selectedTime.Day);
            datePickerDialog.SetTitle(title);
            return datePickerDialog;
        }

        private TimePickerDialog CreateTimePicker()
        {
            TimePickerDialog timePickerDialog = new TimePickerDialog(Activity, CurrentThemeResId,
                                                                    (object sender, TimePickerDialog.TimeSetEventArgs e) =>
                                                                    {
                                                                        // Only hour and minute carry meaning; the date is
                                                                        // fixed at 1 January 1900.
                                                                        DateTime timePicked = new DateTime(1900, 1, 1, e.HourOfDay, e.Minute, 0);
                                                                        actionSelectedTime.Invoke(timePicked);
                                                                    },
                                                                    selectedTime.Hour, selectedTime.Minute, true);
            timePickerDialog.SetTitle(title);
            return timePickerDialog;
        }

        private ProgressDialog CreateProgressMessage()
        {
            ProgressDialog progressDialog = new ProgressDialog(Activity, CurrentThemeResId);
            progressDialog.SetTitle("");
            progressDialog.SetMessage(message);
            // Indeterminate shows a spinning indicator with no progress value, so only the text
            // can be updated.
            progressDialog.Indeterminate = true;
            this.Cancelable = false;
            return progressDialog;
        }
    }
}
