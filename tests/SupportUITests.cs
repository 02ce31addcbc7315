/*
 * Checks the support UIs that an event asks for with GiveUserInterface: console output, a WinForms
 * popup, a UI registered through Manager, and the warning when the asked-for UI is not loaded. It
 * also checks that an exception thrown in a WinForms Load handler reaches the server as unhandled.
 * Each UI test checks two steps in order: what is shown when the event fires, then the support id
 * once the server has assigned one. WaitUntil pumps window messages, which lets forms update while
 * a test waits.
 */
using System;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using RedSupport1.Shared;
using RedSupport1.Shared.StandardEnums;
using RedSupport1.Shared.SupportUI;
using Xunit;
using static RedSupport.Tests.TestService;

namespace RedSupport.Tests
{
    [Collection("RedSupport")]
    public class SupportUITests
    {
        [Fact]
        public void ConsoleUIPrintsTheEventThenItsSupportId()
        {
            string text = "console " + Guid.NewGuid();
            TextWriter console = Console.Out;
            StringWriter output = new StringWriter();
            // Wrapped with TextWriter.Synchronized so that writes from more than one thread are
            // serialized.
            Console.SetOut(TextWriter.Synchronized(output));
            try
            {
                RedSupportEvent evt = new RedSupportEvent().Classify(EventLevel.UserError, EventType.UserInputValidation)
                    .SetText(text).GiveUserInterface(UserInterfaceType.ConsoleSupportUI);
                evt.Fire();
                // This is checked right after Fire, with no wait, so the event text must be
                // printed before any id exists.
                Assert.Contains("UserError: " + text, output.ToString());
                // The support id line only appears once the server's id has come back and is
                // positive.
                WaitUntil(() => evt.SupportId > 0 && output.ToString().Contains("support id " + evt.SupportId));
            }
            finally
            {
                Console.SetOut(console);
            }
            // An event shown to the user arrives with outcomeUserWarned set, unlike the plain
            // event in EventTests.
            Assert.True(WaitFor(e => e.eventText == text).outcomeUserWarned);
        }

        [Fact]
        public void WinFormsPopupShowsTheEventThenItsSupportId()
        {
            string text = "popup " + Guid.NewGuid();
            RedSupportEvent evt = new RedSupportEvent().SetText(text).GiveUserInterface(UserInterfaceType.WinFormsSupportUI);
            evt.Fire();

            // Single fails if more than one popup is open, so each test closes its popup in
            // finally.
            Form popup = Application.OpenForms.Cast<Form>().Single(f => f.GetType().Name == "RedSupportPopup");
            try
            {
                Assert.True(popup.Visible);
                Assert.Contains(popup.Controls.Cast<Control>(), c => c.Text == text);
                // The popup's controls must change to show the id. The DoEvents calls in WaitUntil
                // let the form process that change.
                WaitUntil(() => evt.SupportId > 0 && popup.Controls.Cast<Control>().Any(c => c.Text.Contains("support id " + evt.SupportId)));
            }
            finally
            {
                popup.Close();
            }
        }

        [Fact]
        public void RegisteredUIGetsBothCallsAndAMissingUIIsReported()
        {
            RecordingUI ui = new RecordingUI();
            Manager.Register(UserInterfaceType.WpfSupportUI, ui);
            RedSupportEvent shown = new RedSupportEvent().SetText("registered").GiveUserInterface(UserInterfaceType.WpfSupportUI);
            shown.Fire();
            // The test waits for the id call and then requires that the fired call also got the
            // same event.
            WaitUntil(() => ui.Assigned == shown);
            Assert.Same(shown, ui.Fired);

            string text = "missing " + Guid.NewGuid();
            new RedSupportEvent().SetText(text).GiveUserInterface(UserInterfaceType.WebSupportUI).Fire();
            // WebSupportUI was never registered, so a warning names it and the method that fired
            // the event. The event itself still arrives.
            var warning = WaitFor(e => e.eventText == "Default support UI of WebSupportUI specified - but not loaded"
                && e.sourceCodeRef.method == nameof(RegisteredUIGetsBothCallsAndAMissingUIIsReported));
            Assert.Equal(EventCodes.RedSupport_SupportUINotLoaded.ToString(), DataOf(warning, DataType.EventCode));
            Assert.Equal("WarningUnexpected", warning.eventLevel);
            WaitFor(e => e.eventText == text);

            // Auto as the default UI names no UI to show: reported as not loaded
            System.Reflection.FieldInfo defaultUiType = ClientField("defaultUiType");
            // The default UI is set to Auto through reflection, then put back to the
            // ConsoleSupportUI that the fixture started with. Other tests rely on that default.
            defaultUiType.SetValue(RedSupportClient.DefaultSharedInstance, UserInterfaceType.AutoSupportUI);
            try
            {
                new RedSupportEvent().SetText(text + " auto").GiveUserInterface(UserInterfaceType.AutoSupportUI).Fire();
            }
            finally
            {
                defaultUiType.SetValue(RedSupportClient.DefaultSharedInstance, UserInterfaceType.ConsoleSupportUI);
            }
            // Auto as the default names no UI to show, so the warning reports AutoSupportUI as not
            // loaded.
            WaitFor(e => e.eventText == "Default support UI of AutoSupportUI specified - but not loaded");
            WaitFor(e => e.eventText == text + " auto");
        }

        [Fact]
        public void ExceptionInAWinFormsHandlerIsReportedAsUnhandled()
        {
            string text = "unhandled " + Guid.NewGuid();
            Form form = new Form();
            form.Load += (s, e) =>
            {
                // Close is posted before the throw, so the message loop ends and Application.Run
                // returns once the exception has been handled.
                form.BeginInvoke(new Action(form.Close));
                throw new InvalidOperationException(text);
            };
            Application.Run(form);
            // ClearPurge here assumes the unhandled-exception path leaves the shared client in
            // purge. Clearing it lets the wait below and the later tests work.
            ClearPurge();

            var entry = WaitFor(e => e.eventText == text);
            Assert.Equal("Error", entry.eventLevel);
            Assert.Equal("UnhandledException", entry.eventType);
            Assert.True(entry.outcomeUserWarned);
        }

        /// <summary>
        /// Keeps the last event passed to each callback. The fields are volatile so that the test's
        /// polling loop reads fresh values.
        /// </summary>
        private class RecordingUI : ISupportUI
        {
            public volatile RedSupportEvent Fired;
            public volatile RedSupportEvent Assigned;

            public void EventFired(RedSupportEvent e)
            {
                Fired = e;
            }

            public void EventAssignedSupportId(RedSupportEvent e)
            {
                Assigned = e;
            }
        }
    }
}
