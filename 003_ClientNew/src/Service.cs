using System;

public class Service
{
    private static Service instance;
    public static long curCheckController;
    public static long curCheckMap;
    public static long logController;
    public static long logMap;

    public static Service gI()
    {
        if (instance == null)
            instance = new Service();
        return instance;
    }

    public void androidPack()
    {
        throw new NotImplementedException();
    }

    public void charMove()
    {
        throw new NotImplementedException();
    }

    public void clientOk()
    {
        throw new NotImplementedException();
    }

    public void getBgTemplate(short idImage)
    {
        throw new NotImplementedException();
    }

    public void getPlayerMenu(int charId)
    {
        throw new NotImplementedException();
    }

    public void getResource(int action, MyVector keys)
    {
        throw new NotImplementedException();
    }

    public void login(string username, string pass, string version, int type)
    {
        throw new NotImplementedException();
    }

    public void magicTree(int type)
    {
        throw new NotImplementedException();
    }

    public void requestChangeZone(int value1, int value2)
    {
        throw new NotImplementedException();
    }

    public void requestI18nSync(int version, sbyte entryType, int id)
    {
        throw new NotImplementedException();
    }

    public void selectSkill(short skillTemplateId)
    {
        throw new NotImplementedException();
    }

    public void sendCheckController()
    {
        throw new NotImplementedException();
    }

    public void sendCheckMap()
    {
        throw new NotImplementedException();
    }

    public void sendServerData(int action, int id, byte[] data)
    {
        throw new NotImplementedException();
    }

    public void setClientType()
    {
        throw new NotImplementedException();
    }

    public void updateCaption(sbyte gender)
    {
        throw new NotImplementedException();
    }
}
