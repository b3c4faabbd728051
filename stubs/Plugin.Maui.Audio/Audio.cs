// Stand-in for Plugin.Maui.Audio (the speaker): Play reads the WAV it is given and reports that it played it,
// on the console and in AudioManager.Played.
using System.Text;

namespace Plugin.Maui.Audio;

/// <summary>
/// Instead of sounding, Play parses its stream's RIFF/WAVE chunks and logs channels, rate, bit
/// depth and duration to AudioManager.Played and the console; AddAudio here returns the builder
/// unchanged, unlike the library, which registers its audio manager as a service.
/// </summary>
public static class AudioExtensions
{
    public static MauiAppBuilder AddAudio(this MauiAppBuilder builder) => builder;
}

/// <summary>A sound the speaker played.</summary>
public record PlayedSound(int Channels, int SampleRate, int BitsPerSample, TimeSpan Duration)
{
    public override string ToString() =>
        $"Ton gespielt: {(int)Duration.TotalMilliseconds} ms, {Channels} Kanal/Kanäle, {SampleRate} Hz, {BitsPerSample} Bit";
}

public class AudioManager
{
    public static AudioManager Current { get; } = new();

    /// <summary>Everything played so far, oldest first.</summary>
    public static List<PlayedSound> Played { get; } = new();

    public Player CreatePlayer(Stream audioStream) => new(audioStream);

    public class Player(Stream stream)
    {
        public void Play()
        {
            var sound = ReadWav(stream);
            lock (Played) Played.Add(sound);
            Console.WriteLine(sound);
        }
    }

    // RIFF/WAVE: the "fmt " chunk gives the format, the "data" chunk's length the duration.
    static PlayedSound ReadWav(Stream stream)
    {
        using var r = new BinaryReader(stream, Encoding.ASCII, leaveOpen: true);
        string Tag() => Encoding.ASCII.GetString(r.ReadBytes(4));
        try
        {
            if (Tag() != "RIFF") throw new InvalidDataException("Keine WAV-Datei");
            r.ReadUInt32();
            if (Tag() != "WAVE") throw new InvalidDataException("Keine WAV-Datei");
            int channels = 0, rate = 0, bits = 0, byteRate = 0;
            while (true)
            {
                string id = Tag();
                uint size = r.ReadUInt32();
                if (id == "fmt ")
                {
                    var fmt = r.ReadBytes((int)size);
                    channels = BitConverter.ToUInt16(fmt, 2);
                    rate = BitConverter.ToInt32(fmt, 4);
                    byteRate = BitConverter.ToInt32(fmt, 8);
                    bits = BitConverter.ToUInt16(fmt, 14);
                }
                else if (id == "data")
                {
                    if (byteRate == 0) throw new InvalidDataException("WAV-Datei ohne Format");
                    return new PlayedSound(channels, rate, bits, TimeSpan.FromSeconds((double)size / byteRate));
                }
                else r.ReadBytes((int)size);
                if (size % 2 == 1) r.ReadByte();
            }
        }
        catch (EndOfStreamException) { throw new InvalidDataException("WAV-Datei unvollständig"); }
    }
}
