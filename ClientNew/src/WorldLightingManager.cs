/*
 * Computes color multipliers and shadow parameters for world drawing from the game hour, the
 * weather and nearby light sources, and paints glow sprites. Ambient color blends between fixed
 * key colors over the day. At night it instead darkens with depth below the ground toward a cave
 * tint, and lights from visible configured effects brighten and warm nearby pixels. The light list
 * is static shared state: UpdateFrameLightSources rebuilds it at most once per game tick,
 * ApplyDynamicLights triggers that rebuild lazily, and PaintBehindTileRadialLights reads the list
 * without rebuilding it. Shadow helpers turn the hour into offset, stretch, skew and alpha, and
 * radial lights draw one cached, procedurally built texture twice.
 */
using RALDARO.ClientNew.Engine;
using RALDARO.ClientNew.Infrastructure.GodotAdapters;
using Godot;
using System;
using System.Collections.Generic;
using Image = RALDARO.ClientNew.Infrastructure.GodotAdapters.Image;

public static class WorldLightingManager
{
    /// <summary>
    /// Built on the first call to GetRadialGlowTexture and reused by every later radial light draw.
    /// </summary>
    private static ImageTexture _radialGlowTexture;

    // ==========================================
    // 1. CHU KỲ THỜI GIAN & MÔ PHỎNG BÓNG MẶT TRỜI 3D
    // ==========================================
    public static bool IsNight(double hour) => hour < 5.5 || hour >= 18.5;

    /// <summary>
    /// True when the sky flag forces night or when the current game hour is before 5.5 or at or
    /// after 18.5. The painting and light-collecting paths use this check, while the modulate
    /// helpers test only the hour they are given.
    /// </summary>
    public static bool IsNightTime()
    {
        return GameCanvas.isNightSky || IsNight(TileMap.currGameHour);
    }

    /// <summary>
    /// Each span lerps from its start color to its end color by the fraction of the span elapsed.
    /// For example, hour 5.5 gives factor (5.5 - 4.5) / 2 = 0.5, halfway from the night blue-violet
    /// to the dawn tint. The 10.5 to 14.5 span uses channels above 1.0, so midday brightens
    /// sprites. The last span's factor is not clamped, so hours past 24 give factors above 1.
    /// </summary>
    public static Color GetAmbientModulate(double hour, string weather = null)
    {
        Color baseColor;
        if (hour < 4.5)
            baseColor = new Color(0.48f, 0.50f, 0.68f, 1.0f); // Ban đêm sâu xanh tím
        else if (hour < 6.5)
            baseColor = new Color(0.48f, 0.50f, 0.68f, 1.0f).Lerp(new Color(0.92f, 0.72f, 0.62f, 1.0f), (float)((hour - 4.5) / 2.0)); // Bình minh
        else if (hour < 10.5)
            baseColor = new Color(0.92f, 0.72f, 0.62f, 1.0f).Lerp(new Color(1.0f, 1.0f, 1.0f, 1.0f), (float)((hour - 6.5) / 4.0)); // Sáng sớm
        else if (hour < 14.5)
            baseColor = new Color(1.05f, 1.03f, 0.95f, 1.0f); // Trưa nắng gắt
        else if (hour < 17.0)
            baseColor = new Color(1.0f, 0.96f, 0.90f, 1.0f); // Chiều nắng nhạt
        else if (hour < 18.8)
            baseColor = new Color(1.0f, 0.96f, 0.90f, 1.0f).Lerp(new Color(0.95f, 0.55f, 0.42f, 1.0f), (float)((hour - 17.0) / 1.8)); // Hoàng hôn
        else if (hour < 20.5)
            baseColor = new Color(0.95f, 0.55f, 0.42f, 1.0f).Lerp(new Color(0.55f, 0.52f, 0.72f, 1.0f), (float)((hour - 18.8) / 1.7)); // Chuyển tối màu tím
        else
            baseColor = new Color(0.55f, 0.52f, 0.72f, 1.0f).Lerp(new Color(0.48f, 0.50f, 0.68f, 1.0f), (float)((hour - 20.5) / 3.5)); // Đêm khuya

        // Làm tối ánh sáng khi trời mưa hoặc giông bão
        if (weather == "Storm" || TileMap.isStorm)
        {
            // Storm is tested first, so it wins when both apply. The TileMap flags darken even
            // when the weather argument is null. Blue is scaled least, so the result turns cooler
            // as well as darker.
            baseColor = new Color(baseColor.R * 0.58f, baseColor.G * 0.6f, baseColor.B * 0.68f, 1.0f);
        }
        else if (weather == "Rain" || TileMap.isRain)
        {
            baseColor = new Color(baseColor.R * 0.82f, baseColor.G * 0.83f, baseColor.B * 0.88f, 1.0f);
        }

        return baseColor;
    }

