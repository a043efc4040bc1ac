/*
 * Builds the client's requests to the server and sends them. Each public method rents a pooled
 * CmdModel through request with its command number and chains the payload writes in order. It then
 * passes the model to send, which hands it to the registered transport and disposes it in a
 * finally block.
 */
using System;
using ElleVia.Extensions;
using ElleVia.Pool;
using RALDARO.ClientNew.Infrastructure.GodotAdapters;
using RALDARO.ClientNew.Network.Core;

public class Service
{
    private static Service instance;
    public static long curCheckController;
    public static long curCheckMap;
    public static long logController;
    public static long logMap;

    /// <summary>
    /// Command number of the requests that do not answer or continue one command of the server.
    /// A request sent from inside one handler goes out on that handler's command number.
    /// </summary>
    public const sbyte CMD_REQUEST = 3;

    public static Service gI()
    {
        if (instance == null)
            instance = new Service();
        return instance;
    }

    public void androidPack()
    {
        // This uses the same command number as updateCaption, which adds a gender byte.
        send(request(-30));
    }

    public void charMove()
    {
        send(request(CMD_REQUEST));
    }

    public void clientOk()
    {
        send(request(CMD_REQUEST));
    }

    public void getBgTemplate(short idImage)
    {
        send(request(CMD_REQUEST).writeShort(idImage));
    }

    public void getPlayerMenu(int charId)
    {
        send(request(-86).writeInt(charId));
    }

    public void getResource(int action, MyVector keys)
    {
        // A null keys sends the action alone with no count, as in the getResource(1, null) call
        // from show2.
        CmdModel m = request(-74).writeInt(action);
        if (keys != null)
        {
            m.writeInt(keys.size());
            for (int i = 0; i < keys.size(); i++)
                m.writeUTF(keys.elementAt(i)?.ToString());
        }
        send(m);
    }

    public void login(string username, string pass, string version, int type)
    {
        send(request(CMD_REQUEST).writeUTF(username).writeUTF(pass).writeUTF(version).writeInt(type));
    }

    public void magicTree(int type)
    {
        send(request(CMD_REQUEST).writeInt(type));
    }

    public void requestChangeZone(int value1, int value2)
    {
        send(request(-60).writeInt(value1).writeInt(value2));
    }

    public void requestI18nSync(int version, sbyte entryType, int id)
    {
        send(request(CMD_REQUEST).writeInt(version).writeByte(entryType).writeInt(id));
    }

    public void selectSkill(short skillTemplateId)
    {
        send(request(CMD_REQUEST).writeShort(skillTemplateId));
    }

    public void sendCheckController()
    {
        curCheckController = mSystem.currentTimeMillis();
        send(request(-120));
    }

    public void sendCheckMap()
    {
        curCheckMap = mSystem.currentTimeMillis();
        send(request(-121));
    }

    public void sendServerData(int action, int id, byte[] data)
    {
        // The action and id go first, then the data as a length and its bytes; a null data is
        // written with length 0.
        CmdModel m = request(-110).writeInt(action).writeInt(id);
        // Written as CmdModel.ReadByteArray reads it: an int length, then the bytes.
        m.writeInt(data == null ? 0 : data.Length).write(data);
        send(m);
    }

    public void setClientType()
    {
        send(request(-101));
    }

    public void updateCaption(sbyte gender)
    {
        send(request(-30).writeByte(gender));
    }

    private static CmdModel request(sbyte cmd)
    {
        // Every request starts from a rented model, and only send returns it, so each model built
        // here must reach send to go back to the pool.
        return ObjectPool.Rent<CmdModel>().SetCmd(cmd);
    }

    /// <summary>
    /// Frames the request and sends it through the transport MainGodot registered, then returns
    /// the model to its pool.
    /// </summary>
    private static void send(CmdModel m)
    {
        // The finally disposes the model even when the transport throws, so a failed send still
        // hands the model back.
        try
        {
            DIExtensions.GetModelI<RaldaroClientTransport>().Send(m);
        }
        finally
        {
            m.Dispose();
        }
    }
}
