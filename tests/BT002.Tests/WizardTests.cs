/*
 * Runs the BT002 wizard end to end: each test feeds page events as text lines to the assembly's
 * entry point, collects every line written to standard output and compares them with the expected
 * page answers and the final runtime install command line. RunWizard swaps the console and clears
 * the static carrier value before each run, and ViewState builds the typed checkbox JSON the
 * handlers read. A handler's exception comes out as an "error: " line, and later input lines are
 * still read.
 */
using System;
using System.IO;
using System.Linq;
using BT002.EventHandlers;
using GenericSetup.EventHandlers;
using Xunit;

namespace BT002.Tests
{
    /// <summary>
    /// Starts BT002 through its own entry point with page events on standard input. The tests stay
    /// in one class, so that they run one at a time while they redirect the console.
    /// </summary>
    public class WizardTests
    {
        /// <summary>
        /// The answer BaseEventHandler's Answer serializes: success with no view state.
        /// </summary>
        private const string Answer = "{\"Succeed\":true,\"ViewState\":null}";

        [Fact]
        public void Page1LoadsEmptyAndWritesItsDigitsIntoTheDefault()
        {
            // Page 1's LOAD comes before any GO_NEXT, so it is expected to answer with an empty
            // control set.
            var output = RunWizard(
                "SettingEventHandler1 LOAD",
                "SettingEventHandler1 GO_NEXT " + ViewState(true, false, true));

            // The expected digits differ from the bundle default, 0000000101100000, only in their
            // last four, 0110.
            Assert.Equal(new[]
            {
                "{\"Succeed\":true,\"ViewState\":{\"Controls\":{}}}",
                Answer,
                "RuntimeInstallCommandLine: 0000000101100110",
            }, output);
        }

        [Fact]
        public void Page2KeepsPage1Digits()
        {
            var output = RunWizard(
                "SettingEventHandler1 GO_NEXT " + ViewState(true, false, true),
                "SettingEventHandler2 GO_NEXT " + ViewState(true, true, false, true, false));

            // The expected value still ends in 0110, the digits page 1 wrote, while earlier digits
            // change.
            Assert.Equal("RuntimeInstallCommandLine: 0110010101000110", output.Last());
        }

        [Fact]
        public void LoadAnswersTheChoicesCachedByGoBackAndGoNext()
        {
            // Each LOAD sends a view state unlike the one sent just before on the same page.
            var output = RunWizard(
                "SettingEventHandler2 GO_BACK " + ViewState(true, false, false, false, false),
                "SettingEventHandler2 LOAD " + ViewState(false, false, false, false, false),
                "SettingEventHandler1 GO_NEXT " + ViewState(false, true, false),
                "SettingEventHandler1 LOAD " + ViewState(true, true, true));

            // Each LOAD is expected to answer with the choices from the earlier GO_BACK or
            // GO_NEXT, not with its own view state.
            Assert.Equal(new[]
            {
                Answer,
                "{\"Succeed\":true,\"ViewState\":{\"Controls\":{\"CheckBox1\":{\"Checked\":true},\"CheckBox2\":{\"Checked\":false},\"CheckBox3\":{\"Checked\":false},\"CheckBox4\":{\"Checked\":false},\"CheckBox5\":{\"Checked\":false}}}}",
                Answer,
                "{\"Succeed\":true,\"ViewState\":{\"Controls\":{\"CheckBox1\":{\"Checked\":false},\"CheckBox2\":{\"Checked\":true},\"CheckBox3\":{\"Checked\":false}}}}",
                "RuntimeInstallCommandLine: 0000000101101000",
            }, output);
        }

        [Fact]
        public void CloseRequestAndCancelGoOnWhileCloseAndAcceptEndTheWizard()
        {
            var output = RunWizard(
                "SettingEventHandler1 CLOSE_REQUEST",
                "SettingEventHandler1 CLOSE_CANCELED",
                "SettingEventHandler1 GO_NEXT " + ViewState(true, true, true),
                "SettingEventHandler1 CLOSE",
                "SettingEventHandler1 LOAD");

            // CLOSE_REQUEST and CLOSE_CANCELED only answer, but CLOSE ends the input loop, so the
            // final LOAD is never read and gives no fifth answer.
            Assert.Equal(new[] { Answer, Answer, Answer, Answer, "RuntimeInstallCommandLine: 0000000101101110" }, output);

            // After ACCEPT the LOAD is expected to go unanswered, and with no GO_NEXT the command
            // line stays null and prints empty.
            output = RunWizard("SettingEventHandler2 ACCEPT", "SettingEventHandler2 LOAD");

            Assert.Equal(new[] { Answer, "RuntimeInstallCommandLine: " }, output);
        }

