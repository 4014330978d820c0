// Stand-in for the Photon client library (ExitGames.Client.Photon): the peer that connects to a
// Photon server, queues operations and hands responses, events and status changes to its
// listener. It reaches the in-process room server (RoomServer.cs) at a loopback address; any other
// address fails as an unreachable server does. Written from the game's calls; see README.md.
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace ExitGames.Client.Photon
{
    public enum StatusCode
    {
        ExceptionOnConnect = 1023,
        Connect = 1024,
        Disconnect = 1025,
        Exception = 1026,
        TimeoutDisconnect = 1040,
        DisconnectByServer = 1041,
        DisconnectByServerUserLimit = 1042
    }

    public enum DebugLevel : byte
    {
        ERROR = 1,
        INFO = 3
    }

    public enum PeerStateValue : byte
    {
        Disconnected = 0,
        Connecting = 1,
        Connected = 3,
        Disconnecting = 4
    }

    public interface IPhotonPeerListener
    {
        void DebugReturn(DebugLevel level, string message);

        void OnOperationResponse(OperationResponse operationResponse);

        void OnStatusChanged(StatusCode statusCode);

        void OnEvent(EventData eventData);
    }

    public class OperationResponse
    {
        public byte OperationCode;
        public short ReturnCode;
        public string DebugMessage;
        public Dictionary<byte, object> Parameters = new Dictionary<byte, object>();

        public object this[byte parameterCode]
        {
            get
            {
                object value;
                return Parameters.TryGetValue(parameterCode, out value) ? value : null;
            }
        }

        public string ToStringFull()
        {
            var text = new StringBuilder();
            text.Append("OperationResponse ").Append(OperationCode).Append(": ReturnCode: ").Append(ReturnCode);
            if (!string.IsNullOrEmpty(DebugMessage))
            {
                text.Append(" (").Append(DebugMessage).Append(')');
            }
            text.Append(". Parameters: {");
            foreach (KeyValuePair<byte, object> parameter in Parameters)
            {
                text.Append(' ').Append(parameter.Key).Append('=').Append(parameter.Value);
            }
            return text.Append(" }").ToString();
        }
    }

    public class EventData
    {
        public byte Code;
        public Dictionary<byte, object> Parameters = new Dictionary<byte, object>();

        public object this[byte parameterCode]
        {
            get
            {
                object value;
                return Parameters.TryGetValue(parameterCode, out value) ? value : null;
            }
        }
    }

    /// <summary>
    /// Operations are serialised when called and go to the server in SendOutgoingCommands; what
    /// the server answers waits in the incoming queue until DispatchIncomingCommands (or Service)
    /// hands it to the listener. The game's update calls these on the main thread, and a background
    /// thread may send as well, so the queues are locked.
    /// </summary>
    public class PhotonPeer
    {
        internal const byte ResponseMessage = 1, EventMessage = 2;

        private readonly object sync = new object();
        private readonly Queue<byte[]> outgoing = new Queue<byte[]>();
        private readonly Queue<Incoming> incoming = new Queue<Incoming>();
        private RoomServer.Connection connection;
        private int serverTimeOffset;
        private bool measuredRoundTrip;

        private class Incoming
        {
            public byte[] Message;
            public StatusCode Status;
            public int SentTime;
        }

        public PhotonPeer(IPhotonPeerListener listener)
        {
            Listener = listener;
            ChannelCount = 2;
            DisconnectTimeout = 10000;
            SentCountAllowance = 5;
            PeerState = PeerStateValue.Disconnected;
        }

        public IPhotonPeerListener Listener { get; private set; }

        public PeerStateValue PeerState { get; private set; }

        public string ServerAddress { get; private set; }

        public byte ChannelCount { get; set; }

        public int DisconnectTimeout { get; set; }

        public int SentCountAllowance { get; set; }

        /// <summary>
        /// Milliseconds from sending an operation to dispatching its response, smoothed.
        /// </summary>
        public int RoundTripTime { get; private set; }

        public int RoundTripTimeVariance { get; private set; }

        public int ServerTimeInMilliSeconds
        {
            get { return Environment.TickCount + serverTimeOffset; }
        }

        public static bool RegisterType(Type customType, byte code, SerializeMethod serializeMethod, DeserializeMethod constructor)
        {
            return Protocol.RegisterType(customType, code, serializeMethod, constructor);
        }

        /// <summary>
        /// Starts connecting; the outcome reaches the listener as StatusCode.Connect, or as
        /// ExceptionOnConnect followed by Disconnect when no server answers at the address.
        /// </summary>
        public virtual bool Connect(string serverAddress, string applicationName)
        {
            lock (sync)
            {
                if (PeerState != PeerStateValue.Disconnected)
                {
                    Listener.DebugReturn(DebugLevel.ERROR, "Connect() failed: the peer is " + PeerState + ".");
                    return false;
                }
                ServerAddress = serverAddress;
                PeerState = PeerStateValue.Connecting;
                RoomServer server = RoomServer.Find(serverAddress);
                if (server == null)
                {
                    Enqueue(new Incoming { Status = StatusCode.ExceptionOnConnect });
                    Enqueue(new Incoming { Status = StatusCode.Disconnect });
                    return true;
                }
                connection = server.Connect(this, serverAddress);
                serverTimeOffset = server.Time - Environment.TickCount;
                Enqueue(new Incoming { Status = StatusCode.Connect });
                return true;
            }
        }

        /// <summary>
        /// Sends what is queued, leaves the server and drops what was not dispatched yet; the
        /// listener gets StatusCode.Disconnect.
        /// </summary>
        public virtual void Disconnect()
        {
            SendOutgoingCommands();
            lock (sync)
            {
                if (PeerState == PeerStateValue.Disconnected || PeerState == PeerStateValue.Disconnecting)
                {
                    return;
                }
                if (connection != null)
                {
                    connection.Close();
                    connection = null;
                }
                outgoing.Clear();
                lock (incoming)
                {
                    incoming.Clear();
                }
                PeerState = PeerStateValue.Disconnecting;
                Enqueue(new Incoming { Status = StatusCode.Disconnect });
            }
        }

        public virtual void Service()
        {
            while (DispatchIncomingCommands())
            {
            }
            SendOutgoingCommands();
        }

        /// <summary>
        /// Sends every queued operation to the server. Returns false: nothing is left to send.
        /// </summary>
        public virtual bool SendOutgoingCommands()
        {
            while (true)
            {
                byte[] request;
                RoomServer.Connection target;
                lock (sync)
                {
                    if (outgoing.Count == 0 || connection == null)
                    {
                        return false;
                    }
                    request = outgoing.Dequeue();
                    target = connection;
                }
                target.Receive(request, Environment.TickCount);
            }
        }

        /// <summary>
        /// Hands one queued status change, response or event to the listener; false when the queue
        /// was empty.
        /// </summary>
        public virtual bool DispatchIncomingCommands()
        {
            Incoming message;
            lock (incoming)
            {
                if (incoming.Count == 0)
                {
                    return false;
                }
                message = incoming.Dequeue();
            }
            if (message.Message == null)
            {
                lock (sync)
                {
                    if (message.Status == StatusCode.Connect)
                    {
                        PeerState = PeerStateValue.Connected;
                    }
                    else if (message.Status == StatusCode.Disconnect)
                    {
                        PeerState = PeerStateValue.Disconnected;
                    }
                }
                Listener.OnStatusChanged(message.Status);
                return true;
            }
            var reader = new BinaryReader(new MemoryStream(message.Message));
            byte kind = reader.ReadByte();
            byte code = reader.ReadByte();
            if (kind == ResponseMessage)
            {
                var response = new OperationResponse { OperationCode = code, ReturnCode = reader.ReadInt16(), DebugMessage = reader.ReadString() };
                response.Parameters = (Dictionary<byte, object>)Protocol.Read(reader, true);
                MeasureRoundTrip(Environment.TickCount - message.SentTime);
                Listener.OnOperationResponse(response);
            }
            else
            {
                var eventData = new EventData { Code = code };
                eventData.Parameters = (Dictionary<byte, object>)Protocol.Read(reader, true);
                Listener.OnEvent(eventData);
            }
            return true;
        }

        public virtual void FetchServerTimestamp()
        {
            lock (sync)
            {
                if (connection != null)
                {
                    serverTimeOffset = connection.Server.Time - Environment.TickCount;
                }
            }
        }

        /// <summary>
        /// Queues an operation for the server; false (and a DebugReturn) when not connected or the
        /// channel does not exist. sendReliable makes no difference: nothing is lost in-process.
        /// </summary>
        public virtual bool OpCustom(byte customOpCode, Dictionary<byte, object> customOpParameters, bool sendReliable, byte channelId)
        {
            lock (sync)
            {
                if (PeerState != PeerStateValue.Connected)
                {
                    Listener.DebugReturn(DebugLevel.ERROR, "Cannot send operation " + customOpCode + ": the peer is " + PeerState + ".");
                    return false;
                }
                if (channelId >= ChannelCount)
                {
                    Listener.DebugReturn(DebugLevel.ERROR, "Cannot send operation " + customOpCode + " on channel " + channelId + ": ChannelCount is " + ChannelCount + ".");
                    return false;
                }
                var stream = new MemoryStream();
                var writer = new BinaryWriter(stream);
                writer.Write(customOpCode);
                Protocol.Write(writer, customOpParameters);
                outgoing.Enqueue(stream.ToArray());
                return true;
            }
        }

        internal bool IsConnectedTo(string serverAddress)
        {
            lock (sync)
            {
                return connection != null && connection.Server == RoomServer.Find(serverAddress);
            }
        }

        /// <summary>
        /// Called by the room server with a response or event for this peer.
        /// </summary>
        internal void Receive(byte[] message, int sentTime)
        {
            Enqueue(new Incoming { Message = message, SentTime = sentTime });
        }

        private void Enqueue(Incoming message)
        {
            lock (incoming)
            {
                incoming.Enqueue(message);
            }
        }

        private void MeasureRoundTrip(int roundTrip)
        {
            lock (sync)
            {
                if (!measuredRoundTrip)
                {
                    RoundTripTime = roundTrip;
                    measuredRoundTrip = true;
                    return;
                }
                RoundTripTimeVariance = (RoundTripTimeVariance * 3 + Math.Abs(roundTrip - RoundTripTime)) / 4;
                RoundTripTime = (RoundTripTime * 7 + roundTrip) / 8;
            }
        }
    }
}
