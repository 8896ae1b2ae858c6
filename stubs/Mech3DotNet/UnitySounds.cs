// Stand-in for Mech3DotNet.UnitySounds: reads the sound archive (as JSON) and loose PCM .wav files.
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using Mech3DotNet.Zbd;

namespace Mech3DotNet
{
    internal class SoundJson
    {
        public string name;
        public int channels;
        public int frequency;
        public float[] samples;
    }

    public static class UnitySounds
    {
        // samples are interleaved, -1..1.
        public delegate void ReadSoundCb(string filename, int channels, int frequency, float[] samples);

        public static void ReadSoundsAsWav(string path, GameType game, ReadSoundCb cb)
        {
            foreach (SoundJson s in ZbdJson.Read<List<SoundJson>>(path))
            {
                cb(s.name, s.channels, s.frequency, s.samples);
            }
        }

        public static void ReadSoundAsWav(string wavPath, ReadSoundCb cb)
        {
            using (var reader = new BinaryReader(File.OpenRead(wavPath)))
            {
                if (Tag(reader) != "RIFF" || reader.ReadInt32() < 0 || Tag(reader) != "WAVE")
                {
                    throw new InvalidDataException(wavPath + " is not a RIFF WAVE file");
                }

                int channels = 0, frequency = 0, bits = 0;
                float[] samples = null;
                while (samples == null)
                {
                    string id = Tag(reader);
                    int size = reader.ReadInt32();
                    long next = reader.BaseStream.Position + size + (size & 1);
                    if (id == "fmt ")
                    {
                        if (reader.ReadInt16() != 1)
                        {
                            throw new InvalidDataException(wavPath + " is not PCM");
                        }
                        channels = reader.ReadInt16();
                        frequency = reader.ReadInt32();
                        reader.ReadInt32();
                        reader.ReadInt16();
                        bits = reader.ReadInt16();
                    }
                    else if (id == "data")
                    {
                        byte[] data = reader.ReadBytes(size);
                        if (bits == 8)
                        {
                            samples = new float[data.Length];
                            for (int i = 0; i < samples.Length; i++)
                            {
                                samples[i] = (data[i] - 128) / 128f;
                            }
                        }
                        else if (bits == 16)
                        {
                            samples = new float[data.Length / 2];
                            for (int i = 0; i < samples.Length; i++)
                            {
                                samples[i] = BitConverter.ToInt16(data, i * 2) / 32768f;
                            }
                        }
                        else
                        {
                            throw new InvalidDataException(wavPath + ": only 8 and 16 bit PCM is read");
                        }
                    }
                    reader.BaseStream.Position = next;
                }

                cb(Path.GetFileName(wavPath), channels, frequency, samples);
            }
        }

        static string Tag(BinaryReader reader)
        {
            byte[] tag = reader.ReadBytes(4);
            if (tag.Length < 4)
            {
                throw new EndOfStreamException();
            }
            return Encoding.ASCII.GetString(tag);
        }
    }
}