        [Fact]
        public void ViewStateNamingATypeOutsideTheAllowedSetIsRefused()
        {
            // Each line names a type in "$type": a process, a list of processes, then a dictionary
            // of DOM controls.
            var output = RunWizard(
                "SettingEventHandler1 GO_NEXT {\"Controls\":{\"CheckBox1\":{\"$type\":\"System.Diagnostics.Process, System.Diagnostics.Process\"}}}",
                "SettingEventHandler2 GO_NEXT {\"$type\":\"System.Collections.Generic.List`1[[System.Diagnostics.Process, System.Diagnostics.Process]], System.Private.CoreLib\"}",
                "SettingEventHandler2 GO_NEXT {\"Controls\":{\"$type\":\"System.Collections.Generic.Dictionary`2[[System.String, System.Private.CoreLib],[GenericSetup.DOM.IDOMBase, GenericSetup]], System.Private.CoreLib\"}}");

            Assert.StartsWith("error: Type specified in JSON 'System.Diagnostics.Process, System.Diagnostics.Process' is not allowed", output[0]);
            Assert.StartsWith("error: Type specified in JSON 'System.Collections.Generic.List`1[[System.Diagnostics.Process", output[1]);
            // A dictionary of DOM controls is allowed; the empty one then lacks the checkboxes.
            Assert.Equal("error: The given key 'CheckBox1' was not present in the dictionary.", output[2]);
            // No GO_NEXT got through, so the carrier value stays null.
            Assert.Equal("RuntimeInstallCommandLine: ", output[3]);
        }

        [Fact]
        public void MissingCheckBoxOrUnknownActionGivesAnErrorAndTheWizardGoesOn()
        {
            // Page 2 gets only four checkboxes, then an action name no page sends.
            var output = RunWizard(
                "SettingEventHandler2 GO_NEXT " + ViewState(true, true, true, true),
                "SettingEventHandler2 FINISH",
                "SettingEventHandler1 GO_NEXT " + ViewState(true, false, true));

            // Both failures are caught per line, so page 1's GO_NEXT still runs and sets the
            // digits.
            Assert.Equal(new[]
            {
                "error: The given key 'CheckBox5' was not present in the dictionary.",
                "error: The given key 'FINISH' was not present in the dictionary.",
                Answer,
                "RuntimeInstallCommandLine: 0000000101100110",
            }, output);
        }

        /// <summary>
        /// A view state with CheckBox1, CheckBox2, ... checked as given, typed as the page types them.
        /// </summary>
        private static string ViewState(params bool[] checks)
        {
            // The index starts at zero, so the first flag becomes CheckBox1.
            var controls = checks.Select((check, i) => "\"CheckBox" + (i + 1)
                + "\":{\"$type\":\"GenericSetup.DOM.DOMCheckBox, GenericSetup\",\"Checked\":" + (check ? "true" : "false") + "}");
            return "{\"Controls\":{" + string.Join(",", controls) + "}}";
        }

        private static string[] RunWizard(params string[] lines)
        {
            // The carrier value is static and outlives a run; without this, digits from an earlier
            // test would reach the final line.
            CarrierService.RuntimeInstallCommandLine = null;
            var input = Console.In;
            var output = Console.Out;
            var writer = new StringWriter();
            // The lines are joined with "\n", which ReadLine splits back into one event each; the
            // input's end also ends the loop.
            Console.SetIn(new StringReader(string.Join("\n", lines)));
            Console.SetOut(writer);
            try
            {
                // The entry point is called with no arguments, as a user would start the program.
                typeof(SettingEventHandler1).Assembly.EntryPoint.Invoke(null, new object[] { new string[0] });
            }
            finally
            {
                // The console is restored even when the entry point throws, so later tests and the
                // runner write to the real streams.
                Console.SetIn(input);
                Console.SetOut(output);
            }
            // Empty entries are removed, so a trailing newline adds no blank element; the final
            // line keeps its prefix even when the value is null.
            return writer.ToString().Split(new[] { Environment.NewLine }, StringSplitOptions.RemoveEmptyEntries);
        }
    }
}
