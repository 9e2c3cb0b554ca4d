/*
 * Carries one QuotaInfo after the packet ID; the byte layout is set entirely by QuotaInfo's own
 * read and write methods.
 */
using Athena;
using Diomedes.Shared.GameMode.Race;
using System.Text;

namespace Diomedes.Shared;

public class KnockoutNewQuotaPacket : AthenaPacket
{
    public static readonly PacketID ID = new PacketID(45127);

    public QuotaInfo Quota { get; init; }

    public override void Send(INetworkConnection conn)
    {
        byte[] buffer = conn.RentBuffer();
        using var ms = new MemoryStream(buffer);
        using var writer = new BinaryWriter(ms, Encoding.UTF8);

        writer.Write(ID);

        AthenaWriteTo(writer);

        conn.SendBuffer(buffer, (int)ms.Position);
    }

    public static KnockoutNewQuotaPacket AthenaReadFrom(BinaryReader reader)
    {
        // Nothing follows the quota, so the packet ends where QuotaInfo's encoding ends and the
        // reader must sit just past the packet ID.
        var quota = QuotaInfo.AthenaReadFrom(reader);

        return new KnockoutNewQuotaPacket()
        {
            Quota = quota
        };
    }

    public void AthenaWriteTo(BinaryWriter writer)
    {
        Quota.AthenaWriteTo(writer);
    }
}
