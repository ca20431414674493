// Stand-in for Unity's UnityEngine.Networking.DownloadHandlerAudioClip (the engine's assembly, not available here).
// It decodes what it receives: RIFF/WAVE PCM or float data for AudioType.WAV, MPEG audio (through NLayer) for AudioType.MPEG.
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using NLayer;

namespace UnityEngine.Networking
{
    public sealed class DownloadHandlerAudioClip
    {
        private readonly AudioType m_audioType;

        public DownloadHandlerAudioClip(string url, AudioType audioType)
        {
            m_audioType = audioType;
        }

        public AudioClip audioClip { get; private set; }

        public static AudioClip GetContent(UnityWebRequest www)
        {
            if (www == null) throw new ArgumentNullException(nameof(www));
            if (www.m_audioHandler == null) throw new InvalidOperationException("The request has no audio clip download handler.");
            return www.m_audioHandler.audioClip;
        }

        internal string Receive(byte[] data, string clipName)
        {
            try
            {
                switch (m_audioType)
                {
                    case AudioType.WAV:
                        audioClip = DecodeWav(data, clipName);
                        return null;
                    case AudioType.MPEG:
                        audioClip = DecodeMpeg(data, clipName);
                        return null;
                    default:
                        // Types other than WAV and MPEG end as a data processing error here,
                        // whereas Unity also decodes types such as OGGVORBIS.
                        return "Audio type " + m_audioType + " cannot be decoded.";
                }
            }
            catch (Exception e)
            {
                return "Failed to decode audio: " + e.Message;
            }
        }

        private static AudioClip DecodeWav(byte[] data, string clipName)
        {
            using var reader = new BinaryReader(new MemoryStream(data));
            if (Encoding.ASCII.GetString(reader.ReadBytes(4)) != "RIFF") throw new InvalidDataException("Not a RIFF file.");
            reader.ReadInt32();
            if (Encoding.ASCII.GetString(reader.ReadBytes(4)) != "WAVE") throw new InvalidDataException("Not a WAVE file.");

            int format = 0, channels = 0, rate = 0, bits = 0;
            byte[] pcm = null;
            while (reader.BaseStream.Position + 8 <= reader.BaseStream.Length && pcm == null)
            {
                string id = Encoding.ASCII.GetString(reader.ReadBytes(4));
                int size = reader.ReadInt32();
                long next = reader.BaseStream.Position + size + (size & 1);
                if (id == "fmt ")
                {
                    format = reader.ReadUInt16();
                    channels = reader.ReadUInt16();
                    rate = reader.ReadInt32();
                    reader.ReadInt32();
                    reader.ReadUInt16();
                    bits = reader.ReadUInt16();
                    if (format == 0xFFFE && size >= 40)
                    {
                        reader.ReadBytes(8);
                        format = reader.ReadUInt16();
                    }
                }
                else if (id == "data")
                {
                    pcm = reader.ReadBytes(Math.Min(size, (int)(reader.BaseStream.Length - reader.BaseStream.Position)));
                }
                reader.BaseStream.Position = Math.Min(next, reader.BaseStream.Length);
            }

            if (channels <= 0 || rate <= 0) throw new InvalidDataException("Missing or invalid fmt chunk.");
            if (pcm == null) throw new InvalidDataException("Missing data chunk.");
            int bytesPerSample = bits / 8;
            if (bytesPerSample == 0) throw new InvalidDataException("Invalid bits per sample.");
            var samples = new float[pcm.Length / bytesPerSample / channels * channels];
            for (int i = 0; i < samples.Length; i++)
            {
                int o = i * bytesPerSample;
                samples[i] = (format, bits) switch
                {
                    (1, 8) => (pcm[o] - 128) / 128f,
                    (1, 16) => BitConverter.ToInt16(pcm, o) / 32768f,
                    (1, 24) => ((pcm[o] | pcm[o + 1] << 8 | (sbyte)pcm[o + 2] << 16)) / 8388608f,
                    (1, 32) => BitConverter.ToInt32(pcm, o) / 2147483648f,
                    (3, 32) => BitConverter.ToSingle(pcm, o),
                    (3, 64) => (float)BitConverter.ToDouble(pcm, o),
                    _ => throw new NotSupportedException("WAV format " + format + " with " + bits + " bits is not supported.")
                };
            }
            return new AudioClip(clipName, samples, channels, rate);
        }

        private static AudioClip DecodeMpeg(byte[] data, string clipName)
        {
            using var mpeg = new MpegFile(new MemoryStream(data));
            var samples = new List<float>();
            var buffer = new float[4096];
            int read;
            while ((read = mpeg.ReadSamples(buffer, 0, buffer.Length)) > 0)
            {
                for (int i = 0; i < read; i++) samples.Add(buffer[i]);
            }
            if (samples.Count == 0 || mpeg.Channels <= 0 || mpeg.SampleRate <= 0) throw new InvalidDataException("No MPEG audio frames were decoded.");
            return new AudioClip(clipName, samples.ToArray(), mpeg.Channels, mpeg.SampleRate);
        }
    }
}