    /// <summary>
    /// t runs from 0 for layer 0 to 1 for the last layer; for example, layer 2 of 5 gives t = 0.5.
    /// With one layer or none, the ambient color is returned directly, which also avoids dividing
    /// by zero.
    /// </summary>
    public static Color GetBackgroundLayerModulate(int layerIndex, int totalLayers, double hour)
    {
        Color ambient = GetAmbientModulate(hour, TileMap.currWeather);
        if (totalLayers <= 1) return ambient;
        
        float t = (float)layerIndex / (float)(totalLayers - 1);
        
        // At night the first layer is lifted slightly, with extra blue, and the last is dimmed. By
        // day the last layer is only lightly hazed, with blue kept most.
        if (IsNight(hour))
        {
            // Đêm khuya / Giờ rạng sáng hiện đại: Trời chìm tối đen sâu
            Color night0 = new Color(ambient.R * 1.05f, ambient.G * 1.05f, ambient.B * 1.10f, 1.0f);
            Color night1 = new Color(ambient.R * 0.85f, ambient.G * 0.85f, ambient.B * 0.95f, 1.0f);
            return night0.Lerp(night1, t);
        }
        else
        {
            // Ban ngày: Bầu trời cao pha chút sương mờ
            Color day0 = ambient;
            Color day1 = new Color(ambient.R * 0.92f, ambient.G * 0.94f, ambient.B * 0.98f, 1.0f);
            return day0.Lerp(day1, t);
        }
    }

    // =================================================================
    // 2. QUẢN LÝ NGUỒN SÁNG ĐỘNG TẠI THỜI ĐIỂM KHUNG HÌNH
    // =================================================================
    private static readonly List<LightSource> _activeLights = new List<LightSource>();
    /// <summary>
    /// Tick for which _activeLights was last rebuilt. Starting at -1 makes the first call with a
    /// non-negative tick rebuild the list.
    /// </summary>
    private static int _lastUpdatedTick = -1;

    /// <summary>
    /// Position is in world pixels, copied from the effect. Radius, color and intensity come from
    /// its LightConfig.
    /// </summary>
    public struct LightSource
    {
        public float X, Y, Radius;
        public Color Color;
        public float Intensity;
        public int Layer; // 1=Ground, 2=B2, 3=Normal, 4=Front
    }

    /// <summary>
    /// Per-effect light settings. The defaults give a warm orange light of radius 90, and OffsetY
    /// shifts the light vertically from the effect's position.
    /// </summary>
    public class LightConfig
    {
        public bool Enabled { get; set; } = true;
        public float Radius { get; set; } = 90f;
        public Color Color { get; set; } = new Color(1.0f, 0.58f, 0.16f);
        public float Intensity { get; set; } = 1.35f;
        public float OffsetY { get; set; } = 0f;
    }

    /// <summary>
    /// Returns the live shared list, not a copy, so anything a caller adds or removes stays until
    /// the next rebuild.
    /// </summary>
    public static List<LightSource> GetActiveLights() => _activeLights;

