using System;
using System.Windows;
using System.Windows.Controls;
using Ozeki.MediaGateway;

namespace _03_Webphone_Silverlight_Web2SIP_calls
{
    public partial class MainPage : UserControl
    {
        // connection object to the media gateway
        private MediaConnection connection; 
        // audio stream that sends the microphone
        private MediaStreamSender streamSender; 
        // audio stream that receives the remote party's stream
        private MediaStreamReceiver streamReceiver; 
        // player object that plays the incoming call
        private AudioPlayer audioPlayer; 
        // microphone
        private Microphone microphone; 
        // phone state
        private PhoneState phoneState; 

        // Sets the phone state and updates the buttons
        public void setPhoneState(PhoneState newState)
        {
            switch (newState)
            {
                case PhoneState.Ready:
                    btnCall.IsEnabled = true;
                    btnStopCall.IsEnabled = true;
                    break;
                case PhoneState.InRinging:
                    btnCall.IsEnabled = true;
                    break;
                case PhoneState.OutRinging:
                    btnCall.IsEnabled = false;
                    break;
                case PhoneState.InCall:
                    btnCall.IsEnabled = false;
                    break;
            }
            phoneState = newState;
        }

        // Constructor of the Webphone GUI class
        public MainPage()
        {
            InitializeComponent();

            // create a connection object to the Media Gateway
            connection = new MediaConnection("localhost:4502/SIPGateway", 60000);
            // register an event handler that informs the phone when the connection was successful
            connection.ConnectionStateChanged += connection_ConnectionStateChanged;
            // connect to the Media Gateway
            connection.Connect();
        }

        /**
	    * This event handler tells if the connection to the server was successful.  
	    *
	    * @param sender Object the connection sends the event.
	    * @param e Argument passed by the connection object. This argument informs the phone application of the current state of the connection.
	    * @return void
	    */
        private void connection_ConnectionStateChanged(object sender, GenericEventArgs<ConnectionState> e)
        {
            switch (e.Item)
            {
                case ConnectionState.Success:
                    // connection was successful
                    this.txtboxInfo.Text = "Online";
                    // The field is set directly, not through setPhoneState, so both buttons stay
                    // disabled until OnSetReadyStatus enables them.
                    this.phoneState = PhoneState.Ready;
                    // create an Audio player that plays the received stream
                    audioPlayer = new AudioPlayer();
                    // make it possible to identify this object as a SIP Client object
                    connection.Client = this;
                    break;
                default:
                    // in any other case, disable the controll buttons
                    InvokeGUIThread(() =>
                    {
                        txtboxInfo.Text = "Connection failed.";
                        btnStopCall.IsEnabled = btnCall.IsEnabled = false;
                    });
                    break;
            }
        }

        private void btnCall_Click(object sender, RoutedEventArgs e)
        {
            // If permission is refused, nothing is sent and the phone state is unchanged. Streams
            // left from an earlier call are closed before a new call is placed or accepted.
            if (Microphone.GetPermissionToMicrophone())
            {
                ReleaseStreams();
                switch (this.phoneState)
                {
                    case PhoneState.InRinging:
                        // we are in a ringing state - we accept an incoming call
                        connection.InvokeOnConnection("Accept");
                        // after the call has been accepted we are in a call state
                        setPhoneState(PhoneState.InCall);
                        break;

                    case PhoneState.Ready:
                        // We have a call
                        this.connection.InvokeOnConnection("Call", this.txtDial.Text);
                        // update the status label
                        this.txtboxInfo.Text = "Outgoing call progress.";
                        // state that we are ringing
                        this.setPhoneState(PhoneState.OutRinging);
                        break;
                }
            }
            else
            {
                txtboxInfo.Text = "Please, add permission to access microphone.";
            }
        }

        private void btnStopCall_Click(object sender, RoutedEventArgs e)
        {
            // In Ready no request is sent and only the dial text is cleared, so Stop also works as
            // a clear key.
            switch (this.phoneState)
            {
                case PhoneState.InRinging:
                    // ringing - we are rejecting the incoming call
                    connection.InvokeOnConnection("Reject");
                    setPhoneState(PhoneState.Ready);
                    break;

                case PhoneState.InCall:
                case PhoneState.OutRinging:
                    // stop the call and jump to standby state
                    this.txtboxInfo.Text = "Call stop, ready to call.";
                    // we are stopping the call
                    connection.InvokeOnConnection("HangUp");
                    this.setPhoneState(PhoneState.Ready);
                    break;
            }
            // clear the input box
            this.txtDial.Text = "";
        }

        // buttons : 0-9, #, *
        private void btnNumpads_Click(object sender, RoutedEventArgs e)
        {
            Button button = sender as Button;
            if (button != null)
            {
                // Content is an object. Concatenation uses its string form, such as "7" or "#".
                txtDial.Text += button.Content;
            }
        }

