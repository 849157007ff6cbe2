// Makes the silent placeholder XACT audio the game loads: TowerDefSounds.xgs, one <bank>.xsb per line of cues.txt, GameObjects.xwb.
using System.Text;

namespace XactPlaceholders
{
    /// <summary>
    /// Writes the XACT files byte for byte as MonoGame's AudioEngine, SoundBank and WaveBank read them.
    /// Fields those readers skip are zero; offsets of tables that are absent are 0xFFFFFFFF.
    /// Usage: dotnet run --project tools/XactPlaceholders [-- output folder, default 003_TowerDefense/Content]
    /// </summary>
    public static class Program
    {
        #region Layout constants
        private const string SettingsFile = "TowerDefSounds.xgs";
        private const string WaveBankName = "GameObjects";
        private const ushort ToolVersion = 46;
        private const byte Platform = 1;
        private const uint None = 0xFFFFFFFF;
        private const byte ZeroDecibels = 0xB4;     // XACT's volume byte for 0 dB
        private const int SampleRate = 22050;
        private const int SampleCount = 2205;       // 0.1 s of 16-bit mono silence
        #endregion

        #region Engine settings
        /// <summary>
        /// Categories; a sound names its category by index. Global and Default are XACT's own.
        /// </summary>
        private static readonly string[] Categories = { "Global", "Default", "Music", "Effects" };

        /// <summary>
        /// Variables. Flags: 1 public, 2 read-only, 4 cue instance (else global), 8 reserved.
        /// The reserved ones are XACT's standard set (Cue.Apply3D needs Distance and OrientationAngle);
        /// DistanceToImpact is set by Fireball on the meteor and fireball cues (the emitter's progress to its target).
        /// </summary>
        private static readonly (string Name, byte Flags, float Initial, float Min, float Max)[] Variables =
        {
            ("SpeedOfSound", 0x09, 343.5f, 0f, 1000000f),
            ("Distance", 0x0D, 0f, 0f, float.MaxValue),
            ("DopplerPitchScalar", 0x0D, 1f, 0f, 4f),
            ("OrientationAngle", 0x0D, 0f, -180f, 180f),
            ("NumCueInstances", 0x0F, 0f, 0f, 1024f),
            ("AttackTime", 0x0D, 0f, 0f, 80000f),
            ("ReleaseTime", 0x0D, 0f, 0f, 80000f),
            ("DistanceToImpact", 0x05, 0f, 0f, 100f),
        };
        #endregion

        #region Entry point
        public static void Main(string[] args)
        {
            string output = args.Length > 0 ? args[0] : Path.Combine("003_TowerDefense", "Content");
            Directory.CreateDirectory(output);

            File.WriteAllBytes(Path.Combine(output, SettingsFile), WriteSettings());
            File.WriteAllBytes(Path.Combine(output, WaveBankName + ".xwb"), WriteWaveBank());

            foreach (string line in File.ReadAllLines(Path.Combine(AppContext.BaseDirectory, "cues.txt")))
            {
                if (line.Trim().Length == 0 || line.TrimStart().StartsWith('#'))
                    continue;

                int colon = line.IndexOf(':');
                string[] head = line.Substring(0, colon).Split(' ', StringSplitOptions.RemoveEmptyEntries);
                string[] cues = line.Substring(colon + 1).Split(',', StringSplitOptions.TrimEntries | StringSplitOptions.RemoveEmptyEntries);
                int category = Array.IndexOf(Categories, head[1]);
                if (category < 0)
                    throw new InvalidDataException("Unknown category " + head[1] + " in: " + line);

                File.WriteAllBytes(Path.Combine(output, head[0] + ".xsb"), WriteSoundBank(head[0], (ushort)category, cues));
                Console.WriteLine(head[0] + ".xsb (" + head[1] + "): " + string.Join(", ", cues));
            }
        }
        #endregion