    /// <summary>
    /// Accepts RRGGBB or RRGGBBAA with surrounding whitespace and leading '#' characters; for
    /// example, "#FF8000" gives (1.0, about 0.502, 0.0, 1.0). Any other length, or a non-hex digit
    /// that makes Convert.ToByte throw, yields defaultColor.
    /// </summary>
    public static Color ParseHexColor(string hex, Color defaultColor)
    {
        if (string.IsNullOrWhiteSpace(hex)) return defaultColor;
        try
        {
            hex = hex.Trim().TrimStart('#');
            if (hex.Length == 6)
            {
                byte r = Convert.ToByte(hex.Substring(0, 2), 16);
                byte g = Convert.ToByte(hex.Substring(2, 2), 16);
                byte b = Convert.ToByte(hex.Substring(4, 2), 16);
                return new Color(r / 255f, g / 255f, b / 255f, 1.0f);
            }
            else if (hex.Length == 8)
            {
                byte r = Convert.ToByte(hex.Substring(0, 2), 16);
                byte g = Convert.ToByte(hex.Substring(2, 2), 16);
                byte b = Convert.ToByte(hex.Substring(4, 2), 16);
                byte a = Convert.ToByte(hex.Substring(6, 2), 16);
                return new Color(r / 255f, g / 255f, b / 255f, a / 255f);
            }
        }
        catch { }
        return defaultColor;
    }

    /// <summary>
    /// Returns the effect's own config instance when it exists and is enabled, otherwise null.
    /// Callers treat null as no light.
    /// </summary>
    public static LightConfig GetLightConfigForEffect(Effect eff)
    {
        if (eff == null) return null;

        // Lấy từ LightingConfig của hiệu ứng nếu đang bật
        if (eff.LightingConfig != null && eff.LightingConfig.Enabled)
        {
            return eff.LightingConfig;
        }

        return null;
    }

    /// <summary>
    /// Ids 0 to 4 map to fixed aura tints, and any other id falls back to a pale yellow.
    /// </summary>
    public static Color GetAuraLightColor(int idAuraEff)
    {
        switch (idAuraEff)
        {
            case 0: return new Color(1.0f, 0.55f, 0.20f); // Đỏ/Cam cháy bùng (Saiyan Red)
            case 1: return new Color(0.25f, 0.75f, 1.0f); // Xanh dương biển cả (Blue Frieza)
            case 2: return new Color(1.0f, 0.88f, 0.35f); // Vàng chói lọi (Golden SSJ)
            case 3: return new Color(0.85f, 0.35f, 1.0f); // Tím Ác Quỷ (Ultra Ego Purple)
            case 4: return new Color(0.40f, 1.0f, 0.75f); // Vàng lục Phép Thuật (Magic Green)
            default: return new Color(0.95f, 0.85f, 0.5f);
        }
    }

    /// <summary>
    /// The list is cleared before the night check, so in daytime it stays empty and
    /// ApplyDynamicLights returns colors unchanged.
    /// </summary>
    public static void UpdateFrameLightSources()
    {
        if (GameCanvas.gameTick == _lastUpdatedTick) return;
        _lastUpdatedTick = GameCanvas.gameTick;

        _activeLights.Clear();
        if (!IsNightTime()) return;

        // The camera rectangle is widened by 220 pixels on each side so that effects just off
        // screen still light pixels near the edge. With the default radius of 90, that margin
        // covers the whole light.
        int camMinX = GameScr.cmx - 220;
        int camMaxX = GameScr.cmx + GameCanvas.w + 220;
        int camMinY = GameScr.cmy - 220;
        int camMaxY = GameScr.cmy + GameCanvas.h + 220;

        // 1. TẠO CHẮN SÁNG ĐỘNG TỰ DO TỪ WORLD EFFECT CẤU HÌNH
        if (EffecMn.vEff != null)
        {
            for (int e = 0; e < EffecMn.vEff.size(); e++)
            {
                Effect eff = EffecMn.vEff.elementAt(e) as Effect;
                // Only effects that are being painted and rendering in this frame contribute.
                if (eff == null || !eff.isPaintz() || !eff.ShouldRenderNow()) continue;
                if (eff.x < camMinX || eff.x > camMaxX || eff.y < camMinY || eff.y > camMaxY) continue;

                var lightCfg = GetLightConfigForEffect(eff);
                if (lightCfg != null)
                {
                    // Effect layer 0 maps to light layer 3, and negative layers use their absolute
                    // value, so -2 becomes 2.
                    int lightLayer = eff.layer == 0 ? 3 : (eff.layer < 0 ? -eff.layer : eff.layer);
                    _activeLights.Add(new LightSource
                    {
                        X = eff.x,
                        Y = eff.y + lightCfg.OffsetY,
                        Radius = lightCfg.Radius,
                        Color = lightCfg.Color,
                        Intensity = lightCfg.Intensity,
                        Layer = lightLayer
                    });
                }
            }
        }
    }

