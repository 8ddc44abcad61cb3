/*
 * Declares the state and error values that SIPClient passes to its subscribers through events,
 * covering call progress, call failures, phone-line registration, registration results and the
 * phone's display mode.
 */
using System.Windows;
using System.Windows.Controls;

namespace SilverlightSIPClient
{
    public enum CallError
    {
        NotFound,
        Unavailable,
        UnknownError
    }

    /// <summary>
    /// The server sends these values through OnCallStateChanged, and only Completed also closes the
    /// local audio streams.
    /// </summary>
    public enum CallState
    {
        Created,
        Setup,
        Error,
        ProgressReceived,
        Ringing,
        RingingWithEarlyMedia,
        LocalHeld,
        RemoteHeld,
        InCall,
        Completed,
        Rejected,
        Cancelled,
        Busy
    }

    public enum PhoneLineState
    {
        Initialized,
        RegistrationRequested,
        RegistrationSucceded,
        RegistrationFailed,
        RegistrationTimedOut,
        UnregRequested,
        UnregSucceded,
        UnregFailed,
        NoRegNeeded
    }

    public enum PhoneState
    {
        Normal,
        InCall,
        IncomingCall
    }

    public enum RegistrationState
    {
        ConnectionLimit,
        RegistrationSuccess
    }
}
