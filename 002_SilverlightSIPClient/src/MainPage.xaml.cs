/*
 * Drives a browser softphone. On load it builds the SIP client from the default microphone and an
 * audio player, subscribes to its events and connects. Client events are routed through Invoke,
 * which updates the bound UserName, ConnectionStatus and CallInfo properties and the private
 * phoneState. The number pad calls PickUp, HangUp and the DTMF button methods, which read
 * phoneState to decide whether to dial, accept, hang up, reject or send tones.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using SilverlightSIPClient;
using System.ComponentModel;
using Ozeki.MediaGateway;
using System.Windows.Browser;

namespace SilverlightSIPClient
{
    public partial class MainPage : UserControl, INotifyPropertyChanged
    {

        SIPClient sipClient;
        Microphone microphone;
        AudioPlayer audioPlayer;

        /// <summary>
        /// Holds Normal, IncomingCall or InCall. It is set both by the user operations and by the
        /// client event handlers, and InCall is set as soon as a call is dialled, before the remote
        /// side answers.
        /// </summary>
        PhoneState phoneState;

        #region Constructor


        public MainPage() {
            this.Loaded += this.MainPage_Loaded;
            

            InitializeComponent();
        }

        private void MainPage_Loaded(object sender, RoutedEventArgs e) {
            phoneState = PhoneState.Normal;
            // The pad forwards its button presses to this page, so this must be set before any pad
            // button is used.
            numpad.owner = this;

            // Bindings in the display resolve against this page's properties, which raise
            // PropertyChanged when set.
            this.display.DataContext = this; // Data Binding

            UserName = "unregistered";

            // Set up the microphone and the audioplayer
            microphone = Microphone.GetMicrophone("default"); // We have ONLY ONE microphone
            audioPlayer = new AudioPlayer();

            // The client gets the capture and playback devices here. All handlers are attached
            // before Connect so that no early connection or registration event is lost.
            sipClient = new SIPClient(microphone,audioPlayer);

            this.CallInfo = "Registering...";

            // Handle the SIPClient events:

            sipClient.ConnectionStateChanged += this.sipClient_ConnectionStateChanged;
            sipClient.RegistrationStateChanged += this.sipClient_RegistrationStateChanged;
            sipClient.PhoneLineStateChanged += this.sipClient_PhoneLineStateChanged;
            sipClient.CallStateChanged += this.sipClient_CallStateChanged;
            sipClient.CallErrorOccurred += this.sipClient_CallErrorOccurred;
            sipClient.SIPUserNameReceived += this.sipClient_SIPUserNameReceived;
            sipClient.IncomingCall += this.sipClient_IncomingCall;
            sipClient.DTMFReceived += new EventHandler<GenericEventArgs<int>>(this.sipClient_DTMFReceived);
            sipClient.Connect();
        }

        #endregion //Constructor

        #region SIPClientHandler

        private void sipClient_DTMFReceived(object sender, GenericEventArgs<int> e) {
            // Make sure it runs on the UI thread
            Invoke(delegate {
                CallInfo = String.Format("DTMF signal received: {0} ", e.Item);
            });
        }

        private void sipClient_SIPUserNameReceived(object sender, GenericEventArgs<string> e) {
            Invoke(delegate {
                UserName = e.Item.ToString();
            });
        }

        private void sipClient_CallErrorOccurred(object sender, GenericEventArgs<CallError> e) {
            phoneState = PhoneState.Normal;
            Invoke(delegate {
                this.CallInfo = e.Item.ToString();
            });
        }

        private void sipClient_CallStateChanged(object sender, GenericEventArgs<CallState> e) {
            // Relies on the declared order of CallState: any value before ProgressReceived counts
            // as no active call and resets to Normal. Only InCall marks a live call, and other
            // states from ProgressReceived up leave phoneState unchanged.
            if (e.Item < CallState.ProgressReceived) phoneState = PhoneState.Normal;

            if (e.Item == CallState.InCall) phoneState = PhoneState.InCall;

            Invoke(delegate {
                this.CallInfo = e.Item.ToString();
            });
        }

        /// <summary>
        /// Only ConnectionLimit is shown, as a message box. Registration success or failure reaches
        /// CallInfo through PhoneLineStateChanged instead.
        /// </summary>
        private void sipClient_RegistrationStateChanged(object sender, GenericEventArgs<RegistrationState> e) {
            Invoke(delegate {
                RegistrationState state=e.Item;
                switch(state) {
                    case RegistrationState.ConnectionLimit:
                        MessageBox.Show("Connection limit");
                        break;
                    default:
                        break;
                }
            });
        }

        private void sipClient_PhoneLineStateChanged(object sender, GenericEventArgs<PhoneLineState> e) {
            Invoke(delegate {
                switch(e.Item) {
                    // A successful registration and a line that needs none are reported the same
                    // way.
                    case PhoneLineState.RegistrationSucceded:
                    case PhoneLineState.NoRegNeeded:
                        this.CallInfo = "Registration success";
                        break;
                    case PhoneLineState.RegistrationFailed:
                        this.CallInfo = "Registration failed";
                        break;
                    default:
                        this.CallInfo = e.Item.ToString();
                        break;
                }
            });
        }

        private void sipClient_ConnectionStateChanged(object sender, GenericEventArgs<ConnectionState> e) {
            Invoke(delegate {
                switch(e.Item) {
                    case ConnectionState.Success:
                        this.CallInfo = "Connection success";
                        this.ConnectionStatus = "Online";
                        break;
                    case ConnectionState.Failed:
                        this.ConnectionStatus = "Offline";
                        this.CallInfo = "Connection failed";
                        break;
                    case ConnectionState.Closed:
                        this.ConnectionStatus = "Offline";
                        this.CallInfo = "Connection closed";
                        break;
                }
            });
        }

        private void sipClient_IncomingCall(object sender, GenericEventArgs<string> e) {
            Invoke(delegate {
                this.CallInfo = "Incoming call from " + e.Item;
                phoneState = PhoneState.IncomingCall;
            });
        }

        #endregion //SIPClientHandler

        #region Operations

        /// <summary>
        /// Runs the action at once when already on the UI thread, otherwise queues it on the
        /// dispatcher, in which case the handler returns before the properties change.
        /// </summary>
        private void Invoke(Action action) {
            if(this.Dispatcher.CheckAccess())
                //can invoke directly
                action.Invoke();
            else
                //must be marshalled
                this.Dispatcher.BeginInvoke(action);
        }

        /// <summary>
        /// Microphone permission is checked on every press, and nothing else happens without it. In
        /// Normal, an empty or whitespace number is ignored; otherwise phoneState becomes InCall
        /// before dialling. In IncomingCall the call is accepted, and in InCall a press does
        /// nothing.
        /// </summary>
        public void PickUp() {
            
            // Check the permission of the microphone
            // It must done before we make a call
            if(!Microphone.GetPermissionToMicrophone()) {
                CallInfo = "Check your microphone";
            } else if(phoneState == PhoneState.Normal) {
                if(string.IsNullOrWhiteSpace(CallNumber)) return;
                phoneState = PhoneState.InCall;
                sipClient.Call(CallNumber);
                return;
            } else if(phoneState == PhoneState.IncomingCall) {
                phoneState = PhoneState.InCall;
                sipClient.Accept();
                return;
            }
        }

        /// <summary>
        /// The typed number is cleared in every state. A dialled or accepted call is hung up and a
        /// ringing one is rejected.
        /// </summary>
        public void HangUp() {
           
            CallNumber=string.Empty;
            if(phoneState == PhoneState.InCall) {
                sipClient.HangUp();
                phoneState = PhoneState.Normal;
                return;
            }

            if(phoneState == PhoneState.IncomingCall) {
                sipClient.Reject();
                phoneState = PhoneState.Normal;
            }
        }
        
        public void BtnMouseLeftUp(int btnNum) {
            if(phoneState == PhoneState.InCall) sipClient.StopDtmf(btnNum);
        }

        /// <summary>
        /// Tones start on press and stop on release, and are only sent while InCall, so digits
        /// typed before dialling only build the number.
        /// </summary>
        public void BtnMouseLeftDown(int btnNum) {
            if(phoneState == PhoneState.InCall) sipClient.StartDtmf(btnNum);
        }

        #endregion // operations

        #region Attributes
      
        private string _userName;

        public string UserName {
            get { return _userName; }
            set {
                _userName = value;
                OnPropertyChanged("UserName");
            }
        }

        private string _connectionStatus;

        public string ConnectionStatus {
            get { return _connectionStatus; }
            set {
                _connectionStatus = value;
                OnPropertyChanged("ConnectionStatus");
            }
        }

        private string _callInfo;

        public string CallInfo {
            get { return _callInfo; }
            set {
                _callInfo = value;
                OnPropertyChanged("CallInfo");
            }
        }


        private string _callNumber;

        public string CallNumber {
            get { return _callNumber; }
            set 
            { 
                _callNumber = value;
                OnPropertyChanged("CallNumber");
            }
        }


        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Notifies bindings on the calling thread. The client event handlers set these properties
        /// inside Invoke so the notification happens on the UI thread.
        /// </summary>
        protected virtual void OnPropertyChanged(string property) {

            if(this.PropertyChanged != null)
                this.PropertyChanged(this, new PropertyChangedEventArgs(property));
        }


        
        #endregion // Attributes

        private void hyperBtn_Click(object sender, RoutedEventArgs e) {
            HtmlPage.Window.Navigate(new Uri("http://www.vendor-home.example"), "_blank");
        }

    }
}
