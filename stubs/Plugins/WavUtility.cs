// Small replacement for the outside library WavUtility (not served): reads a PCM WAV file (8, 16, 24 or 32 bits) into
// an AudioClip.
using System;
using System.IO;
using System.Text;
using UnityEngine;

public static class WavUtility
{
    public static AudioClip ToAudioClip(string filePath)
    {
        byte[] b = File.ReadAllBytes(filePath);
        if (b.Length < 12 || Encoding.ASCII.GetString(b, 0, 4) != "RIFF" || Encoding.ASCII.GetString(b, 8, 4) != "WAVE")
            throw new FormatException("Not a WAV file: " + filePath);
        int format = 0, channels = 0, frequency = 0, bits = 0;
        float[] samples = null;
        // The chunks follow the 12-byte header, each an id, a size and a body padded to an even length.
        for (long p = 12; p + 8 <= b.Length; )
        {
            string id = Encoding.ASCII.GetString(b, (int)p, 4);
            int body = (int)p + 8;
            long size = Math.Min(BitConverter.ToUInt32(b, (int)p + 4), b.Length - body);
            if (id == "fmt " && size >= 16)
            {
                format = BitConverter.ToUInt16(b, body);
                channels = BitConverter.ToUInt16(b, body + 2);
                frequency = BitConverter.ToInt32(b, body + 4);
                bits = BitConverter.ToUInt16(b, body + 14);
                if (format == 0xFFFE && size >= 26)
                    format = BitConverter.ToUInt16(b, body + 24); // WAVE_FORMAT_EXTENSIBLE: the sub-format's code
            }
            else if (id == "data")
                samples = Samples(b, body, (int)size, bits);
            p = body + size + (size & 1);
        }
        if (format != 1 || channels == 0 || samples == null)
            throw new FormatException("Not a PCM WAV file: " + filePath);
        AudioClip clip = AudioClip.Create(Path.GetFileName(filePath), samples.Length / channels, channels, frequency, false);
        clip.SetData(samples, 0);
        return clip;
    }

    // Interleaved samples from -1 to 1; 8-bit samples are unsigned, the others signed little-endian.
    static float[] Samples(byte[] b, int start, int length, int bits)
    {
        if (bits != 8 && bits != 16 && bits != 24 && bits != 32)
            throw new FormatException("Unsupported WAV sample size: " + bits + " bits");
        int bytes = bits / 8;
        float[] s = new float[length / bytes];
        for (int i = 0; i < s.Length; i++)
        {
            int o = start + i * bytes;
            if (bits == 8)
                s[i] = (b[o] - 128) / 128f;
            else if (bits == 16)
                s[i] = BitConverter.ToInt16(b, o) / 32768f;
            else if (bits == 24)
                s[i] = (b[o] | b[o + 1] << 8 | (sbyte)b[o + 2] << 16) / 8388608f;
            else
                s[i] = BitConverter.ToInt32(b, o) / 2147483648f;
        }
        return s;
    }
}
