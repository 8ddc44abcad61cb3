/*
 * Assigns fixed numeric identifiers to log events in two blocks: 1000 through 1015 and 3000
 * through 3006.
 */
namespace Ozeki.MediaGateway.Log
{
    /// <summary>
    /// Every value is set explicitly, so reordering or inserting members never shifts an existing
    /// code; a new member needs an unused number.
    /// </summary>
    internal enum LogCodes
    {
        ConnectionFailed = 1000,
        StreamReceiverNoClient = 1001,
        StreamReceiverInvokeMethodFailed = 1002,
        GetCameraFailed = 1003,
        CameraNoDetected = 1004,
        GetCamerawithName = 1005,
        GetMicrophoneFailed = 1006,
        MicrophoneNoDetected = 1007,
        GetMicrophoneWithName = 1008,
        CaptureDenided = 1009,
        SetVideoDeviceFailed = 1010,
        SetAudioDeviceFailed = 1011,
        CaptureStartFailed = 1012,
        CaptureStopFailed = 1013,
        VideoImageCaptureFailed = 1014,
        VideoImageCaptureCompletedFailed = 1015,
        /// <summary>
        /// The second block starts at 3000, leaving a gap after 1015.
        /// </summary>
        TempDebug = 3000,
        GetNextVideoImageFailed = 3001,
        InVideoCapturingState = 3002,
        InAudioCapturingState = 3003,
        InNoCapturingState = 3004,
        ERROR_MediaConnectionInvokeMethodNoClient = 3005,
        ERROR_MediaConnectionIvokeMethodParamMismatch = 3006
    }
}
