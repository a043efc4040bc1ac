/*
 * Connects to a game server over TCP, feeding received bytes into one long-lived CmdModel parser
 * and forwarding connect, disconnect and error events to CmdModel's static hooks along with
 * whether this is the main session. Outgoing packets are framed by CmdModel before sending, and
 * pre-framed bytes can be sent unchanged.
 */
using Godot;
using ElleVia.NetCoreServer.Transport.TCP;
using ElleVia.Pool;
using System;
using System.Runtime.CompilerServices;

namespace RALDARO.ClientNew.Network.Core {
    public class RaldaroClientTransport : TcpClient {
        public bool IsMainSession { get; set; } = true;
        /// <summary>
        /// Rented once per transport and kept for its lifetime, so partial frames can carry over
        /// from one receive to the next.
        /// </summary>
        private readonly CmdModel _streamParser;

        public RaldaroClientTransport(string host, int port) : base(host, port) {
            SessionInfo.Options.OptionNoDelay = true;
            _streamParser = ObjectPool.Rent<CmdModel>();
        }

        protected override void OnConnected() {
            GD.Print($"[RaldaroClient] Connected to {Endpoint} (MainSession: {IsMainSession})");
            CmdModel.OnConnectOK(IsMainSession);
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        protected override void OnReceived(byte[] buffer, long offset, long size) {
            var span = buffer.AsSpan((int)offset, (int)size);
            _streamParser.ProcessStream(span, this);
        }

        protected override void OnDisconnected() {
            GD.Print($"[RaldaroClient] Disconnected from {Endpoint} (MainSession: {IsMainSession})");
            // Leftover bytes are discarded so a partial frame from this connection cannot prefix
            // data from the next one.
            _streamParser.Cache.Clear();

            CmdModel.OnDisconnected(IsMainSession);
        }

        protected override void OnError(System.Net.Sockets.SocketError error) {
            GD.PrintErr($"[RaldaroClient] Socket error: {error} (MainSession: {IsMainSession})");
            CmdModel.OnConnectionFail(IsMainSession);
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public void Send(CmdModel packet) {
            // An empty frame means the packet lacks the outbound header layout, so nothing is
            // sent.
            var framedSpan = packet.BuildFrameSpan();
            if (!framedSpan.IsEmpty) {
                base.Send(framedSpan);
            }
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public void SendRaw(ReadOnlySpan<byte> preFramed) {
            SendAsync(preFramed);
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public void SendRaw(byte[] preFramed) {
            SendAsync<byte>(preFramed.AsSpan());
        }
    }
}
