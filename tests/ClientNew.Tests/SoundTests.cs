/*
 * Tests that rainy weather starts a looping rain sound and a change of weather stops it. A tiny
 * WAV file is delivered as a download first, the weather is set through ClientPacketHelper, and
 * one harness step lets Sound react. The private bgSounds map is then read through reflection.
 */
using System.Reflection;
using System.Text;
using Godot;
using RALDARO.ClientNew.Network.Handlers;

namespace ClientNew.Tests;

[Collection("Client")]
public class SoundTests(ClientHarness client)
{
    /// <summary>A 16-bit mono WAV of two silent samples.</summary>
    private static byte[] Wav()
    {
        using var m = new MemoryStream();
        using var w = new BinaryWriter(m);
        w.Write(Encoding.ASCII.GetBytes("RIFF")); w.Write(40); w.Write(Encoding.ASCII.GetBytes("WAVEfmt "));
        // PCM, one channel, 8000 Hz, 2-byte blocks of 16 bits; data holds four zero bytes.
        w.Write(16); w.Write((short)1); w.Write((short)1); w.Write(8000); w.Write(16000); w.Write((short)2); w.Write((short)16);
        w.Write(Encoding.ASCII.GetBytes("data")); w.Write(4); w.Write(0);
        return m.ToArray();
    }

    [Fact]
    public void RainWeatherLoopsTheRainSoundUntilTheWeatherTurns()
    {
        // Provides the rain file that Sound loads.
        DrawTests.Download(client, "sound/rain.wav", Wav());

        ClientPacketHelper.KeyValueAction("weather", "RainLight");
        // The weather change takes effect only after a frame is stepped.
        client.Step();
        // The rain's source, as Sound keeps it by background id.
        var sources = (Dictionary<int, AudioSource>)typeof(Sound).GetField("bgSounds", BindingFlags.NonPublic | BindingFlags.Static)!.GetValue(null)!;
        var rain = sources[SoundMn.RAIN];
        Assert.True(rain.isPlaying);
        // The clip must be a WAV stream set to loop forward.
        Assert.Equal(AudioStreamWav.LoopModeEnum.Forward, Assert.IsType<AudioStreamWav>(rain.clip.stream).LoopMode);

        ClientPacketHelper.KeyValueAction("weather", "Snow");
        client.Step();
        // The same source object is checked, so the switch to snow stopped it.
        Assert.False(rain.isPlaying);
    }
}
