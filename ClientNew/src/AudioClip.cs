/*
 * Wraps Godot audio playback: AudioClip pairs a name with an AudioStream, and AudioSource plays
 * it. AudioSource lazily keeps one reusable AudioStreamPlayer under MainGodot.Instance for Play
 * and Stop, while PlayOneShot builds a separate short-lived player per call. All node work runs
 * through MainGodot.RunOnMainThread, and ApplyLoop writes the loop setting into the stream object
 * itself before playback.
 */
using Godot;

public class AudioClip
{
    public string name { get; set; }
    public AudioStream stream { get; set; }
}

public class AudioSource
{
    private AudioStreamPlayer _playerNode;
    public AudioClip clip { get; set; }
    public bool loop { get; set; }
    private float _volume = 1f;
    public float volume
    {
        get { return _volume; }
        set
        {
            _volume = value;
            if (_playerNode != null && GodotObject.IsInstanceValid(_playerNode))
            {
                // Clamping to 0.0001 keeps LinearToDb finite: 0.0001 gives -80 dB and 1 gives 0
                // dB. Without a live player the value is only stored until the next Play.
                _playerNode.VolumeDb = Mathf.LinearToDb(RALDARO.ClientNew.Infrastructure.Collections.Mathf.Clamp(_volume, 0.0001f, 1f));
            }
        }
    }
    public bool isPlaying => _playerNode != null && GodotObject.IsInstanceValid(_playerNode) && _playerNode.Playing;

    /// <summary>
    /// Reuses the cached player while it is still a valid Godot object, otherwise adds a new one
    /// under MainGodot.Instance; returns null when no main node exists yet.
    /// </summary>
    private AudioStreamPlayer GetOrCreatePlayer()
    {
        if (_playerNode != null && GodotObject.IsInstanceValid(_playerNode)) return _playerNode;

        if (MainGodot.Instance == null) return null;

        _playerNode = new AudioStreamPlayer();
        _playerNode.Bus = "Master";
        MainGodot.Instance.AddChild(_playerNode);
        return _playerNode;
    }

    /// <summary>Phát clip gán sẵn trên main thread Godot.</summary>
    public void Play()
    {
        if (clip?.stream == null) return;
        // The callback reads clip, loop and volume when it runs, which is a later frame when Play
        // is called off the main thread.
        MainGodot.RunOnMainThread(() =>
        {
            var p = GetOrCreatePlayer();
            if (p == null) return;
            ApplyLoop(clip.stream, loop);
            p.Stream = clip.stream;
            p.VolumeDb = Mathf.LinearToDb(RALDARO.ClientNew.Infrastructure.Collections.Mathf.Clamp(volume, 0.0001f, 1f));
            p.Play(0);
        });
    }

    public void Stop()
    {
        MainGodot.RunOnMainThread(() =>
        {
            if (_playerNode != null && GodotObject.IsInstanceValid(_playerNode))
                _playerNode.Stop();
        });
    }

    /// <summary>Tương đương Stop: không giữ vị trí phát.</summary>
    public void Pause() => Stop();

    /// <summary>Phát một lần trên player tạm riêng, tự giải phóng khi phát xong.</summary>
    public void PlayOneShot(AudioClip oneShotClip, float volumeScale = 1f)
    {
        if (oneShotClip?.stream == null) return;
        MainGodot.RunOnMainThread(() =>
        {
            if (MainGodot.Instance == null) return;
            // Loop is forced off so the stream ends, Finished fires and the node frees itself;
            // this setting stays on the shared stream object.
            ApplyLoop(oneShotClip.stream, false);
            var player = new AudioStreamPlayer();
            player.Bus = "Master";
            player.Stream = oneShotClip.stream;
            player.VolumeDb = Mathf.LinearToDb(RALDARO.ClientNew.Infrastructure.Collections.Mathf.Clamp(volume * volumeScale, 0.0001f, 1f));
            player.Finished += () =>
            {
                if (GodotObject.IsInstanceValid(player)) player.QueueFree();
            };
            MainGodot.Instance.AddChild(player);
            player.Play(0);
        });
    }

    private static void ApplyLoop(AudioStream stream, bool isLoop)
    {
        if (stream is AudioStreamWav wav)
        {
            if (isLoop)
            {
                wav.LoopMode = AudioStreamWav.LoopModeEnum.Forward;
                if (wav.LoopEnd <= 0 && wav.Data != null)
                {
                    // Bytes per frame: 16-bit stereo is 2*2 = 4, so 176400 bytes of data give
                    // LoopEnd 44100; any other format counts one byte per sample.
                    int frameSize = (wav.Format == AudioStreamWav.FormatEnum.Format16Bits ? 2 : 1) * (wav.Stereo ? 2 : 1);
                    wav.LoopEnd = frameSize > 0 ? wav.Data.Length / frameSize : wav.Data.Length;
                }
            }
            else
            {
                wav.LoopMode = AudioStreamWav.LoopModeEnum.Disabled;
            }
        }
        else if (stream is AudioStreamMP3 mp3)
        {
            // MP3 and Ogg Vorbis streams carry a plain Loop flag; other stream types are left
            // unchanged.
            mp3.Loop = isLoop;
        }
        else if (stream is AudioStreamOggVorbis ogg)
        {
            ogg.Loop = isLoop;
        }
    }
}
