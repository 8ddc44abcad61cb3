// Stand-in of the voice gateway: a WCF service on net.tcp://localhost:<port>/SIPGateway (binary
// messages over TCP) and the media socket on port+1. It reaches no SIP network: it relays calls,
// DTMF and media between the phones connected to it, and it answers as an unlicensed gateway does.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.ServiceModel;
using System.ServiceModel.Channels;
using System.Text;
using System.Threading;
using Ozeki.MediaGateway.Provider.Common.NetworkPackets;
using Ozeki.MediaGateway.SilverlightService;

namespace Gateway
{
    /// <summary>The service side of the phones' ISilverlightService: the operations they call.</summary>
    [ServiceContract(Name = "ISilverlightService", Namespace = "http://tempuri.org/", CallbackContract = typeof(ISilverlightServiceCallback))]
    public interface IGatewayService
    {
        [OperationContract(IsOneWay = true, Action = "http://tempuri.org/ISilverlightService/Connect")]
        void Connect(object[] parameters);

        [OperationContract(IsOneWay = true, Action = "http://tempuri.org/ISilverlightService/PlayMediaStream")]
        void PlayMediaStream(string streamName);

        [OperationContract(IsOneWay = true, Action = "http://tempuri.org/ISilverlightService/PublishMediaStream")]
        void PublishMediaStream(string streamName);

        [OperationContract(IsOneWay = true, Action = "http://tempuri.org/ISilverlightService/ClosePublishedStream")]
        void ClosePublishedStream(string streamName);

        [OperationContract(IsOneWay = true, Action = "http://tempuri.org/ISilverlightService/StopPlaying")]
        void StopPlaying(string streamName);

        [OperationContract(IsOneWay = true, Action = "http://tempuri.org/ISilverlightService/SendMediaData")]
        void SendMediaData(string streamName, DataType dataType, CodecType codecType, byte[] data, int timeStamp);

        [OperationContract(IsOneWay = true, Action = "http://tempuri.org/ISilverlightService/InvokeOnConnection")]
        void InvokeOnConnection(string methodName, object[] parameters);

        [OperationContract(IsOneWay = true, Action = "http://tempuri.org/ISilverlightService/InvokeKeepalive")]
        void InvokeKeepalive();
    }

    /// <summary>Values as the phones number them: 001's CallState and CallError, 002's PhoneLineState and RegistrationState.</summary>
    static class Values
    {
        public const int Ringing = 3, InCall = 8, Completed = 9, Rejected = 10, Cancelled = 11, Busy = 12;
        public const int NotFound = 0;
        public const int RegistrationSucceded = 2;
        public const int ConnectionLimit = 0, RegistrationSuccess = 1;
    }

    /// <summary>A phone line: its client, the call it is in and its media.</summary>
    class Line
    {
        public int Number;
        public string ClientId;
        public ISilverlightServiceCallback Callback;
        public Line Peer;
        public bool Calling, InCall;
        public Socket Media;
        public readonly HashSet<string> Published = new HashSet<string>(), Playing = new HashSet<string>();

        public string Name { get { return Number.ToString(); } }

        public void Invoke(string methodName, params object[] parameters)
        {
            Program.Log(Name + " <- " + methodName + " " + string.Join(" ", parameters));
            try { Callback.MethodInvokedOnConnection(methodName, parameters); }
            catch (Exception e) { Program.Log(Name + " unreachable: " + e.Message); }
        }
    }

    [ServiceBehavior(InstanceContextMode = InstanceContextMode.PerSession, ConcurrencyMode = ConcurrencyMode.Multiple)]
    class GatewayService : IGatewayService
    {
        public static readonly Line[] Lines = new Line[3];
        public static readonly object Gate = new object();
        Line line;

        /// <summary>The client gets the lowest free line, or the line limit when all three are taken.</summary>
        public void Connect(object[] parameters)
        {
            ISilverlightServiceCallback callback = OperationContext.Current.GetCallbackChannel<ISilverlightServiceCallback>();
            lock (Gate)
            {
                int free = Array.IndexOf(Lines, null);
                if (free < 0)
                {
                    Program.Log("connection refused: all lines are taken");
                    callback.ConnectionStateChanged(MConnectionState.LncConnectionLimit);
                    callback.MethodInvokedOnConnection("OnRegistrationStateChanged", new object[] { Values.ConnectionLimit });
                    return;
                }
                line = Lines[free] = new Line { Number = 1000 + free, ClientId = (string)parameters[0], Callback = callback };
                OperationContext.Current.InstanceContext.Closed += (sender, e) => Release();
                OperationContext.Current.InstanceContext.Faulted += (sender, e) => Release();
                Program.Log(line.Name + " connected");
                callback.ConnectionStateChanged(MConnectionState.LncTrialPeriod);
                line.Invoke("OnSetReadyStatus", true, line.Name);
                line.Invoke("OnRegisteredUserNameReceived", line.Name);
                line.Invoke("OnPhoneLineStateChanged", Values.RegistrationSucceded);
                line.Invoke("OnRegistrationStateChanged", Values.RegistrationSuccess);
            }
        }