    // ==========================================
    // 3. CÔNG THỨC LỌC TỬ NGOẠI THẤU SÁNG (BỨC TƯỜNG 2 TẦNG & TẦNG TIỀN CẢNH)
    // ==========================================
    public static float GetLayerPropagationFactor(int lightLayer, int targetLayer)
    {
        // Layer 4 là Tiền cảnh (Bông lúa, khóm lá rủ phía trước): Hoàn toàn trong suốt với đèn, 100% thấu sáng từ sau ra
        if (targetLayer == 4) return 0.0f;

        // Every target layer other than 4 receives the full light; the light's own layer does not
        // change the result.
        return 1.0f;
    }

    /// <summary>
    /// Short form that fixes the target layer at 3 and the radius multiplier at 1.
    /// </summary>
    public static Color ApplyDynamicLights(Color baseCol, int px, int py, float penetration) => ApplyDynamicLights(baseCol, px, py, 3, penetration, 1.0f);

    /// <summary>
    /// Each nearby light adds a smoothed share of influence that pulls the color toward a warm
    /// near-white, plus an additive tint weighted toward red and green. A target of layer 4, or
    /// zero penetration, returns the base color untouched.
    /// </summary>
    public static Color ApplyDynamicLights(Color baseCol, int px, int py, int targetLayer = 3, float penetration = 1.0f, float radiusMultiplier = 1.0f)
    {
        if (targetLayer == 4) return baseCol;
        if (penetration <= 0f) return baseCol;

        // The rebuild happens here when needed, so callers need not call UpdateFrameLightSources
        // first.
        if (GameCanvas.gameTick != _lastUpdatedTick)
        {
            UpdateFrameLightSources();
        }
        if (_activeLights.Count == 0) return baseCol;

        float bestInfluence = 0f;
        float addR = 0f, addG = 0f, addB = 0f;

        for (int i = 0; i < _activeLights.Count; i++)
        {
            var light = _activeLights[i];
            float factor = GetLayerPropagationFactor(light.Layer, targetLayer);
            if (factor <= 0.001f) continue;

            float range = light.Radius * radiusMultiplier;
            float dx = px - light.X;
            float dy = py - light.Y;
            float distSq = dx * dx + dy * dy;
            float rangeSq = range * range;

            // The strict comparison skips lights with zero range, so the division below never sees
            // a range of 0.
            if (distSq < rangeSq)
            {
                float dist = MathF.Sqrt(distSq);
                float normalized = Math.Clamp(1.0f - (dist / range), 0f, 1f);
                // Smoothstep falloff, full strength at the center and fading flat to 0 at the
                // edge. For example, range 90 and distance 45 give normalized 0.5 and
                // smoothInfluence 0.5.
                float smoothInfluence = normalized * normalized * (3.0f - 2.0f * normalized);

                // Intensity is capped at 1.6 for the mix toward warm white, and each light adds
                // less as the total grows. Two lights of intensity 1.35 at half range give 0.675,
                // then 0.675 × (1 − 0.675 × 0.35) ≈ 0.516 more, about 1.19 in total, which is
                // later capped to 1.
                float currInfluence = smoothInfluence * Math.Min(1.6f, light.Intensity) * factor * penetration;
                bestInfluence += currInfluence * (1.0f - bestInfluence * 0.35f);

                // The tint uses the uncapped intensity. For an orange light with R = 1 at the
                // point above, addR = 0.675 × 0.45 ≈ 0.30.
                float glowInfluence = smoothInfluence * light.Intensity * factor * penetration;
                addR += light.Color.R * glowInfluence * 0.45f;
                addG += light.Color.G * glowInfluence * 0.28f;
                addB += light.Color.B * glowInfluence * 0.05f;
            }
        }

        if (bestInfluence > 0f || addR > 0f || addG > 0f || addB > 0f)
        {
            // The mix is capped at full warm white, then the tint is added with channel caps above
            // 1, so lit pixels can overbrighten; base alpha is kept.
            float influence = Math.Min(1.0f, bestInfluence);
            Color warmColor = new Color(1.02f, 1.0f, 0.96f, baseCol.A);
            Color mixed = baseCol.Lerp(warmColor, influence);
            return new Color(
                Math.Min(1.2f, mixed.R + addR),
                Math.Min(1.15f, mixed.G + addG),
                Math.Min(1.05f, mixed.B + addB),
                baseCol.A
            );
        }
        return baseCol;
    }

