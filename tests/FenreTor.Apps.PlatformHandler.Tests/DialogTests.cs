/*
 * Drives PlatformHandler's dialogs on the device. Each test shows a dialog, then waits with Shown.
 * It then acts on the dialog by pressing buttons, picking items, typing, setting values or
 * pressing Back. Finally it checks the answers the callbacks collected against Device.Dialogs and
 * Device.Describe. The order matters: a dialog must be shown and the device idle before its
 * buttons or items can be used.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Android.App;
using StandIn;
using Xunit;

namespace FenreTor.Apps.PlatformHandler.Tests
{
    public class DialogTests : OnDevice
    {
        /// <summary>
        /// Show calls take effect on the device's UI queue, so waiting for idle is what makes a new
        /// dialog visible to Describe, Dialogs and PressButton.
        /// </summary>
        static void Shown()
        {
            Device.WaitIdle();
        }

        [Fact]
        public void MessageDialogIsAnsweredThroughItsCallback()
        {
            var answers = new List<eDialogResponse>();
            // Each answer is added once through answers.Add, so the final list shows the order of
            // the answers.
            Handler.ShowMessageNonBlocking("Update", "Install now?", "Yes", "No", "", true, eDialogIcons.ALERT, answers.Add);
            Shown();
            Assert.Contains("dialog AlertDialog \"Update\": Install now?", Device.Describe());
            Device.PressButton("No");

            // Back cancels a dialog that allows it, and is ignored by one that does not.
            Handler.ShowMessageNonBlocking("Update", "Again?", "Yes", null, null, true, eDialogIcons.NONE, answers.Add);
            Shown();
            // This dialog allows cancelling, so Back closes it with a BACK answer.
            Device.Back();
            Handler.ShowMessageNonBlocking("Update", "Wait", "Yes", null, null, false, eDialogIcons.INFO, answers.Add);
            Shown();
            // This dialog does not allow cancelling, so Back leaves it open and gives no answer.
            // Closing it from code adds no answer either.
            Device.Back();
            Assert.Single(Device.Dialogs);
            Handler.CloseMessageNonBlocking();
            Shown();

            Assert.Empty(Device.Dialogs);
            Assert.Equal(new[] { eDialogResponse.NEGATIVE, eDialogResponse.BACK }, answers.ToArray());
        }

        [Fact]
        public void EditBoxHandsBackTheTypedText()
        {
            var answers = new List<string>();
            // The callback gets the pressed button's response and the text in the box.
            Handler.ShowEditBoxNonBlocking("Name", "old", "OK", "Cancel", false, true, false, (r, text) => answers.Add(r + ":" + text));
            Shown();
            Device.TypeInDialog("new name");
            Device.PressButton("OK");
            Handler.ShowEditBoxNonBlocking("Name", "old", "OK", "Cancel", "Skip", false, true, false, (r, text) => answers.Add(r + ":" + text));
            Shown();
            // The neutral button answers NEUTRAL with empty text, even though the box held "old".
            Device.PressButton("Skip");

            Assert.Equal(new[] { "POSITIVE:new name", "NEUTRAL:" }, answers);
        }

        [Fact]
        public void ChoiceDialogsReportTheChosenItems()
        {
            var items = new[] { "red", "green", "blue" };
            var answers = new List<string>();
            Handler.ShowSingleChoice("Colour", items, 0, "OK", "Cancel", true, false, (r, i) => answers.Add(r + ":" + i));
            Shown();
            Device.PickItem(2);
            // Picking item 2 and pressing OK gives "POSITIVE:2".
            Device.PressButton("OK");

            Handler.ShowMultiChoice("Colours", items, new[] { 0 }, "OK", "Cancel", true, (r, list) => answers.Add(r + ":" + string.Join(",", list)));
            Shown();
            Device.PickItem(2);
            // Item 0 started checked. Tapping 2 adds it and tapping 0 unchecks it, which leaves
            // only 2.
            Device.PickItem(0);
            Device.PressButton("OK");

            // A list that stays open takes the tap as its choice, and OK answers it.
            Handler.ShowListDialog("Colour", items, "OK", "Cancel", true, false, (r, i) => answers.Add(r + ":" + i));
            Shown();
            Device.PickItem(1);
            Device.PressButton("OK");

            // A list that closes on selection has no buttons: the tap itself answers.
            Handler.ShowListDialog("Colour", items, "OK", "Cancel", true, true, (r, i) => answers.Add(r + ":" + i));
            Shown();
            Assert.DoesNotContain("button", Device.Describe());
            // The tap answers POSITIVE with the index and closes the dialog, so no dialogs remain
            // at the end.
            Device.PickItem(1);

            Assert.Equal(new[] { "POSITIVE:2", "POSITIVE:2", "POSITIVE:1", "POSITIVE:1" }, answers);
            Assert.Empty(Device.Dialogs);
        }

        [Fact]
        public void DateAndTimePickersHandBackTheSetValues()
        {
            var picked = new List<DateTime>();
            Handler.ShowDatePicker("Date", new DateTime(2024, 5, 6), picked.Add);
            Shown();
            // Describe shows the month and day without leading zeros.
            Assert.Contains("date 2024-5-6", Device.Describe());
            Device.SetDate(new DateTime(2024, 12, 24));
            Device.PressButton("OK");
            Handler.ShowTimePicker("Time", new DateTime(2024, 5, 6, 8, 30, 0), picked.Add);
            Shown();
            Device.SetTime(13, 45);
            Device.PressButton("OK");

            // The time picker hands back only the set time on 1 January 1900. The date of the
            // starting value is not kept.
            Assert.Equal(new[] { new DateTime(2024, 12, 24), new DateTime(1900, 1, 1, 13, 45, 0) }, picked);
        }

        [Fact]
        public void ProgressDialogsShowUpdateAndClose()
        {
            Handler.ShowProgressBarDialog("Downloading");
            Shown();
            Handler.UpdateProgressBarDialog(40);
            Shown();
            // The progress is shown as 40 out of a maximum of 100.
            Assert.Contains("progress 40/100", Device.Describe());
            Device.Back();
            // Back does not close the progress dialog; only CloseProgressBarDialog does.
            Assert.Single(Device.Dialogs);
            Handler.CloseProgressBarDialog();
            Shown();
            Assert.Empty(Device.Dialogs);

            Handler.ShowProgressMessage("Logging in");
            Shown();
            Handler.UpdateProgressMessage("Loading groups");
            Shown();
            Assert.True(Handler.ProgressMessageVisible());
            Assert.Contains("Loading groups", Device.Describe());
            Handler.CloseProgressMessage();
            Shown();
            Assert.False(Handler.ProgressMessageVisible());

            // Added to an activity not yet created, the message has no dialog yet and is not visible.
            Handler.ActiveActivity = new TestActivity();
            Handler.ShowProgressMessage("Logging in");
            Shown();
            Assert.False(Handler.ProgressMessageVisible());
        }

        [Fact]
        public void QuickMessageIsToasted()
        {
            Handler.ShowQuickMessageNonBlocking("Saved");
            Shown();
            // The quick message appears as a toast and not as a dialog.
            Assert.Equal(new[] { "Saved" }, Device.Toasts);
        }
    }
}
