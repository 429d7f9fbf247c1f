using System;
using System.Collections;
using System.IO;
using System.Resources;
using System.Runtime.InteropServices;
using System.Threading;
using System.Windows.Forms;
using DXGraphics;
using NAudio.Wave;
using Xunit;

[CollectionDefinition("Audio")]
public class AudioCollection : ICollectionFixture<AudioFolder> { }

/// <summary>
/// The folder laid out as Audio reads it, with small sounds made here: assets/sfx/audio.txt and the
/// loose effect files in Assets/SFX beside the program, Assets/SFX/SFX.resources in the current folder.
/// </summary>
public sealed class AudioFolder : IDisposable
{
    public const string AudioTxt =
        "--volumegroups\n" +
        "## --sounds (skipped, or the next line would be a sound)\n" +
        "ui 80\n" +
        "loud 150\n" +
        "quiet x 5\n" +
        "--soundtags\n" +
        "clicktag click.wav ui 50\n" +
        "longtag a long.wav\n" +
        "--sounds\n" +
        "click clicktag 50\n" +
        "long longtag\n" +
        "boom boom.mp3 loud\n" +
        "hush click.wav quiet 50\n" +
        "folder folder.wav\n" +
        "--volumegroups\n" +
        "broken 5o\n" +
        "--sounds\n" +
        "late click.wav\n";

    [DllImport("__Internal")]
    private static extern int mono_runtime_set_main_args(int argc, string[] argv);

    private readonly string[] written;

    public AudioFolder()
    {
        // Under the test runner the program is the runner's host, outside the build; naming the test
        // assembly as the program puts Application.StartupPath in the build output, as a game's exe folder.
        string[] args = Environment.GetCommandLineArgs();
        args[0] = typeof(AudioFolder).Assembly.Location;
        mono_runtime_set_main_args(args.Length, args);

        string sfx = Path.Combine(Application.StartupPath, "Assets", "SFX");
        Directory.CreateDirectory(Path.Combine(Application.StartupPath, "assets", "sfx"));
        Directory.CreateDirectory(sfx);
        Directory.CreateDirectory(Path.Combine("Assets", "SFX"));
        written = new[]
        {
            Path.Combine(Application.StartupPath, "assets", "sfx", "audio.txt"),
            Path.Combine("Assets", "SFX", "SFX.resources"),
            Path.Combine(sfx, "folder.wav"), Path.Combine(sfx, "music.mp3"), Path.Combine(sfx, "short.mp3"),
            Path.Combine(sfx, "short48k.mp3"),
        };
        File.WriteAllText(written[0], AudioTxt);
        using (ResourceWriter pack = new ResourceWriter(written[1]))
        {
            pack.AddResource("click", new MemoryStream(Wav(22050, 0.5)));
            pack.AddResource("long", new MemoryStream(Wav(44100, 3)));
            pack.AddResource("boom", Mp3(24));
        }
        File.WriteAllBytes(written[2], Wav(44100, 0.5));
        File.WriteAllBytes(written[3], Mp3(200));
        File.WriteAllBytes(written[4], Mp3(4));
        File.WriteAllBytes(written[5], Mp3(4, 0x94, 384));
    }

    public string Music { get { return written[3]; } }
    public string ShortMusic { get { return written[4]; } }
    public string ShortMusic48k { get { return written[5]; } }

    /// <summary>16-bit mono silence.</summary>
    private static byte[] Wav(int rate, double seconds)
    {
        MemoryStream ms = new MemoryStream();
        using (WaveFileWriter writer = new WaveFileWriter(ms, new WaveFormat(rate, 16, 1)))
        {
            byte[] data = new byte[(int)(rate * seconds) * 2];
            writer.Write(data, 0, data.Length);
            writer.Flush();
            return ms.ToArray();
        }
    }

    /// <summary>
    /// MPEG-1 Layer III frames, 128 kbit/s stereo, 1152 samples each: 417 bytes at 44.1 kHz, or 384 at
    /// 48 kHz (rate bits 0x94).
    /// </summary>
    private static byte[] Mp3(int frames, byte rateBits = 0x90, int frameLength = 417)
    {
        byte[] data = new byte[frameLength * frames];
        for (int i = 0; i < data.Length; i += frameLength)
        {
            data[i] = 0xFF;
            data[i + 1] = 0xFB;
            data[i + 2] = rateBits;
        }
        return data;
    }

    /// <summary>The sample Audio holds for a file; its volume is seen nowhere else.</summary>
    public static AudioSample Sample(Audio audio, string filename)
    {
        IDictionary loaded = (IDictionary)typeof(Audio).GetField("soundDataDictionary",
            System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).GetValue(audio);
        object data = loaded[filename];
        return (AudioSample)data.GetType().GetField("sample").GetValue(data);
    }

    public static bool Within(Func<bool> condition, int milliseconds = 5000)
    {
        DateTime end = DateTime.Now.AddMilliseconds(milliseconds);
        while (!condition())
        {
            if (DateTime.Now > end) { return false; }
            Thread.Sleep(10);
        }
        return true;
    }

    public void Dispose()
    {
        foreach (string file in written)
        {
            File.Delete(file);
        }
    }
}