    /// <summary>
    /// By day every position gets the hour's ambient color. At night the base is a fixed blue-grey
    /// at or above groundY and fades to a dark cave tint over 130 pixels below it; for example, dy
    /// = 65 gives t = 0.5 and (0.315, 0.33, 0.43). Dynamic lights are then applied unless disabled.
    /// </summary>
    public static Color CalculateDepthModulate(int px, int py, int groundY, double hour, int targetLayer = 3, float radiusMultiplier = 1f, bool applyDynamicLights = true)
    {
        // MẶT TRỜI DU CHUYỂN CHIẾU SÀNG BAN NGÀY ĐỒNG BỘ THEO TRỤC XOAY 3 CHIỀU
        if (!IsNight(hour))
        {
            return GetAmbientModulate(hour, TileMap.currWeather);
        }

        Color baseAmbient;
        int dy = py - groundY;
        if (dy <= 0)
        {
            baseAmbient = new Color(0.55f, 0.58f, 0.72f, 1.0f);
        }
        else
        {
            float t = Math.Clamp((float)dy / 130.0f, 0f, 1f);
            Color surface = new Color(0.55f, 0.58f, 0.72f, 1.0f);
            Color deepCave = new Color(0.08f, 0.08f, 0.14f, 1.0f);
            baseAmbient = surface.Lerp(deepCave, t);
        }

        if (applyDynamicLights)
        {
            return ApplyDynamicLights(baseAmbient, px, py, targetLayer, 1.0f, radiusMultiplier);
        }
        return baseAmbient;
    }

    public static Color CalculateDepthModulate(int py, int groundY, double hour, int targetLayer = 3, float radiusMultiplier = 1f)
    {
        // Passes x = 0, so light distances are measured from world x 0 rather than from the
        // pixel's own column.
        return CalculateDepthModulate(0, py, groundY, hour, targetLayer, radiusMultiplier, true);
    }

    public static Color GetTileDepthModulate(int tileX, int tileY, double hour)
    {
        int groundY = TileMap.GetGroundYAt(tileX);
        // Samples at the tile's center pixel; for example, with size 24, tile (3, 5) gives (84,
        // 132).
        int px = tileX * TileMap.size + TileMap.size / 2;
        int py = tileY * TileMap.size + TileMap.size / 2;
        return CalculateDepthModulate(px, py, groundY, hour, 3, 1f, true);
    }

    public static Color GetDepthModulateByPos(int x, int y, double hour, int targetLayer = 3, float radiusMultiplier = 1f)
    {
        // Negative x or a zero tile size falls back to column 0, which avoids dividing by zero.
        int groundY = TileMap.GetGroundYAt(TileMap.size > 0 && x >= 0 ? x / TileMap.size : 0);
        return CalculateDepthModulate(x, y, groundY, hour, targetLayer, radiusMultiplier, true);
    }

