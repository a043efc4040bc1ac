using System;
using System.Collections.Generic;
using RALDARO.ClientNew.Engine;

public class Effect
{
    public static MyVector newEff = new MyVector();
    public int effId;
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

    /// <summary>World events the effect belongs to; empty when it belongs to none.</summary>
    public readonly List<int> eventIds = new List<int>();

    public Effect(int effId, int x, int y, int layer, int dx, int dy)
    {
        this.effId = effId;
        this.layer = layer;
        enabled = true;
        this.x = x;
        this.y = y;
    }

    public Effect(int effId, Char owner, sbyte value1, int value2, short value3, sbyte value4)
    {
        this.effId = effId;
        layer = value1;
        enabled = true;
    }

    public static void ClearPendingEffectReloads()
    {
        // Nothing in the tree queues an effect's reload, so none is pending when a map clears its effects.
    }

    public void AddEventId(int evId)
    {
        if (!eventIds.Contains(evId))
            eventIds.Add(evId);
    }

    /// <summary>False while the map has the effect switched off.</summary>
    public bool isPaintz()
    {
        return enabled;
    }

    /// <summary>An effect of world events shows only while one of its events is active.</summary>
    public bool ShouldRenderNow()
    {
        if (eventIds.Count == 0)
            return true;
        for (int i = 0; i < eventIds.Count; i++)
        {
            if (GameCanvas.activeWorldEventIds != null && GameCanvas.activeWorldEventIds.Contains(eventIds[i]))
                return true;
        }
        return false;
    }
}
