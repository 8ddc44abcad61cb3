/*
 * Drives the SIP client page through Phone and Gateway objects and checks the text of named
 * elements such as TBlockCallInfo and TBlockConnection, or lines in the gateway's output. Each
 * test builds its own gateway and phones in nested using blocks, so nothing carries over between
 * tests. Two-party tests register 1000 first and 1001 second, so 1001 is always the caller, which
 * matches the "Incoming call from 1001" text. Registered, Dial and Answer hold the shared steps.
 * The last two tests construct App and MainPage directly and read private fields by reflection.
 */
using System;
using System.Reflection;
using System.Text.RegularExpressions;
using System.Windows;
using SilverlightSIPClient;
using Xunit;

namespace Tests
{
    /// <summary>002's jobs, in the host against the gateway stand-in.</summary>
    public class SipClientTests
    {
        const string App = "SilverlightSIPClient.dll";

        /// <summary>
        /// Starts the app with any extra options and waits until TBlockUserName shows userName. The
        /// name is never passed to Start, so callers must open phones in the order the lines are
        /// expected: 1000, then 1001, then 1002.
        /// </summary>
        static Phone Registered(string userName, string options = "")
        {
            Phone phone = Phone.Start(App, options);
            phone.Expect("TBlockUserName", userName);
            return phone;
        }

        /// <summary>
        /// Clicks each character of number as a key, then Pick up to place the call; for "1000"
        /// that is four key clicks and then Pick up.
        /// </summary>
        static void Dial(Phone phone, string number)
        {
            foreach (char key in number) phone.Send("click " + key);
            phone.Send("click Pick up");
        }

        /// <summary>Line 1001 calls line 1000, which picks up.</summary>
        static void Answer(Phone callee, Phone caller)
        {
            Dial(caller, "1000");
            callee.Expect("TBlockCallInfo", "Incoming call from 1001");
            callee.Send("click Pick up");
            // Waiting for the caller's InCall as well means both sides have settled before the
            // test goes on.
            caller.Expect("TBlockCallInfo", "InCall");
        }

        [Fact]
        public void ConnectShowsOnlineAndTheRegisteredLine()
        {
            // The gateway is created before the phone, so the phone has something to register
            // with.
            using (new Gateway())
            using (Phone phone = Registered("1000"))
            {
                phone.Expect("TBlockConnection", "Online");
                phone.Expect("TBlockCallInfo", "Registration success");
            }
        }

        [Fact]
        public void NoGatewayShowsConnectionFailedAndOffline()
        {
            // No Gateway exists here, so the phone's connection attempt has nothing to reach.
            using (Phone phone = new Phone(App))
            {
                phone.Expect("TBlockCallInfo", "Connection failed");
                phone.Expect("TBlockConnection", "Offline");
            }
        }

        [Fact]
        public void GatewayPastItsLineLimitGivesTheConnectionLimitMessage()
        {
            // The three registered lines stay open while the fourth phone connects, which puts it
            // past the gateway's limit.
            using (new Gateway())
            using (Registered("1000"))
            using (Registered("1001"))
            using (Registered("1002"))
            using (Phone fourth = new Phone(App))
            {
                fourth.WaitFor("MessageBox: Connection limit");
                fourth.Expect("TBlockCallInfo", "Connection failed");
            }
        }

        [Fact]
        public void KeysBuildTheNumberByTheirTags()
        {
            using (Phone phone = new Phone(App))
            {
                // Each click names a key label, and the number field shows them joined in click
                // order.
                phone.Send("click 1", "click *", "click 0", "click #");
                phone.Expect("TBlockCalledNumber", "1*0#");
            }
        }

        [Fact]
        public void PickUpWithABlankNumberDialsNothing()
        {
            using (Gateway gateway = new Gateway())
            using (Phone phone = Registered("1000"))
            {
                // With no digits entered, Pick up must leave the registration text in place and
                // add no "-> Call" line to the gateway output.
                phone.Send("click Pick up");
                phone.Expect("TBlockCallInfo", "Registration success");
                Assert.DoesNotContain("-> Call", gateway.Output);
            }
        }

        [Fact]
        public void PickUpDialsAndAcceptsTheIncomingCall()
        {
            using (new Gateway())
            using (Phone callee = Registered("1000"))
            using (Phone caller = Registered("1001"))
            {
                Dial(caller, "1000");
                // The caller reaches ProgressReceived before the callee is asked to answer.
                caller.Expect("TBlockCallInfo", "ProgressReceived");
                callee.Expect("TBlockCallInfo", "Incoming call from 1001");
                callee.Send("click Pick up");
                callee.Expect("TBlockCallInfo", "InCall");
                caller.Expect("TBlockCallInfo", "InCall");
            }
        }