    // --- HÀM VẼ THÂN CÂY / PHỤ KIỆN (Mặc định Layer 3) ---
    public static Color GetFoliageModulate(int x, int y, double hour, int targetLayer = 3)
    {
        if (!IsNight(hour))
        {
            return GetAmbientModulate(hour, TileMap.currWeather);
        }
        // Night foliage uses the fixed surface color rather than depth, lit at each light's normal
        // radius.
        return ApplyDynamicLights(new Color(0.55f, 0.58f, 0.72f, 1.0f), x, y, targetLayer, 1f, 1.0f);
    }

    public static Color GetFoliageModulate(double hour)
    {
        if (!IsNight(hour))
        {
            return GetAmbientModulate(hour, TileMap.currWeather);
        }
        // This overload applies no dynamic lights, so the night color is constant.
        return new Color(0.55f, 0.58f, 0.72f, 1.0f);
    }

    // --- HÀM VẼ QUÁI VẬT / TIỀN CẢNH (Mặc định Layer 3/4) ---
    public static Color GetEntityModulate(int cx, int cy, double hour, int targetLayer = 3)
    {
        if (!IsNight(hour))
        {
            return GetAmbientModulate(hour, TileMap.currWeather);
        }
        // Entities are lit out to 1.45 times each light's radius (90 becomes 130.5), so they pick
        // up light farther out than tiles do.
        return ApplyDynamicLights(new Color(0.55f, 0.58f, 0.72f, 1.0f), cx, cy, targetLayer, 1f, 1.45f);
    }

    public static Color GetEntityModulate(double hour)
    {
        if (!IsNight(hour))
        {
            return GetAmbientModulate(hour, TileMap.currWeather);
        }
        return new Color(0.55f, 0.58f, 0.72f, 1.0f);
    }

    /// <summary>
    /// Rain, storm or near-zero celestial visibility return alpha 0, which means no shadow. Night
    /// gives a faint fixed shadow.
    /// </summary>
    public static (float X, float Scale, float SkewX, float Alpha) GetSunShadow(double hour, int height = 30)
    {
        if (TileMap.isRain || TileMap.isStorm || GameCanvas.weatherCelestialVisibility <= 0.05f) return (0f, 1.0f, 1.0f, 0f);

        float cel = GameCanvas.weatherCelestialVisibility;
        if (IsNight(hour))
        {
            return (0f, 0.9f, 0.8f, 0.35f * cel);
        }

        // Maps hours 5.5 to 18.5 onto 0 to π, so the offset swings from one side through zero to
        // the other. At hour 12, t = π/2 gives offset 0, stretch 1, skew 1.0 and alpha 0.85 × cel.
        // At 5.5 with height 30, the result is offset 16.5, stretch 1.65, skew 0.55 and alpha 0.55
        // × cel.
        double t = Math.Clamp((hour - 5.5) / 13.0, 0.0, 1.0) * Math.PI;
        float offsetX = (float)(Math.Cos(t) * (height * 0.55f));
        float scaleY = (float)Math.Abs(Math.Cos(t));
        float stretch = 1.0f + (float)(scaleY * 0.65f);
        float skewX = (float)(Math.Sin(t) * 0.45f + 0.55f);
        float alpha = (float)(0.55f + Math.Sin(t) * 0.30f) * cel;

        return (offsetX, stretch, skewX, alpha);
    }

    public static (float X, float Scale, float SkewX, float Alpha) GetTreeCanopyShadow(double hour, int treeWidth)
    {
        if (TileMap.isRain || TileMap.isStorm || GameCanvas.weatherCelestialVisibility <= 0.05f) return (0f, 1.0f, 1.0f, 0f);

        float cel = GameCanvas.weatherCelestialVisibility;
        if (IsNight(hour))
        {
            // The night shadow scales with width; for example, width 90 gives 2.0, clamped to 1.6.
            float nightScale = (float)Math.Clamp(treeWidth / 45.0, 0.8, 1.6);
            return (0f, nightScale, 0.9f, 0.12f * cel);
        }

        double t = Math.Clamp((hour - 5.5) / 13.0, 0.0, 1.0) * Math.PI;
        float offsetX = (float)(Math.Cos(t) * (treeWidth * 0.18f));
        float scaleY = (float)Math.Abs(Math.Cos(t));
        // Width sets a clamped base scale that grows by up to 35 percent near the ends of the day.
        // Width 84 at hour 12 gives 2.0 clamped to 1.85, times 1, with skew 1.3 and alpha 0.52 ×
        // cel.
        float stretch = (float)(Math.Clamp(treeWidth / 42.0, 0.75, 1.85)) * (1.0f + scaleY * 0.35f);
        float skewX = 0.9f + (float)(Math.Sin(t) * 0.40f);
        float alpha = (float)(0.30f + Math.Sin(t) * 0.22f) * cel;

        return (offsetX, stretch, skewX, alpha);
    }