        /**
	    * This callback method informs the web phone about the
	    * status of the connection. It is an important method
	    * in the Ozeki Media Gateway infrastructure. The callback
	    * method is used to make a bidirectional and easy to
	    * use communication between the server and the web
	    * phone.
	    * 
	    * @param isReady Identifies if the SIP client is online or not.
	    * @param name Username that has been registered in the SIP network.
	    * @return void
	    */
        public void OnSetReadyStatus(bool isReady, string name)
        {
            // Both buttons follow isReady whatever the current phoneState is.
            btnStopCall.IsEnabled = isReady;
            btnCall.IsEnabled = isReady;
            txtBClientID.Text = name;
            txtboxInfo.Text = isReady ? "Ready to call." : "Offline";
        }

        /**
	    * This callback method informs the web phone, that 
	    * there is an inbound call incoming from remote ID. 
	    * 
	    * @param remotePartyId Identification of the caller.
	    * @return void
	    */
        public void OnCallRequest(string remotePartyId)
        {
            // Entering InRinging enables Call, so the same button accepts the incoming call.
            setPhoneState(PhoneState.InRinging);
            InvokeGUIThread(() =>
                txtboxInfo.Text = "Call received from " + remotePartyId);
        }

        /**
	    * This callback method informs the Web phone to start
	    * a call between two participants by setting up RTP
	    * audio streams.
	    * 
	    * @param publishStreamName Identification of the publish stream.
	    * @param playStreamName Identification of the receiver stream.
	    * @return void
	    */
        public void OnInCall(string publishStreamName, string playStreamName)
        {
            // The microphone is published under the first name and the remote audio is played from
            // the second. audioPlayer is only created once the connection reports Connected.
            streamSender = new MediaStreamSender(connection);
            microphone = Microphone.GetMicrophone("default");
            streamSender.AttachMicrophone(microphone);
            streamSender.Publish(publishStreamName);
            // Start receiving a RTP audio stream from a remote party
            streamReceiver = new MediaStreamReceiver(connection);
            streamReceiver.AttachAudioPlayer(audioPlayer);
            streamReceiver.Play(playStreamName);
        }

        /**
	    * This callback method informs the Web phone about 
	    * the error occurred and inform the user about the 
	    * error in the GUI.
        * 
        * @param callError Type of the call error.
        * @return void
	    */
        public void OnCallErrorOccurred(CallError callError)
        {
            // Any call error returns the phone to Ready and shows the enum name, such as
            // "NotFound".
            InvokeGUIThread(() =>
            {
                txtboxInfo.Text = callError.ToString();
                setPhoneState(PhoneState.Ready);
            });
        }

        /**
	    * This callback method informs the Web phone about 
	    * the state of the call made from client and inform 
	    * the state in the GUI.
        * 
        * @param callState State of the call. (inCall, rejected, completed etc.)
        * @return void
	    */
        public void OnCallStateChanged(CallState callState)
        {
            InvokeGUIThread(() =>
            {
                this.txtboxInfo.Text = callState.ToString();
                // Only these states change the phone state. Others, such as Ringing or the held
                // states, only update the status text.
                switch (callState)
                {
                    case CallState.InCall:
                        setPhoneState(PhoneState.InCall);
                        break;
                    case CallState.Rejected:
                    case CallState.Cancelled:
                    case CallState.Busy:
                        setPhoneState(PhoneState.Ready);
                        this.txtDial.Text = "";
                        break;
                    // Only Completed closes the streams here. The other end states leave them as
                    // they are.
                    case CallState.Completed:
                        setPhoneState(PhoneState.Ready);
                        this.txtDial.Text = "";
                        ReleaseStreams();
                        break;
                }
            });
        }

        private void ReleaseStreams()
        {
            // Both fields are null until the first OnInCall, so this is safe to call before any
            // call has started.
            if (streamSender != null)
            {
                streamSender.Close();
            }
            if (streamReceiver != null)
            {
                streamReceiver.Close();
            }
        }

        // Invoke for GUI controlls
        private void InvokeGUIThread(Action action)
        {
            // BeginInvoke queues the action and returns at once, so it runs later on the UI
            // thread, not before this method returns.
            Dispatcher.BeginInvoke(action);
        }
    }

    // Call errors
    public enum CallError
    {
        NotFound = 0,
        Unavailable = 1,
        UnknownError = 2
    }

    // Call states
    public enum CallState
    {
        Created = 0,
        Setup = 1,
        Error = 2,
        Ringing = 3,
        RingingWithEarlyMedia = 4,
        LocalHeld = 5,
        RemoteHeld = 6,
        Transferring = 7,
        InCall = 8,
        Completed = 9,
        Rejected = 10,
        Cancelled = 11,
        Busy = 12
    }

    // Phone states
    public enum PhoneState { Ready, InCall, OutRinging, InRinging }
}