        #region Writers
        /// <summary>
        /// TowerDefSounds.xgs, read by AudioEngine: 77-byte header, categories, variables, their names.
        /// </summary>
        private static byte[] WriteSettings()
        {
            byte[] categoryNames = Names(Categories);
            byte[] variableNames = Names(Variables.Select(v => v.Name));
            uint categoriesOffset = 77;
            uint variablesOffset = categoriesOffset + 10 * (uint)Categories.Length;
            uint categoryNamesOffset = variablesOffset + 13 * (uint)Variables.Length;
            uint variableNamesOffset = categoryNamesOffset + (uint)categoryNames.Length;

            var stream = new MemoryStream();
            var w = new BinaryWriter(stream);
            WriteFileHeader(w, "XGSF", 42);
            w.Write((ushort)Categories.Length);
            w.Write((ushort)Variables.Length);
            w.Write((ushort)0);                     // unknown counts
            w.Write((ushort)0);
            w.Write((ushort)0);                     // RPC curves
            w.Write((ushort)0);                     // DSP presets
            w.Write((ushort)0);                     // DSP parameters
            w.Write(categoriesOffset);
            w.Write(variablesOffset);
            w.Write(None);                          // unknown, category name index, unknown, variable name index
            w.Write(None);
            w.Write(None);
            w.Write(None);
            w.Write(categoryNamesOffset);
            w.Write(variableNamesOffset);
            w.Write(None);                          // RPC curves, DSP presets, DSP parameters
            w.Write(None);
            w.Write(None);
            Check(stream, categoriesOffset);

            for (int i = 0; i < Categories.Length; i++)
            {
                w.Write((byte)0xFF);                // no instance limit
                w.Write((ushort)0);                 // fade in, fade out (ms)
                w.Write((ushort)0);
                w.Write((byte)0);                   // crossfade type, max-instance behaviour
                w.Write((ushort)(i == 0 ? 0xFFFF : 0)); // parent: Global
                w.Write(ZeroDecibels);
                w.Write((byte)(Categories[i] == "Music" ? 0x03 : 0x02)); // 1 background music, 2 public
            }

            foreach (var v in Variables)
            {
                w.Write(v.Flags);
                w.Write(v.Initial);
                w.Write(v.Min);
                w.Write(v.Max);
            }

            Check(stream, categoryNamesOffset);
            w.Write(categoryNames);
            w.Write(variableNames);
            return stream.ToArray();
        }

        /// <summary>
        /// &lt;bank&gt;.xsb, read by SoundBank: 138-byte header with the bank's name, the wave bank name table,
        /// one simple cue per name, the cue names, one simple sound per cue playing wave 0 of GameObjects.
        /// </summary>
        private static byte[] WriteSoundBank(string bankName, ushort category, string[] cues)
        {
            byte[] cueNames = Names(cues);
            uint count = (uint)cues.Length;
            uint waveBanksOffset = 138;
            uint cuesOffset = waveBanksOffset + 64;
            uint cueNamesOffset = cuesOffset + 5 * count;
            uint soundsOffset = cueNamesOffset + (uint)cueNames.Length;
            const uint SoundSize = 12;

            var stream = new MemoryStream();
            var w = new BinaryWriter(stream);
            WriteFileHeader(w, "SDBK", 43);
            w.Write((ushort)count);                 // simple cues
            w.Write((ushort)0);                     // complex cues
            w.Write((ushort)0);                     // unknown
            w.Write((ushort)count);                 // all cues
            w.Write((byte)1);                       // wave banks
            w.Write((ushort)count);                 // sounds
            w.Write((ushort)cueNames.Length);
            w.Write((ushort)0);                     // unknown
            w.Write(cuesOffset);
            w.Write(None);                          // complex cues
            w.Write(cueNamesOffset);
            w.Write(None);                          // unknown, variation tables, unknown
            w.Write(None);
            w.Write(None);
            w.Write(waveBanksOffset);
            w.Write(None);                          // cue name hash table, hash values
            w.Write(None);
            w.Write(soundsOffset);
            w.Write(Fixed(bankName, 64));
            Check(stream, waveBanksOffset);

            w.Write(Fixed(WaveBankName, 64));
            for (uint i = 0; i < count; i++)
            {
                w.Write((byte)0);                   // cue flags
                w.Write(soundsOffset + SoundSize * i);
            }

            w.Write(cueNames);
            Check(stream, soundsOffset);
            for (uint i = 0; i < count; i++)
            {
                w.Write((byte)0);                   // simple sound: no clips, RPC curves or DSP
                w.Write(category);
                w.Write(ZeroDecibels);
                w.Write((short)0);                  // pitch
                w.Write((byte)0);                   // priority
                w.Write((ushort)SoundSize);         // entry length
                w.Write((ushort)0);                 // track (wave) index
                w.Write((byte)0);                   // wave bank index
            }

            return stream.ToArray();
        }

