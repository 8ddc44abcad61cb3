/*
 * Wraps one MediaConnection to a SIP gateway and makes this object the connection's Client.
 * Commands such as Call, HangUp, Accept and DTMF go out by name through InvokeOnConnection. The
 * server answers through the public On methods, which mostly pass the value on as events. Connect
 * has to run before any command is sent. OnInCall opens a microphone sender and a player receiver
 * on stream names chosen by the server. A Completed call state closes both streams before
 * subscribers are told.
 */
using System;
using Ozeki.MediaGateway;

namespace SilverlightSIPClient
{
    public class SIPClient
    {
        private MediaConnection mediaConnection;

        private MediaStreamSender mediaStreamSender;

        private MediaStreamReceiver mediaStreamReceiver;

        private Microphone microphone;

        private AudioPlayer audioPlayer;

        public event EventHandler<GenericEventArgs<ConnectionState>> ConnectionStateChanged;
        public event EventHandler<GenericEventArgs<RegistrationState>> RegistrationStateChanged;
        public event EventHandler<GenericEventArgs<CallState>> CallStateChanged;
        public event EventHandler<GenericEventArgs<CallError>> CallErrorOccurred;
        public event EventHandler<GenericEventArgs<PhoneLineState>> PhoneLineStateChanged;
        public event EventHandler<GenericEventArgs<string>> SIPUserNameReceived;
        public event EventHandler<GenericEventArgs<int>> DTMFReceived;
        public event EventHandler<GenericEventArgs<string>> IncomingCall;

        public SIPClient(Microphone microphone, AudioPlayer audioPlayer)
        {
            this.microphone = microphone;
            this.audioPlayer = audioPlayer;

            // The gateway address is fixed here and cannot be changed by callers.
            mediaConnection = new MediaConnection("localhost:4502/SIPGateway", 60000);
            // The callback section below depends on this assignment to receive calls from the
            // server.
            mediaConnection.Client = this;

            mediaConnection.ConnectionStateChanged += mediaConnection_ConnectionStateChanged;
        }

        public void Connect()
        {
            mediaConnection.Connect();
        }

        public void Call(string dialNumber)
        {
            // The command name is a plain string, so the compiler cannot catch a misspelling.
            mediaConnection.InvokeOnConnection("Call", dialNumber);
        }

        public void HangUp()
        {
            mediaConnection.InvokeOnConnection("HangUp");
        }

        public void Accept()
        {
            mediaConnection.InvokeOnConnection("Accept");
        }

        public void Reject()
        {
            mediaConnection.InvokeOnConnection("Reject");
        }

        public void StartDtmf(int dtmf)
        {
            mediaConnection.InvokeOnConnection("StartDtmf", dtmf);
        }

        public void StopDtmf(int dtmf)
        {
            mediaConnection.InvokeOnConnection("StopDtmf", dtmf);
        }

       
        // ********************************************************** //
        // *** Client functions callable from server (Callbacks) **** //
        // ********************************************************** //

        public void OnCallStateChanged(CallState callState)
        {
            // Streams close before handlers run, so a Completed handler sees no active sender or
            // receiver. Rejected, Busy and Cancelled do not close them here.
            if (callState == CallState.Completed)
                CloseStreams();
            if (CallStateChanged != null) 
				CallStateChanged(this, new GenericEventArgs<CallState>(callState));
        }

        public void OnCallErrorOccurred(CallError callError)
        {
            // Copying the delegate to a local means it cannot turn null between the check and the
            // call if a handler unsubscribes on another thread.
            EventHandler<GenericEventArgs<CallError>> handler = CallErrorOccurred;
            if (handler != null) handler(this, new GenericEventArgs<CallError>(callError));
        }

        public void OnRegistrationStateChanged(RegistrationState registrationState)
        {
            EventHandler<GenericEventArgs<RegistrationState>> handler = RegistrationStateChanged;
            if (handler != null) handler(this, new GenericEventArgs<RegistrationState>(registrationState));
        }

        public void OnPhoneLineStateChanged(PhoneLineState phoneLineState)
        {
            EventHandler<GenericEventArgs<PhoneLineState>> handler = PhoneLineStateChanged;
            if (handler != null) handler(this, new GenericEventArgs<PhoneLineState>(phoneLineState));
        }

        public void OnInCall(string publishStreamName, string playStreamName)
        {
            // Each in-call notification builds a new sender and receiver, and only CloseStreams
            // closes and clears them.
            mediaStreamSender = new MediaStreamSender(mediaConnection);
            mediaStreamSender.AttachMicrophone(microphone);
            // The server supplies both names: this client publishes its microphone under one name
            // and plays the other party's audio from the other.
            mediaStreamSender.Publish(publishStreamName);

            mediaStreamReceiver = new MediaStreamReceiver(mediaConnection);
            mediaStreamReceiver.AttachAudioPlayer(audioPlayer);
            mediaStreamReceiver.Play(playStreamName);
        }

        public void OnIncomingCall(string phoneNumber)
        {
            EventHandler<GenericEventArgs<string>> handler = IncomingCall;
            if (handler != null) handler(this, new GenericEventArgs<string>(phoneNumber));
        }

        public void OnRegisteredUserNameReceived(string username)
        {
            EventHandler<GenericEventArgs<string>> handler = SIPUserNameReceived;
            if (handler != null) handler(this, new GenericEventArgs<string>(username));
        }

        public void OnDTMFReceived(int dtmfSign)
        {
            EventHandler<GenericEventArgs<int>> handler = DTMFReceived;
            if (handler != null) handler(this, new GenericEventArgs<int>(dtmfSign));
        }

        private void mediaConnection_ConnectionStateChanged(object sender, GenericEventArgs<ConnectionState> e)
        {
            EventHandler<GenericEventArgs<ConnectionState>> handler = ConnectionStateChanged;
            // Passes on the library's event args unchanged, but with this SIPClient as the sender.
            if (handler != null) handler(this, e);
        }

        /// <summary>
        /// Closes the receiver first, then the sender, and nulls each one so that a second call
        /// does nothing.
        /// </summary>
        private void CloseStreams()
        {
            // Exceptions from Close are swallowed, so a failed close still lets OnCallStateChanged
            // raise its event.
            try
            {
                if (mediaStreamReceiver != null)
                {
                    mediaStreamReceiver.Close();
                    mediaStreamReceiver = null;
                }

                if (mediaStreamSender != null)
                {
                    mediaStreamSender.Close();
                    mediaStreamSender = null;
                }
            }
            catch (Exception)
            {
            }
        }
    }
}