    /// <summary>
    /// drawX and drawY are screen coordinates. Adding the camera offset gives the world point at
    /// the image's bottom center, 4 pixels above its lower edge, and the shadow is drawn only if a
    /// type 2 tile lies near that root.
    /// </summary>
    public static void PaintTreeCanopyShadow(mGraphics g, Image treeImg, int drawX, int drawY, int imgW, int imgH)
    {
        if (TileMap.bong == null || g == null)
            return;

        var shadow = GetTreeCanopyShadow(TileMap.currGameHour, imgW);
        float offsetX = shadow.X;
        float stretch = shadow.Scale;
        float skewX = shadow.SkewX;
        float alpha = shadow.Alpha;

        if (alpha <= 0.01f) return;

        int rootWorldX = drawX + GameScr.cmx + imgW / 2;
        int rootWorldY = drawY + GameScr.cmy + imgH - 4;

        bool hasRootTile = false;
        int effectiveRootWorldY = rootWorldY;
        // Probes nine points from 8 pixels above to 24 below the root in 4-pixel steps, and the
        // first hit becomes the ground line.
        for (int offset = -8; offset <= 24; offset += 4)
        {
            if (TileMap.tileTypeAt(rootWorldX, rootWorldY + offset, 2))
            {
                hasRootTile = true;
                effectiveRootWorldY = rootWorldY + offset;
                break;
            }
        }

        if (!hasRootTile) return;

        int shadowWorldX = rootWorldX + (int)offsetX;
        bool hasSunTile = false;
        for (int offset = -8; offset <= 24; offset += 4)
        {
            if (TileMap.tileTypeAt(shadowWorldX, effectiveRootWorldY + offset, 2))
            {
                hasSunTile = true;
                break;
            }
        }

        // When no type 2 tile lies where the offset shadow would land, the shadow is pulled back
        // under the trunk and its stretch capped at 1.2.
        if (!hasSunTile)
        {
            offsetX = 0f;
            stretch = Math.Min(stretch, 1.2f);
        }

        // Converts back to screen space: x comes from drawX, and y subtracts the camera offset
        // from the ground line.
        int sx = drawX + imgW / 2 + (int)offsetX;
        int sy = effectiveRootWorldY - GameScr.cmy;
        g.drawShadow(TileMap.bong, sx, sy, stretch, skewX, alpha);
    }

    // ==========================================
    // 4. HIỆU ỨNG ÁNH SÁNG TRÒN TỎA ĐỘNG TỪ ĐÁY ĐIỂM ẢNH
    // ==========================================
    public static ImageTexture GetRadialGlowTexture()
    {
        // Builds the texture once, and later calls return the cached one.
        if (_radialGlowTexture != null) return _radialGlowTexture;

        int size = 128;
        Godot.Image img = Godot.Image.CreateEmpty(size, size, false, Godot.Image.Format.Rgba8);
        // A center of 63.5 falls between the two middle pixels, so the falloff is symmetric.
        float center = (size - 1) / 2f;
        
        for (int y = 0; y < size; y++)
        {
            for (int x = 0; x < size; x++)
            {
                float dx = (x - center) / center;
                float dy = (y - center) / center;
                float distance = MathF.Sqrt(dx * dx + dy * dy);
                
                if (distance >= 1.0f)
                {
                    img.SetPixel(x, y, new Color(1.0f, 1.0f, 1.0f, 0f));
                }
                else
                {
                    // Alpha combines a power falloff with an exponential core. At the center, 0.70
                    // + 0.65 is capped to 1; at half radius it is about 0.31 × 0.70 + 0.12 × 0.65
                    // ≈ 0.30. Pixels are white, so the draw color supplies the tint.
                    float radialHaze = MathF.Pow(1.0f - distance, 1.70f);
                    float edgePulse = MathF.Exp(-distance * 4.2f);
                    float alpha = MathF.Min(1.0f, radialHaze * 0.70f + edgePulse * 0.65f);
                    img.SetPixel(x, y, new Color(1.0f, 1.0f, 1.0f, alpha));
                }
            }
        }
        _radialGlowTexture = ImageTexture.CreateFromImage(img);
        return _radialGlowTexture;
    }