        public void InvokeOnConnection(string methodName, object[] parameters)
        {
            lock (Gate)
            {
                Program.Log(line.Name + " -> " + methodName + " " + string.Join(" ", parameters));
                Line peer = line.Peer;
                switch (methodName)
                {
                    case "Call":
                        Line callee = Lines.FirstOrDefault(l => l != null && l != line && l.Name == parameters[0] as string);
                        if (callee == null)
                            line.Invoke("OnCallErrorOccurred", Values.NotFound);
                        else if (callee.Peer != null)
                            line.Invoke("OnCallStateChanged", Values.Busy);
                        else
                        {
                            line.Peer = callee;
                            callee.Peer = line;
                            line.Calling = true;
                            callee.Invoke("OnCallRequest", line.Name);
                            callee.Invoke("OnIncomingCall", line.Name);
                            line.Invoke("OnCallStateChanged", Values.Ringing);
                        }
                        break;
                    case "Accept":
                        if (peer == null || line.Calling || line.InCall) break;
                        line.InCall = peer.InCall = true;
                        line.Invoke("OnCallStateChanged", Values.InCall);
                        peer.Invoke("OnCallStateChanged", Values.InCall);
                        line.Invoke("OnInCall", line.Name, peer.Name);
                        peer.Invoke("OnInCall", peer.Name, line.Name);
                        break;
                    case "Reject":
                        if (peer == null || line.Calling || line.InCall) break;
                        peer.Invoke("OnCallStateChanged", Values.Rejected);
                        Unlink();
                        break;
                    case "HangUp":
                        if (peer == null) break;
                        if (line.InCall)
                        {
                            line.Invoke("OnCallStateChanged", Values.Completed);
                            peer.Invoke("OnCallStateChanged", Values.Completed);
                        }
                        else
                            peer.Invoke("OnCallStateChanged", Values.Cancelled);
                        Unlink();
                        break;
                    case "StartDtmf":
                        if (peer != null && line.InCall) peer.Invoke("OnDTMFReceived", parameters[0]);
                        break;
                }
            }
        }

        public void InvokeKeepalive()
        {
            OperationContext.Current.GetCallbackChannel<ISilverlightServiceCallback>().KeepaliveInvoked();
        }

        void Unlink()
        {
            foreach (Line l in new[] { line, line.Peer })
            {
                l.Peer = null;
                l.Calling = l.InCall = false;
            }
        }

        /// <summary>A line is freed when its client's session ends.</summary>
        void Release()
        {
            lock (Gate)
            {
                if (line == null || Lines[line.Number - 1000] != line) return;
                if (line.Peer != null) Unlink();
                Lines[line.Number - 1000] = null;
                line.Media?.Close();
                Program.Log(line.Name + " disconnected");
            }
        }

        public void PublishMediaStream(string streamName) { lock (Gate) line.Published.Add(streamName); }

        public void ClosePublishedStream(string streamName) { lock (Gate) line.Published.Remove(streamName); }

        public void PlayMediaStream(string streamName) { lock (Gate) line.Playing.Add(streamName); }

        public void StopPlaying(string streamName) { lock (Gate) line.Playing.Remove(streamName); }

        /// <summary>What a client publishes goes to every client playing that stream, as an SLMedia packet on its media socket.</summary>
        public void SendMediaData(string streamName, DataType dataType, CodecType codecType, byte[] data, int timeStamp)
        {
            MemoryStream body = new MemoryStream();
            BinaryWriter writer = new BinaryWriter(body);
            writer.Write(streamName);
            writer.Write((byte)codecType);
            writer.Write((byte)dataType);
            writer.Write(timeStamp);
            writer.Write(data);
            byte[] packet = new byte[5 + body.Length];
            packet[0] = (byte)SLPacketType.SLMedia;
            BitConverter.GetBytes((int)body.Length).CopyTo(packet, 1);
            body.ToArray().CopyTo(packet, 5);
            lock (Gate)
            {
                if (!line.Published.Contains(streamName)) return;
                foreach (Line player in Lines.Where(l => l != null && l.Media != null && l.Playing.Contains(streamName)))
                {
                    try { player.Media.Send(packet); }
                    catch (SocketException e) { Program.Log(player.Name + " media: " + e.Message); }
                }
            }
        }
    }

    static class Program
    {
        public static void Log(string message)
        {
            Console.WriteLine(message);
        }

        static void Main(string[] args)
        {
            int port = args.Length > 0 ? int.Parse(args[0]) : 4502;
            CustomBinding binding = new CustomBinding(new BinaryMessageEncodingBindingElement(), new TcpTransportBindingElement()) { ReceiveTimeout = TimeSpan.MaxValue };
            ServiceHost host = new ServiceHost(typeof(GatewayService));
            host.AddServiceEndpoint(typeof(IGatewayService), binding, "net.tcp://localhost:" + port + "/SIPGateway");
            host.Open();
            TcpListener media = new TcpListener(IPAddress.Loopback, port + 1);
            media.Start();
            Log("Gateway listening on net.tcp://localhost:" + port + "/SIPGateway, media on port " + (port + 1));
            while (true)
            {
                Socket socket = media.AcceptSocket();
                new Thread(() => Identify(socket)) { IsBackground = true }.Start();
            }
        }

        /// <summary>A media socket first sends its client's id, the one that came with Connect.</summary>
        static void Identify(Socket socket)
        {
            byte[] buffer = new byte[256];
            int count = 0, received;
            while (count < buffer.Length && (received = socket.Receive(buffer, count, buffer.Length - count, SocketFlags.None)) > 0)
            {
                count += received;
                string id = Encoding.UTF8.GetString(buffer, 0, count);
                lock (GatewayService.Gate)
                {
                    Line owner = GatewayService.Lines.FirstOrDefault(l => l != null && l.ClientId == id);
                    if (owner != null)
                    {
                        owner.Media = socket;
                        Log(owner.Name + " media connected");
                        return;
                    }
                }
            }
            socket.Close();
        }
    }
}
