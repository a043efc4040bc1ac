using System;
using RALDARO.ClientNew.Engine;
using RALDARO.ClientNew.Infrastructure.GodotAdapters;

public class WorldWeatherEngine
{
    /// <summary>
    /// Brings the map's clock and sky to now. The hour is the server's game_hour, run on at
    /// minutes_per_day real minutes a game day while day and night are allowed. Sun and moon show
    /// fully but in rain or storm, which hide them.
    /// </summary>
    public static void Update()
    {
        double hour = GameCanvas.gameHour;
        if (GameCanvas.allowDayNight && GameCanvas.minutesPerGameDay > 0f)
            hour += (mSystem.currentTimeMillis() - GameCanvas.lastCelestialUpdateMs) / 60000.0 * 24.0 / GameCanvas.minutesPerGameDay;
        TileMap.currGameHour = (hour % 24.0 + 24.0) % 24.0;
        GameCanvas.weatherCelestialVisibility = TileMap.isRain || TileMap.isStorm ? 0f : 1f;
    }
}