    /// <summary>
    /// Draws only at night. The radius wobbles with the tick by at most 8 percent either way, with
    /// a phase taken from the position so neighbouring lights do not pulse together. A wide glow at
    /// color alpha × intensity × 0.60 comes first, then a core at 45 percent of the radius with
    /// channels capped at 1 and alpha × 0.88; intensity 1.35 with alpha 1 gives 0.81 and about
    /// 1.19.
    /// </summary>
    public static void PaintRadialLight(mGraphics g, float worldX, float worldY, float radius, Color lightColor, float intensity = 1.0f)
    {
        if (g == null) return;
        if (!IsNightTime()) return;

        ImageTexture tex = GetRadialGlowTexture();
        if (tex == null) return;

        float tickScale = 1.0f 
            + MathF.Sin(GameCanvas.gameTick * 0.18f + worldX * 0.05f) * 0.05f 
            + MathF.Cos(GameCanvas.gameTick * 0.38f + worldY * 0.08f) * 0.03f;
        
        float effectiveRadius = radius * tickScale;
        Color glowColor = new Color(lightColor.R, lightColor.G, lightColor.B, lightColor.A * intensity * 0.60f);

        g.drawRadialLight(tex, worldX, worldY, effectiveRadius, glowColor);
        
        float coreRadius = effectiveRadius * 0.45f;
        Color coreColor = new Color(
            MathF.Min(1.0f, lightColor.R * 1.15f), 
            MathF.Min(1.0f, lightColor.G * 1.12f + 0.08f), 
            MathF.Min(1.0f, lightColor.B * 0.8f + 0.15f), 
            lightColor.A * intensity * 0.88f
        );
        g.drawRadialLight(tex, worldX, worldY, coreRadius, coreColor);
    }

    public static void PaintAuraRadialLight(mGraphics g, int cx, int cy, int idAuraEff)
    {
        // Ánh sáng được lấy từ LightingConfig của hiệu ứng, không vẽ gì ở đây.
    }

    /// <summary>
    /// Paints the config-driven light for one effect at the given position; unlike
    /// UpdateFrameLightSources, it does not check isPaintz or the camera bounds.
    /// </summary>
    public static void PaintEffectRadialLight(mGraphics g, int ex, int ey, Effect eff)
    {
        if (eff == null || !eff.ShouldRenderNow()) return;

        var lightCfg = GetLightConfigForEffect(eff);
        if (lightCfg == null || !lightCfg.Enabled) return;

        PaintRadialLight(g, ex, ey + lightCfg.OffsetY, lightCfg.Radius, lightCfg.Color, lightCfg.Intensity);
    }

    /// <summary>
    /// Reads the shared list without rebuilding it, so it shows the lights collected on the latest
    /// tick that UpdateFrameLightSources ran. Lights on layer 3 or below are drawn 15 percent wider
    /// at 75 percent intensity, and higher layers are skipped.
    /// </summary>
    public static void PaintBehindTileRadialLights(mGraphics g)
    {
        if (g == null || !IsNightTime()) return;

        if (_activeLights.Count == 0) return;

        for (int i = 0; i < _activeLights.Count; i++)
        {
            var light = _activeLights[i];
            if (light.Layer <= 3)
            {
                PaintRadialLight(g, light.X, light.Y, light.Radius * 1.15f, light.Color, light.Intensity * 0.75f);
            }
        }
    }
}
