/*
 * Serializes the match-join outcome and match-leave packets. MatchJoinSuccessPacket delegates its
 * whole payload to MatchInfo, MatchJoinFailPacket sends a single LobbyJoinFailReason byte, and
 * MatchLeavePacket has no payload, so only its packet ID goes on the wire.
 */
using Athena;
using Diomedes.Shared.Data.Match;
using System.IO;
using System.Text;

namespace Diomedes.Shared.Packets
{
    public class MatchJoinSuccessPacket : AthenaPacket
    {
        public static readonly PacketID ID = new PacketID(57345);

        public required MatchInfo MatchInfo { get; init; }

        public override void Send(INetworkConnection conn)
        {
            var buffer = conn.RentBuffer();
            using var stream = new MemoryStream(buffer);
            using var writer = new BinaryWriter(stream, Encoding.UTF8);
            writer.Write(ID);
            AthenaWriteTo(writer);
            conn.SendBuffer(buffer, (int)stream.Position);
        }

        public static MatchJoinSuccessPacket AthenaReadFrom(BinaryReader reader)
        {
            // The payload is exactly MatchInfo's own serialized form, so any change to MatchInfo's
            // layout changes this packet's wire format too.
            var matchInfo = MatchInfo.AthenaReadFrom(reader);

            return new MatchJoinSuccessPacket()
            {
                MatchInfo = matchInfo
            };
        }

        public void AthenaWriteTo(BinaryWriter writer)
        {
            MatchInfo.AthenaWriteTo(writer);
        }
    }

    public class MatchJoinFailPacket : AthenaPacket
    {
        public static readonly PacketID ID = new PacketID(5339);

        public required LobbyJoinFailReason Reason { get; init; }

        public override void Send(INetworkConnection conn)
        {
            var buffer = conn.RentBuffer();
            using var stream = new MemoryStream(buffer);
            using var writer = new BinaryWriter(stream, Encoding.UTF8);
            writer.Write(ID);
            AthenaWriteTo(writer);
            conn.SendBuffer(buffer, (int)stream.Position);
        }

        public static MatchJoinFailPacket AthenaReadFrom(BinaryReader reader)
        {
            // Any byte is accepted and cast to LobbyJoinFailReason, even one that names no defined
            // member.
            var reason = (LobbyJoinFailReason)reader.ReadByte();

            return new MatchJoinFailPacket()
            {
                Reason = reason
            };
        }

        public void AthenaWriteTo(BinaryWriter writer)
        {
            writer.Write((byte)Reason);
        }
    }

    public class MatchLeavePacket : AthenaPacket
    {
        public static readonly PacketID ID = new PacketID(10212);

        /// <summary>
        /// Because the packet has no fields, one shared instance can be sent any number of times;
        /// the private constructor stops code outside the class from creating others.
        /// </summary>
        public static readonly MatchLeavePacket Instance = new MatchLeavePacket();

        private MatchLeavePacket()
        {
        }

        public override void Send(INetworkConnection conn)
        {
            var buffer = conn.RentBuffer();
            using var stream = new MemoryStream(buffer);
            using var writer = new BinaryWriter(stream, Encoding.UTF8);
            writer.Write(ID);
            AthenaWriteTo(writer);
            conn.SendBuffer(buffer, (int)stream.Position);
        }

        public static MatchLeavePacket AthenaReadFrom(BinaryReader reader)
        {
            // Reading still builds a fresh object rather than returning Instance, so a received
            // packet is not reference-equal to it.
            return new MatchLeavePacket();
        }

        public void AthenaWriteTo(BinaryWriter writer)
        {
        }
    }
}