        /// <summary>
        /// GameObjects.xwb, read by WaveBank: version 46 header with five segments (bank data, entry
        /// metadata, seek tables, entry names, wave data), one in-memory entry of 16-bit mono PCM silence.
        /// </summary>
        private static byte[] WriteWaveBank()
        {
            const int BankDataOffset = 52, BankDataSize = 96;
            const int MetaDataOffset = BankDataOffset + BankDataSize, MetaDataSize = 24;
            const int WaveOffset = MetaDataOffset + MetaDataSize, WaveSize = SampleCount * 2;
            // Mini wave format: codec 0 (PCM), 1 channel, sample rate, block align 2, bit 31: 16-bit.
            uint format = 0u | (1u << 2) | ((uint)SampleRate << 5) | (2u << 23) | (1u << 31);

            var stream = new MemoryStream();
            var w = new BinaryWriter(stream);
            w.Write(Encoding.ASCII.GetBytes("WBND"));
            w.Write(46);                            // content version
            w.Write(44);                            // header version
            w.Write(BankDataOffset);
            w.Write(BankDataSize);
            w.Write(MetaDataOffset);
            w.Write(MetaDataSize);
            w.Write(WaveOffset);                    // seek tables: none
            w.Write(0);
            w.Write(0);                             // entry names: none
            w.Write(0);
            w.Write(WaveOffset);
            w.Write(WaveSize);
            Check(stream, BankDataOffset);

            w.Write(0);                             // flags: in-memory bank, no entry names
            w.Write(1);                             // entries
            w.Write(Fixed(WaveBankName, 64));
            w.Write(MetaDataSize);
            w.Write(0);                             // entry name size
            w.Write(4);                             // alignment
            w.Write(0);                             // compact format
            w.Write(0L);                            // build time
            Check(stream, MetaDataOffset);

            w.Write(SampleCount << 4);              // flags (low 4 bits), duration in samples
            w.Write(format);
            w.Write(0);                             // play region: offset in the wave data, length
            w.Write(WaveSize);
            w.Write(0);                             // loop region: none
            w.Write(0);
            Check(stream, WaveOffset);

            w.Write(new byte[WaveSize]);
            return stream.ToArray();
        }
        #endregion

        #region Helpers
        private static void WriteFileHeader(BinaryWriter w, string magic, ushort formatVersion)
        {
            w.Write(Encoding.ASCII.GetBytes(magic));
            w.Write(ToolVersion);
            w.Write(formatVersion);
            w.Write((ushort)0);                     // CRC, not checked
            w.Write(0L);                            // last modified
            w.Write(Platform);
        }

        private static byte[] Names(IEnumerable<string> names)
        {
            return Encoding.ASCII.GetBytes(string.Concat(names.Select(n => n + "\0")));
        }

        private static byte[] Fixed(string text, int length)
        {
            byte[] bytes = new byte[length];
            Encoding.ASCII.GetBytes(text, 0, text.Length, bytes, 0);
            return bytes;
        }

        private static void Check(Stream stream, long expected)
        {
            if (stream.Position != expected)
                throw new InvalidOperationException("Layout error at " + stream.Position + ", expected " + expected);
        }
        #endregion
    }
}
