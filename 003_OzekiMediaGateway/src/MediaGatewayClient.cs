using System.ServiceModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Media.Animation;
using System.ServiceModel.Channels;
using Ozeki.MediaGateway.Service;
using Ozeki.MediaGateway.Client;
using Ozeki.MediaGateway.Video;
using Ozeki.MediaGateway.SocketClient;
using Ozeki.MediaGateway.Log;
namespace Ozeki.MediaGateway
{
    #region Enums


    /// <summary>
    /// Outcome of the gateway connection.
    /// </summary>
    public enum ConnectionState
    {
        Success,
        Closed,
        Failed
    }
    #endregion

    /// <summary>
    /// Kind of capture device.
    /// </summary>
    internal enum DeviceType
    {
        Microphone,
        Camera
    }

}
