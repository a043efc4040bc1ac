using System;

public class Effect
{
    public static MyVector newEff = new MyVector();
    public bool enabled;
    public int indexFrom;
    public int indexTo;
    public bool isCenter;
    public bool isMapStaticEff;
    public int layer;
    public WorldLightingManager.LightConfig LightingConfig;
    public int trans;
    public int typeEff;
    public float x;
    public int y;

    public Effect(int effId, int x, int y, int loop, int dx, int dy)
    {
        this.x = x;
        this.y = y;
    }

    public Effect(int effId, Char owner, sbyte value1, int value2, short value3, sbyte value4)
    {
    }

    public static void ClearPendingEffectReloads()
    {
        throw new NotImplementedException();
    }

    public void AddEventId(int evId)
    {
        throw new NotImplementedException();
    }

    public bool isPaintz()
    {
        throw new NotImplementedException();
    }

    public bool ShouldRenderNow()
    {
        throw new NotImplementedException();
    }
}
