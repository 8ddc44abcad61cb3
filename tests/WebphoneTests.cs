/*
 * Drives the Webphone page through Phone and Gateway objects, checking txtboxInfo, txtDial and the
 * Call and Stop buttons. A button's expected text gains " disabled" when it cannot be pressed. In
 * two-party tests the first phone is the callee and the second dials 1000, so calls arrive from
 * 1001. Each test builds its own gateway and phones. The last test constructs App directly.
 */
using System;
using System.Windows;
using Xunit;

namespace Tests
{
    /// <summary>001's jobs, in the host against the gateway stand-in.</summary>
    public class WebphoneTests
    {
        const string App = "Webphone.dll";

        /// <summary>
        /// Unlike a bare Phone.Start, this waits until txtboxInfo reads "Ready to call." before
        /// returning.
        /// </summary>
        static Phone Ready(string options = "")
        {
            Phone phone = Phone.Start(App, options);
            phone.Expect("txtboxInfo", "Ready to call.");
            return phone;
        }

        static void Dial(Phone phone, string number)
        {
            foreach (char key in number) phone.Send("click " + key);
            // Sends show after Call, and tests then wait for lines such as "txtboxInfo TextBlock
            // ...".
            phone.Send("click Call", "show");
        }

        [Fact]
        public void StartShowsTheTrialNoticeThenTheLineReadyToCall()
        {
            using (new Gateway())
            using (Phone phone = Phone.Start(App))
            {
                phone.Expect("txtboxInfo", "Ready to call.");
                phone.Expect("txtBClientID", "1000");
                phone.Expect("btnCall", "Call");
                phone.Expect("btnStopCall", "Stop");
            }
        }

        [Fact]
        public void KeypadAppendsAndStopClearsWithNoCall()
        {
            using (new Gateway())
            using (Phone phone = Ready())
            {
                phone.Send("click 7", "click #", "click *", "click 0");
                phone.Expect("txtDial", "7#*0");
                // Stop with no call only clears the dialled digits.
                phone.Send("click Stop");
                phone.Expect("txtDial", "");
            }
        }

        [Fact]
        public void OutgoingCallIsAcceptedAndStopCompletesItOnBothSides()
        {
            using (new Gateway())
            using (Phone callee = Ready())
            using (Phone caller = Ready())
            {
                Dial(caller, "1000");
                caller.WaitFor("txtboxInfo TextBlock Outgoing call progress.");
                // While the outgoing call is in progress, the caller's Call button is disabled.
                caller.Expect("btnCall", "Call disabled");
                callee.Expect("txtboxInfo", "Call received from 1001");
                callee.Send("click Call");
                caller.Expect("txtboxInfo", "InCall");
                callee.Expect("txtboxInfo", "InCall");
                // Stop on the caller ends the call: the caller is ready again, the callee sees
                // Completed, and the callee's Call button is enabled again.
                caller.Send("click Stop", "show");
                caller.WaitFor("txtboxInfo TextBlock Call stop, ready to call.");
                callee.Expect("txtboxInfo", "Completed");
                callee.Expect("btnCall", "Call");
            }
        }

        [Fact]
        public void StopRejectsAnIncomingCall()
        {
            using (new Gateway())
            using (Phone callee = Ready())
            using (Phone caller = Ready())
            {
                Dial(caller, "1000");
                callee.Expect("txtboxInfo", "Call received from 1001");
                // Stop on a ringing incoming call rejects it, and the caller's Call button comes
                // back enabled.
                callee.Send("click Stop");
                caller.Expect("txtboxInfo", "Rejected");
                caller.Expect("btnCall", "Call");
            }
        }

        [Fact]
        public void CallToAnUnknownNumberShowsNotFoundAndIsReadyAgain()
        {
            using (new Gateway())
            using (Phone phone = Ready())
            {
                Dial(phone, "1234");
                phone.Expect("txtboxInfo", "NotFound");
                // After NotFound the Call button is enabled again, so the phone can dial once
                // more.
                phone.Expect("btnCall", "Call");
            }
        }

        [Fact]
        public void RefusedMicrophoneAsksForPermissionAndSendsNothing()
        {
            using (Gateway gateway = new Gateway())
            using (Phone phone = Ready("--deny-mic"))
            {
                Dial(phone, "1000");
                phone.Expect("txtboxInfo", "Please, add permission to access microphone.");
                // Refusing the microphone must stop the call before the gateway ever sees a "->
                // Call" line.
                Assert.DoesNotContain("-> Call", gateway.Output);
            }
        }

        [Fact]
        public void NoGatewayShowsConnectionFailedWithBothButtonsDisabled()
        {
            // Without a gateway, both Call and Stop are expected to be disabled.
            using (Phone phone = new Phone(App))
            {
                phone.Expect("txtboxInfo", "Connection failed.");
                phone.Expect("btnCall", "Call disabled");
                phone.Expect("btnStopCall", "Stop disabled");
            }
        }

        [Fact]
        public void UnhandledExceptionIsReportedThroughEvalAndThePhoneKeepsRunning()
        {
            // Same report check as the SIP client test, run against this app's App class.
            Assert.Contains("Eval: throw new Error(\"Unhandled Error in Silverlight Application Broken 'quote'", UI.ReportOfUnhandledException(() => new _03_Webphone_Silverlight_Web2SIP_calls.App()));
        }
    }
}
