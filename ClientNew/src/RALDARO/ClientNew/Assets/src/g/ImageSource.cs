using System;

namespace RALDARO.ClientNew.Assets.src.g;

/// <summary>
/// One entry of the image source list the server sends with command -111.
/// </summary>
public class ImageSource
{
    public static MyVector vSource = new MyVector();

    public string id;
    public int version;

    public ImageSource(string id, int version)
    {
        this.id = id;
        this.version = version;
    }

    /// <summary>
    /// Drops the stored image of every source whose version differs from the list saved last
    /// time, so it is fetched again.
    /// </summary>
    public static void checkRMS()
    {
        byte[] data = Rms.loadRMS("ImageSource");
        if (data == null) return;
        var saved = new System.Collections.Generic.Dictionary<string, int>();
        using (var r = new System.IO.BinaryReader(new System.IO.MemoryStream(data)))
        {
            int n = System.Buffers.Binary.BinaryPrimitives.ReadInt16BigEndian(r.ReadBytes(2));
            for (int i = 0; i < n; i++)
            {
                int len = System.Buffers.Binary.BinaryPrimitives.ReadUInt16BigEndian(r.ReadBytes(2));
                string id = System.Text.Encoding.UTF8.GetString(r.ReadBytes(len));
                saved[id] = r.ReadSByte();
            }
        }
        for (int i = 0; i < vSource.size(); i++)
        {
            ImageSource src = (ImageSource)vSource.elementAt(i);
            if (saved.TryGetValue(src.id, out int version) && version != src.version)
                Rms.DeleteStorage(src.id);
        }
    }

    /// <summary>
    /// Stored as the command carries it: a short count, then per source its id and version byte.
    /// </summary>
    public static void saveRMS()
    {
        var ms = new System.IO.MemoryStream();
        var buf = new byte[2];
        System.Buffers.Binary.BinaryPrimitives.WriteInt16BigEndian(buf, (short)vSource.size());
        ms.Write(buf);
        for (int i = 0; i < vSource.size(); i++)
        {
            ImageSource src = (ImageSource)vSource.elementAt(i);
            byte[] id = System.Text.Encoding.UTF8.GetBytes(src.id);
            System.Buffers.Binary.BinaryPrimitives.WriteUInt16BigEndian(buf, (ushort)id.Length);
            ms.Write(buf);
            ms.Write(id);
            ms.WriteByte((byte)src.version);
        }
        Rms.saveRMS("ImageSource", ms.ToArray());
    }
}