        [Fact]
        public void RefusedMicrophoneShowsCheckYourMicrophone()
        {
            using (new Gateway())
            using (Phone phone = Registered("1000", "--deny-mic"))
            {
                // Tests rely on --deny-mic to refuse the microphone, so dialling ends at the
                // microphone message instead of a call.
                Dial(phone, "1001");
                phone.Expect("TBlockCallInfo", "Check your microphone");
            }
        }

        [Fact]
        public void HangUpEndsTheCallOrRejectsTheIncomingOneAndClearsTheNumber()
        {
            using (new Gateway())
            using (Phone callee = Registered("1000"))
            using (Phone caller = Registered("1001"))
            {
                Answer(callee, caller);
                // Hang up during a call clears the dialled number and ends the call on both sides;
                // further down, Hang up on a ringing incoming call rejects it for the caller.
                caller.Send("click Hang up");
                caller.Expect("TBlockCalledNumber", "");
                callee.Expect("TBlockCallInfo", "Completed");
                caller.Expect("TBlockCallInfo", "Completed");
                Dial(caller, "1000");
                callee.Expect("TBlockCallInfo", "Incoming call from 1001");
                callee.Send("click Hang up");
                caller.Expect("TBlockCallInfo", "Rejected");
            }
        }

        [Fact]
        public void CallToAnUnknownNumberShowsNotFound()
        {
            using (new Gateway())
            using (Phone phone = Registered("1000"))
            {
                Dial(phone, "1234");
                phone.Expect("TBlockCallInfo", "NotFound");
            }
        }

        [Fact]
        public void KeysInACallSendDtmfToTheOtherParty()
        {
            using (Gateway gateway = new Gateway())
            using (Phone callee = Registered("1000"))
            using (Phone caller = Registered("1001"))
            {
                Answer(callee, caller);
                caller.Send("click 7");
                // The expected text ends with a space, and it must match exactly.
                callee.Expect("TBlockCallInfo", "DTMF signal received: 7 ");
                // The gateway logs StopDtmf from 1001 for the same key after it is pressed.
                gateway.WaitFor("1001 -> StopDtmf 7");
            }
        }

        [Fact]
        public void DisplayShowsTheTime()
        {
            // Only the shape is checked: two digits, a colon, two digits (for example 09:05), not
            // the actual clock value.
            using (Phone phone = new Phone(App))
                Assert.Matches(new Regex(@"^\d\d:\d\d$"), phone.Text("TBlockTime"));
        }

        [Fact]
        public void LinkNavigatesInANewWindow()
        {
            using (Phone phone = new Phone(App))
            {
                phone.Send("click hyperBtn");
                phone.WaitFor("Navigate: http://www.vendor-home.example/ _blank");
            }
        }

        [Fact]
        public void StoppedGatewayShowsConnectionClosed()
        {
            using (Gateway gateway = new Gateway())
            using (Phone phone = Registered("1000"))
            {
                // Disposing inside the using block stops the gateway while the phone is still
                // alive; the using then disposes it again at the end.
                gateway.Dispose();
                phone.Expect("TBlockCallInfo", "Connection closed");
                phone.Expect("TBlockConnection", "Offline");
            }
        }

        [Fact]
        public void UnhandledExceptionIsReportedThroughEval()
        {
            // The expected prefix keeps the single quotes around quote as written inside the
            // double-quoted Error text.
            Assert.Contains("Eval: throw new Error(\"Unhandled Error in Silverlight Application Broken 'quote'", UI.ReportOfUnhandledException(() => new SilverlightSIPClient.App()));
        }

        [Fact]
        public void CallStatesBeforeProgressReceivedEndTheCallAndInCallStartsIt()
        {
            // Constructing App sets Application.Current, which the next lines need for RootVisual.
            new SilverlightSIPClient.App();
            MainPage page = new MainPage();
            Application.Current.RootVisual = page;
            // Both phoneState and sipClient are private fields read by name, so renaming either
            // breaks this test.
            FieldInfo state = typeof(MainPage).GetField("phoneState", BindingFlags.NonPublic | BindingFlags.Instance);
            SIPClient client = (SIPClient)typeof(MainPage).GetField("sipClient", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(page);
            client.OnCallStateChanged(CallState.InCall);
            Assert.Equal(PhoneState.InCall, state.GetValue(page));
            // Rejected must leave phoneState at InCall, while Error must return it to Normal.
            client.OnCallStateChanged(CallState.Rejected);
            Assert.Equal(PhoneState.InCall, state.GetValue(page));
            client.OnCallStateChanged(CallState.Error);
            Assert.Equal(PhoneState.Normal, state.GetValue(page));
            // Drain is called last, after every state change has been made.
            UI.Drain();
        }
    }
}
