/*
 * Converts indented text sources into binary .xnb content files. Main first loads the texture list
 * into a name-to-size-and-colour map, then takes every source file in ordinal path order, parses
 * it into a Node tree, points the shared Xnb field at a new file and dispatches on the first
 * line's key to a type writer before saving. The writers emit bytes strictly in the order each
 * reader consumes them, registering reader names on first use. Data assets named through external
 * references are collected on the way and checked against the written assets once every file is
 * done, so a reference to a later source still passes.
 */
#region Using Statements

using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;

#endregion

namespace DataWriter
{
    /// <summary>
    /// One line of a text source: its first word, the rest of the line and the lines indented under it.
    /// </summary>
    public class Node
    {
        #region Fields

        /// <summary>
        /// First word of the line; the root node has an empty key.
        /// </summary>
        public string Key;
        /// <summary>
        /// Rest of the line after the first space, trimmed; empty when the line is a single word.
        /// </summary>
        public string Value;
        /// <summary>
        /// "file:line" of the source line, put in front of every error message so a failure points
        /// at its line.
        /// </summary>
        public string Where;
        /// <summary>
        /// Count of leading spaces; the root uses -1 so every real line, indented or not, nests
        /// under it.
        /// </summary>
        public int Indent;
        public List<Node> Children = new List<Node>();

        #endregion

        #region Lookups

        /// <summary>
        /// Every child line that starts with the key.
        /// </summary>
        public IEnumerable<Node> All(string key)
        {
            // Exact, case-sensitive match that keeps source order; the query is lazy and runs
            // again each time it is enumerated.
            return Children.Where(c => c.Key == key);
        }

        /// <summary>
        /// The first child line that starts with the key, or null.
        /// </summary>
        public Node Find(string key)
        {
            return All(key).FirstOrDefault();
        }

        /// <summary>
        /// The value of a child line that must be there.
        /// </summary>
        public string Get(string key)
        {
            // Get with no fallback throws when the line is missing, so a required field can be
            // read inline as an argument.
            Node child = Find(key);
            if (child == null)
            {
                throw Fail("'" + key + "' is missing under '" + Key + "'");
            }
            return child.Value;
        }

        /// <summary>
        /// The value of a child line, or the fallback when there is none.
        /// </summary>
        public string Get(string key, string fallback)
        {
            Node child = Find(key);
            return child == null ? fallback : child.Value;
        }

        /// <summary>
        /// The value split into words.
        /// </summary>
        public string[] Words
        {
            // Splits on spaces only, dropping empty entries, so runs of spaces give no empty
            // words; an empty value gives an empty array.
            get { return Value.Split(' ', StringSplitOptions.RemoveEmptyEntries); }
        }

        /// <summary>
        /// Returns rather than throws, so callers write "throw line.Fail(...)" even inside "??"
        /// expressions; InvalidDataException is one of the types Main catches.
        /// </summary>
        public Exception Fail(string message)
        {
            return new InvalidDataException(Where + ": " + message);
        }

        #endregion
    }

    /// <summary>
    /// Builds one .xnb file: the type-reader table grows as objects are written, the header is put in front on saving.
    /// </summary>
    public class Xnb
    {
        #region Fields

        /// <summary>
        /// Custom reader names are wrapped in this namespace prefix and assembly suffix, e.g.
        /// "PathReader" becomes "Tower_Defense_Content_Readers.PathReader,
        /// Tower_Defense_Content_Readers"; names already starting with Builtin are kept as they
        /// are.
        /// </summary>
        public const string Readers = "Tower_Defense_Content_Readers.";
        public const string Assembly = ", Tower_Defense_Content_Readers";
        public const string Builtin = "Microsoft.Xna.Framework.Content.";

        /// <summary>
        /// Position in this list is the reader's table index, so entries are only ever appended.
        /// </summary>
        private readonly List<string> readers = new List<string>();
        private readonly MemoryStream body = new MemoryStream();

        /// <summary>
        /// The asset name of the file, which external references are relative to.
        /// </summary>
        public readonly string Asset;
        /// <summary>
        /// Writes into body, UTF-8 without a byte order mark; Write(string) puts a 7-bit length
        /// before the bytes, as ContentReader.ReadString expects.
        /// </summary>
        public readonly BinaryWriter W;

        #endregion

        #region Constructors

        public Xnb(string asset)
        {
            Asset = asset;
            W = new BinaryWriter(body, new UTF8Encoding(false));
        }

        #endregion

        #region Writing

        /// <summary>
        /// Starts an object read with ReadObject: the 1-based index of its reader in the table.
        /// </summary>
        public void Object(string reader)
        {
            // Each distinct reader name is stored once; a repeat reuses its index. The written
            // index is 1-based because 0 marks a null object: the first reader used writes 1, a
            // second distinct one 2, the first again 1.
            if (!reader.StartsWith(Builtin))
            {
                reader = Readers + reader + Assembly;
            }
            if (!readers.Contains(reader))
            {
                readers.Add(reader);
            }
            W.Write7BitEncodedInt(readers.IndexOf(reader) + 1);
        }

        /// <summary>
        /// An external reference: the asset name relative to this file's folder ("" = null).
        /// </summary>
        public void External(string asset)
        {
            // A null or empty name writes "", which the reader takes as no reference.
            W.Write(string.IsNullOrEmpty(asset) ? "" : Relative(Asset, asset));
        }

        public void Vector(Node line, string text)
        {
            // Exactly three numbers, written as X, Y, Z floats.
            float[] v = Program.Floats(line, text, 3);
            W.Write(v[0]);
            W.Write(v[1]);
            W.Write(v[2]);
        }

        /// <summary>
        /// The path from the folder of one asset to another, as ContentReader.ReadExternalReference resolves it.
        /// </summary>
        public static string Relative(string from, string to)
        {
            // The last element of each path is the asset's own name; only folder names before it
            // can be shared. From "Battles\Level1" to "Textures\Map" nothing is shared, giving
            // "..\Textures\Map"; to "Battles\Level2" one folder is shared, giving "Level2".
            string[] a = from.Split('\\');
            string[] b = to.Split('\\');
            int common = 0;
            while (common < a.Length - 1 && common < b.Length - 1 && a[common] == b[common])
            {
                common++;
            }
            return string.Join("\\", Enumerable.Repeat("..", a.Length - 1 - common).Concat(b.Skip(common)));
        }

        /// <summary>
        /// Writes the file: "XNB", platform 'd' (DesktopGL), version 5, flags 0, size, readers, no shared resources, body.
        /// </summary>
        public void Save(string path)
        {
            // The reader table is built only now, since its length is known once the whole body is
            // written.
            MemoryStream head = new MemoryStream();
            BinaryWriter h = new BinaryWriter(head, new UTF8Encoding(false));
            // Reader count, then each name with a version int of 0, then a shared-resource count
            // of 0.
            h.Write7BitEncodedInt(readers.Count);
            foreach (string reader in readers)
            {
                h.Write(reader);
                h.Write(0);
            }
            h.Write7BitEncodedInt(0);

            // The output folder may be nested like the source folder, so it is created first.
            Directory.CreateDirectory(System.IO.Path.GetDirectoryName(path));
            using (BinaryWriter file = new BinaryWriter(File.Create(path)))
            {
                // Magic "XNB" plus the platform letter, then version 5 and flags 0 (uncompressed).
                file.Write(Encoding.ASCII.GetBytes("XNBd"));
                file.Write((byte)5);
                file.Write((byte)0);
                // The size covers the whole file: 10 fixed header bytes (4 magic and platform, 1
                // version, 1 flags, 4 size) plus table and body.
                file.Write((uint)(10 + head.Length + body.Length));
                file.Write(head.ToArray());
                file.Write(body.ToArray());
            }
        }

        #endregion
    }

    /// <summary>
    /// Reads every *.txt under the source folder and writes the .xnb of the same asset name under the output folder.
    /// The first line of a source names its type; the writer of that type below gives the byte layout its 002 reader reads.
    /// </summary>
    public static class Program
    {
        #region Fields

        /// <summary>
        /// Texture name to {width, height, 0xRRGGBB colour}, filled by Main before any source is
        /// written.
        /// </summary>
        private static Dictionary<string, int[]> textures = new Dictionary<string, int[]>();
        /// <summary>
        /// Data asset names used in external references, checked against written assets at the end
        /// of Main.
        /// </summary>
        private static HashSet<string> referenced = new HashSet<string>();
        /// <summary>
        /// The file being written; every writer goes through it, so Main must set it before calling
        /// Write.
        /// </summary>
        private static Xnb x;

        #endregion

        #region Main

        public static int Main(string[] args)
        {
            // Exit code 2 is usage, 1 is bad data or I/O, 0 is success.
            if (args.Length < 2)
            {
                Console.Error.WriteLine("usage: DataWriter <sourceDir> <outputDir> [textures.txt]");
                return 2;
            }
            try
            {
                // Without a third argument the list is taken from beside the executable.
                string list = args.Length > 2 ? args[2] : System.IO.Path.Combine(AppContext.BaseDirectory, "textures.txt");
                // Not typed, so an empty list is allowed. Each top-level line is one texture; key
                // and value are rejoined because the name may hold spaces. Indented lines under an
                // entry are not read.
                foreach (Node line in Parse(list, false).Children)
                {
                    // "name width height [colour]": the name may hold spaces, the colour is RRGGBB hex
                    List<string> w = (line.Key + " " + line.Value).Split(' ', StringSplitOptions.RemoveEmptyEntries).ToList();
                    int colour;
                    // A colour is taken only when there are more than three words and the last is
                    // six hex digits: "Map Back 800 600 3366CC" gives "Map Back", 800x600,
                    // 0x3366CC; "Tree 64 32" gives grey 0x808080.
                    if (w.Count > 3 && w[w.Count - 1].Length == 6 && int.TryParse(w[w.Count - 1], NumberStyles.HexNumber, CultureInfo.InvariantCulture, out colour))
                    {
                        w.RemoveAt(w.Count - 1);
                    }
                    else
                    {
                        colour = 0x808080;
                    }
                    // A name listed twice keeps its last line.
                    textures[string.Join(" ", w.Take(w.Count - 2))] = new int[] { Int(line, w[w.Count - 2]), Int(line, w[w.Count - 1]), colour };
                }

                HashSet<string> assets = new HashSet<string>();
                // Ordinal order makes each run write the files in the same order; sources in
                // subfolders are included.
                foreach (string file in Directory.GetFiles(args[0], "*.txt", SearchOption.AllDirectories).OrderBy(f => f, StringComparer.Ordinal))
                {
                    string relative = System.IO.Path.GetRelativePath(args[0], file);
                    // Drops ".txt" and uses '\' as separator, the form Xnb.Relative splits and
                    // external references use: "Battles/Level1.txt" becomes "Battles\Level1".
                    string asset = relative.Substring(0, relative.Length - 4).Replace(System.IO.Path.DirectorySeparatorChar, '\\');
                    Node root = Parse(file, true);
                    x = new Xnb(asset);
                    // The first top-level line names the type; the fields are its top-level
                    // siblings, so writers read them from root, not from the type line.
                    Write(root.Children[0], root);
                    x.Save(System.IO.Path.Combine(args[1], relative.Substring(0, relative.Length - 4) + ".xnb"));
                    assets.Add(asset);
                }

                // Checked only after every source is written because a reference may name a source
                // that comes later in order; the first missing one throws and lands in the catch
                // below.
                foreach (string missing in referenced.Where(r => !assets.Contains(r)))
                {
                    throw new InvalidDataException("referenced data asset has no source: " + missing);
                }
                Console.WriteLine("DataWriter: " + assets.Count + " assets written to " + args[1]);
                return 0;
            }
            catch (Exception e) when (e is InvalidDataException || e is IOException || e is FormatException)
            {
                // Other exception types are not caught here and end the run unhandled.
                Console.Error.WriteLine("DataWriter: " + e.Message);
                return 1;
            }
        }

        #endregion

        #region Text Sources

        /// <summary>
        /// Reads a source into a tree by indentation. Blank lines and lines starting with '#' are skipped.
        /// </summary>
        public static Node Parse(string file, bool typed)
        {
            // The root is never popped: its indent of -1 is below every line's indent of 0 or
            // more.
            Node root = new Node { Key = "", Value = "", Where = file, Indent = -1 };
            Stack<Node> open = new Stack<Node>();
            open.Push(root);
            string[] lines = File.ReadAllLines(file);
            for (int i = 0; i < lines.Length; i++)
            {
                // TrimEnd drops all trailing whitespace, but only spaces count as indentation; a
                // leading tab stays part of the key.
                string text = lines[i].TrimEnd();
                string trimmed = text.TrimStart(' ');
                if (trimmed.Length == 0 || trimmed.StartsWith("#"))
                {
                    continue;
                }
                // The key ends at the first space; the value is everything after it.
                int space = trimmed.IndexOf(' ');
                Node node = new Node
                {
                    Key = space < 0 ? trimmed : trimmed.Substring(0, space),
                    Value = space < 0 ? "" : trimmed.Substring(space + 1).Trim(),
                    Where = file + ":" + (i + 1),
                    Indent = text.Length - trimmed.Length
                };
                // Pops until an open node with a smaller indent remains. For "a" at 0, "b" at 2,
                // "c" at 2, "d" at 0, b and c both go under a and d under the root. Indents need
                // not match exactly, only be deeper than the parent.
                while (open.Peek().Indent >= node.Indent)
                {
                    open.Pop();
                }
                open.Peek().Children.Add(node);
                open.Push(node);
            }
            // A typed source needs at least the line naming its type.
            if (typed && root.Children.Count == 0)
            {
                throw root.Fail("empty source");
            }
            return root;
        }

        /// <summary>
        /// Invariant culture; a sign and surrounding whitespace are accepted, anything else fails
        /// with the line's location.
        /// </summary>
        public static int Int(Node line, string text)
        {
            int value;
            if (!int.TryParse(text, NumberStyles.Integer, CultureInfo.InvariantCulture, out value))
            {
                throw line.Fail("'" + text + "' is not a whole number");
            }
            return value;
        }

        /// <summary>
        /// Invariant culture, so '.' is the decimal point; exponents are accepted.
        /// </summary>
        public static float Float(Node line, string text)
        {
            float value;
            if (!float.TryParse(text, NumberStyles.Float, CultureInfo.InvariantCulture, out value))
            {
                throw line.Fail("'" + text + "' is not a number");
            }
            return value;
        }

        public static float[] Floats(Node line, string text, int count)
        {
            // The count must match exactly: "1 2" where three are needed fails rather than
            // padding.
            string[] w = text.Split(' ', StringSplitOptions.RemoveEmptyEntries);
            if (w.Length != count)
            {
                throw line.Fail("expected " + count + " numbers, found '" + text + "'");
            }
            return w.Select(s => Float(line, s)).ToArray();
        }

        /// <summary>
        /// Splits "id asset name" into the id and the asset name.
        /// </summary>
        private static string[] IdAndAsset(Node line)
        {
            // The id ends at the first space and the rest may hold spaces: "goblin
            // Monsters\Goblin" gives "goblin" and "Monsters\Goblin".
            int space = line.Value.IndexOf(' ');
            if (space < 0)
            {
                throw line.Fail("expected '<id> <asset name>'");
            }
            return new string[] { line.Value.Substring(0, space), line.Value.Substring(space + 1).Trim() };
        }

        #endregion

        #region Textures

        /// <summary>
        /// The name is matched exactly as written in the source; the result is {width, height,
        /// colour}.
        /// </summary>
        private static int[] Size(Node line, string name)
        {
            int[] size;
            if (!textures.TryGetValue(name, out size))
            {
                throw line.Fail("texture '" + name + "' is not listed in textures.txt");
            }
            return size;
        }

        /// <summary>
        /// A texture read inline by ReadObject&lt;Texture2D&gt; (MonoGame's Texture2DReader): format Color, one level,
        /// the flat colour of its textures.txt line (grey when it has none).
        /// </summary>
        private static void Inline(Node line, string name)
        {
            int[] size = Size(line, name);
            int colour = size[2];
            // Bytes R, G, B and an opaque alpha: 0x3366CC gives 0x33, 0x66, 0xCC, 255.
            byte[] pixel = new byte[] { (byte)(colour >> 16), (byte)(colour >> 8), (byte)colour, 255 };

            x.Object(Xnb.Builtin + "Texture2DReader");
            // Surface format 0 (Color), width, height, one mip level, then the level's byte size
            // and pixels: a 64x32 texture writes 8192 bytes of the same pixel.
            x.W.Write(0);
            x.W.Write(size[0]);
            x.W.Write(size[1]);
            x.W.Write(1);
            x.W.Write(size[0] * size[1] * 4);
            for (int i = 0; i < size[0] * size[1]; i++)
            {
                x.W.Write(pixel);
            }
        }

        /// <summary>
        /// An external reference to a texture asset, which must be listed in textures.txt.
        /// </summary>
        private static void ExternalTexture(Node line, string name)
        {
            // Called only to require the texture to be listed; the size is not used.
            Size(line, name);
            x.External(name);
        }

        /// <summary>
        /// An external reference to another data asset, which must have a source.
        /// </summary>
        private static void ExternalData(string name)
        {
            referenced.Add(name);
            x.External(name);
        }

        #endregion

        #region Type Writers

        private static void Write(Node type, Node root)
        {
            // Each case writes its reader index first and then fields in the exact order the
            // reader reads them; reordering any write breaks loading.
            BinaryWriter w = x.W;
            switch (type.Key)
            {
                case "KingdomMapData":
                    List<Node> locations = root.All("location").ToList();
                    x.Object("KingdomMapTypeReader");
                    w.Write(locations.Count);
                    w.Write(root.Get("id"));
                    // Arguments run left to right, so Get throws for a missing background before
                    // Inline could get the null line.
                    Inline(root.Find("background"), root.Get("background"));
                    foreach (Node location in locations)
                    {
                        // Written as "buttons inactive | active | selected", each part trimmed and
                        // drawn inline in that order.
                        string[] buttons = location.Get("buttons").Split('|').Select(s => s.Trim()).ToArray();
                        if (buttons.Length != 3)
                        {
                            throw location.Fail("buttons needs 'inactive | active | selected'");
                        }
                        foreach (string button in buttons)
                        {
                            Inline(location, button);
                        }
                        x.Vector(location, location.Get("position"));
                        Inline(location, location.Get("marker"));
                        w.Write(location.Get("leader"));
                        w.Write(location.Value);
                        // Each battle line is "<id> <condition>"; conditions are joined before
                        // ids, so "battle b1 start" and "battle b2 b1" write "start;b1" and then
                        // "b1;b2".
                        List<string[]> battles = location.All("battle").Select(b => b.Words).ToList();
                        if (battles.Count == 0 || battles.Any(b => b.Length != 2))
                        {
                            throw location.Fail("each location needs 'battle <id> <condition>' lines");
                        }
                        w.Write(string.Join(";", battles.Select(b => b[1])));
                        w.Write(string.Join(";", battles.Select(b => b[0])));
                        x.Vector(location, location.Get("position"));
                    }
                    break;

                case "ImageViewerData":
                    x.Object("ImageViewerDataTypeReader");
                    // Each page must be a listed texture but is written as a plain string,
                    // preceded by its own ContentFileTypeReader index.
                    w.Write(root.All("page").Count());
                    foreach (Node page in root.All("page"))
                    {
                        Size(page, page.Value);
                        x.Object("ContentFileTypeReader");
                        w.Write(page.Value);
                    }
                    break;

                case "KeyWords":
                    x.Object("KeywordsReader");
                    w.Write(root.All("keyword").Count());
                    foreach (Node keyword in root.All("keyword"))
                    {
                        // A keyword line is a word and then a whole number.
                        w.Write(keyword.Words[0]);
                        w.Write(Int(keyword, keyword.Words[1]));
                    }
                    break;

                case "MonsterDatabase":
                case "BattleCollection":
                case "ConversationCollection":
                    // The three collections share one layout: count, then per record its id, its
                    // asset name as a string and the same name as an external reference.
                    string entry = type.Key == "MonsterDatabase" ? "monster" : type.Key == "BattleCollection" ? "battle" : "conversation";
                    x.Object(type.Key == "MonsterDatabase" ? "MonsterDatabaseReader" : type.Key + "Reader");
                    w.Write(root.All(entry).Count());
                    foreach (Node record in root.All(entry))
                    {
                        string[] idAndAsset = IdAndAsset(record);
                        w.Write(idAndAsset[0]);
                        w.Write(idAndAsset[1]);
                        // Recorded so Main fails when no source exists for it.
                        ExternalData(idAndAsset[1]);
                    }
                    break;

                case "MonsterData":
                    x.Object("MonsterDataTypeReader");
                    // The animations reference comes first; "expbonus" may be left out and
                    // defaults to 0, every other field is required.
                    ExternalData(root.Get("animations"));
                    w.Write(root.Get("assetid"));
                    w.Write(Int(root, root.Get("exp")));
                    w.Write(Int(root, root.Get("expbonus", "0")));
                    w.Write(Int(root, root.Get("hp")));
                    w.Write(root.Get("name"));
                    w.Write(root.Get("objectid"));
                    w.Write(root.All("sound").Count());
                    foreach (Node sound in root.All("sound"))
                    {
                        // "sound name | other" writes both parts trimmed; without '|' the second
                        // string is empty.
                        string[] pair = sound.Value.Split('|');
                        w.Write(pair[0].Trim());
                        w.Write(pair.Length > 1 ? pair[1].Trim() : "");
                    }
                    w.Write(Float(root, root.Get("speed")));
                    // Each list is a count followed by the values of its lines, in this fixed
                    // order.
                    foreach (string list in new string[] { "strength", "taunt", "weakness" })
                    {
                        w.Write(root.All(list).Count());
                        foreach (Node item in root.All(list))
                        {
                            w.Write(item.Value);
                        }
                    }
                    break;

                case "AnimationCollection":
                    WriteAnimations(root);
                    break;

                case "BattleData":
                    WriteBattle(root);
                    break;

                case "Conversation":
                    x.Object("TowerDefenseConversationReader");
                    // Only the first top-level "node" is written; further nodes appear as its
                    // children through WriteNode.
                    WriteNode(root.Find("node") ?? throw type.Fail("a conversation needs a 'node'"));
                    break;

                default:
                    throw type.Fail("unknown type '" + type.Key + "'");
            }
        }

        /// <summary>
        /// AnimationCollection: count, the inline sheet, then each AnimationData (cells, fps, name, origin or reference point).
        /// </summary>
        private static void WriteAnimations(Node root)
        {
            string sheet = root.Get("sheet");
            // Get above already throws when "sheet" is missing, so this Find is not null here.
            int[] size = Size(root.Find("sheet"), sheet);
            List<Node> animations = root.All("animation").ToList();
            x.Object("AnimationCollectionTypeReader");
            x.W.Write(animations.Count);
            Inline(root, sheet);
            foreach (Node animation in animations)
            {
                List<int[]> cells = new List<int[]>();
                // A "cells" line is "x y width height count". Cells step right by width and wrap
                // to x 0, one height lower, when the next would pass the sheet's width. On a
                // 100-wide sheet "0 0 30 40 5" gives (0,0), (30,0), (60,0), (0,40), (30,40).
                // Several lines add to one list.
                foreach (Node strip in animation.All("cells"))
                {
                    int[] v = strip.Words.Select(s => Int(strip, s)).ToArray();
                    int cx = v[0];
                    int cy = v[1];
                    for (int i = 0; i < v[4]; i++)
                    {
                        cells.Add(new int[] { cx, cy, v[2], v[3] });
                        cx += v[2];
                        if (cx + v[2] > size[0])
                        {
                            cx = 0;
                            cy += v[3];
                        }
                    }
                }
                // The height limit is only checked here, so a strip that wraps past the bottom
                // fails as a whole.
                if (cells.Count == 0 || cells.Any(c => c[0] + c[2] > size[0] || c[1] + c[3] > size[1]))
                {
                    throw animation.Fail("cells missing or outside the sheet " + sheet);
                }
                int fps = Int(animation, animation.Get("fps"));
                if (fps <= 0)
                {
                    throw animation.Fail("fps must be above 0");
                }

                x.Object("AnimationDataTypeReader");
                x.W.Write(cells.Count);
                // Flattened as x, y, width, height per cell.
                foreach (int c in cells.SelectMany(c => c))
                {
                    x.W.Write(c);
                }
                x.W.Write(fps);
                x.W.Write(animation.Value);
                Node origin = animation.Find("origin");
                // A flag, then either two origin floats or a nested reference point object, whose
                // reader is registered only when some animation uses it; the point name defaults
                // to "Center".
                x.W.Write(origin != null);
                if (origin != null)
                {
                    float[] o = Floats(origin, origin.Value, 2);
                    x.W.Write(o[0]);
                    x.W.Write(o[1]);
                }
                else
                {
                    x.Object("ReferencePointTypeReader");
                    x.W.Write(animation.Get("reference", "Center"));
                }
            }
        }

        /// <summary>
        /// BattleData: waves of hordes, names, the map picture, the placement grid, the path, tiles and particle emitters.
        /// </summary>
        private static void WriteBattle(Node root)
        {
            BinaryWriter w = x.W;
            // Waves first: each is "wave <name> <number>" with a count and list of hordes.
            x.Object("BattleDataReader");
            w.Write(root.All("wave").Count());
            foreach (Node wave in root.All("wave"))
            {
                x.Object("MonsterWaveReader");
                w.Write(wave.Words[0]);
                w.Write(Float(wave, wave.Words[1]));
                w.Write(wave.All("horde").Count());
                foreach (Node horde in wave.All("horde"))
                {
                    // horde <monster> <quantity> <duration> <max> <variance> <step ms> <release interval ms>
                    string[] v = horde.Words;
                    if (v.Length != 7)
                    {
                        throw horde.Fail("horde needs 7 values");
                    }
                    // A horde is a nested object: its reader, monster, two whole numbers, then an
                    // emitter object with its own reader and the last four values.
                    x.Object("MonsterHordeReader");
                    w.Write(v[0]);
                    w.Write(Int(horde, v[1]));
                    w.Write(Int(horde, v[2]));
                    x.Object("MonsterEmitterReader");
                    w.Write(Int(horde, v[3]));
                    w.Write(Int(horde, v[4]));
                    w.Write(Float(horde, v[5]));
                    w.Write(Int(horde, v[6]));
                }
            }
            // Name, id and an optional unlockable string, in this order.
            w.Write(root.Get("name"));
            w.Write(root.Get("id"));
            w.Write(root.Get("unlockable", ""));
            // The map line is used for errors when present; Get throws anyway when it is missing.
            ExternalTexture(root.Find("map") ?? root, root.Get("map"));

            // The grid: a lattice of (columns+1)x(rows+1) points relative to the grid position, rows top to bottom,
            // depth going linearly from the top row to the bottom row; 6 indices (two triangles) per cell; one mask flag per cell.
            Node grid = root.Find("grid") ?? throw root.Fail("'grid' is missing");
            float[] origin = Floats(grid, grid.Get("origin"), 2);
            float[] cell = Floats(grid, grid.Get("cell"), 2);
            float[] depth = Floats(grid, grid.Get("depth"), 2);
            // Parsed as floats and truncated, so "10 6" is 10 columns by 6 rows.
            int[] count = Floats(grid, grid.Get("size"), 2).Select(f => (int)f).ToArray();
            int columns = count[0];
            int rows = count[1];
            // Row-major: cell (c, r) is r * columns + c. "blocked" lines hold "c,r" pairs
            // separated by spaces; with 10 columns "3,2" sets index 23, and repeats change
            // nothing.
            bool[] mask = new bool[columns * rows];
            foreach (Node blocked in grid.All("blocked"))
            {
                foreach (string pair in blocked.Words)
                {
                    string[] cr = pair.Split(',');
                    int c = Int(blocked, cr[0]);
                    int r = Int(blocked, cr[1]);
                    if (c < 0 || c >= columns || r < 0 || r >= rows)
                    {
                        throw blocked.Fail("cell " + pair + " is outside the grid");
                    }
                    mask[r * columns + c] = true;
                }
            }
            x.Object("GridTypeReader");
            w.Write(origin[0]);
            w.Write(origin[1]);
            // The grid position has a zero depth.
            w.Write(0f);
            w.Write((columns + 1) * (rows + 1));
            for (int r = 0; r <= rows; r++)
            {
                for (int c = 0; c <= columns; c++)
                {
                    w.Write(c * cell[0]);
                    w.Write(r * cell[1]);
                    // Depth is interpolated by row: with depth "0.2 0.8" and 4 rows, row 2 gets
                    // 0.2 + 0.6 * 2 / 4 = 0.5.
                    w.Write(depth[0] + (depth[1] - depth[0]) * r / rows);
                }
            }
            w.Write(columns * rows * 6);
            for (int r = 0; r < rows; r++)
            {
                for (int c = 0; c < columns; c++)
                {
                    // The lattice rows are columns + 1 points wide. With 3 columns, cell (row 1,
                    // column 2) has topLeft 6 and bottomLeft 10, writing 6, 7, 10 and 7, 11, 10.
                    int topLeft = r * (columns + 1) + c;
                    int bottomLeft = topLeft + columns + 1;
                    foreach (int i in new int[] { topLeft, topLeft + 1, bottomLeft, topLeft + 1, bottomLeft + 1, bottomLeft })
                    {
                        w.Write(i);
                    }
                }
            }
            // The mask length, then one byte per cell, true when blocked.
            w.Write(mask.Length);
            foreach (bool blocked in mask)
            {
                w.Write(blocked);
            }

            // One reader index for the whole path, then the point count and one Vector3 per point.
            Node path = root.Find("path") ?? throw root.Fail("'path' is missing");
            x.Object("PathReader");
            w.Write(path.All("point").Count());
            foreach (Node point in path.All("point"))
            {
                x.Vector(point, point.Value);
            }

            // Tiles are counted first, then each is its own object: file name (a "file" line, else
            // the tile's value), position and an external reference to the tile's texture.
            w.Write(root.All("tile").Count());
            foreach (Node tile in root.All("tile"))
            {
                x.Object("TileDataReader");
                w.Write(tile.Get("file", tile.Value));
                x.Vector(tile, tile.Get("position"));
                ExternalTexture(tile, tile.Value);
            }

            // Each emitter writes its name and the number of its child lines, every one of them a
            // typed parameter for WriteValue.
            w.Write(root.All("particle").Count());
            foreach (Node particle in root.All("particle"))
            {
                x.Object("ParticleDataReader");
                w.Write(particle.Value);
                w.Write(particle.Children.Count);
                foreach (Node value in particle.Children)
                {
                    WriteValue(value);
                }
            }
        }

        /// <summary>
        /// One emitter parameter, read with ReadObject&lt;object&gt;: its own reader, then its value.
        /// </summary>
        private static void WriteValue(Node value)
        {
            BinaryWriter w = x.W;
            string[] v = value.Words;
            // The key names the type and picks the builtin reader written before the value, so the
            // reader can load it as a plain object.
            switch (value.Key)
            {
                case "string":
                    x.Object(Xnb.Builtin + "StringReader");
                    w.Write(value.Value);
                    break;
                case "bool":
                    x.Object(Xnb.Builtin + "BooleanReader");
                    // Case does not matter; any other word throws FormatException, which Main also
                    // catches.
                    w.Write(bool.Parse(value.Value));
                    break;
                case "int":
                    x.Object(Xnb.Builtin + "Int32Reader");
                    w.Write(Int(value, value.Value));
                    break;
                case "float":
                    x.Object(Xnb.Builtin + "SingleReader");
                    w.Write(Float(value, value.Value));
                    break;
                case "vector3":
                    x.Object(Xnb.Builtin + "Vector3Reader");
                    x.Vector(value, value.Value);
                    break;
                case "color":
                    // The uint cast turns negatives into large values, so one comparison rejects
                    // anything outside 0 to 255. The four bytes are written in the order given,
                    // read as R, G, B, A.
                    if (v.Length != 4 || v.Any(part => (uint)Int(value, part) > 255))
                    {
                        throw value.Fail("expected 4 numbers from 0 to 255, found '" + value.Value + "'");
                    }
                    x.Object(Xnb.Builtin + "ColorReader");
                    foreach (string part in v)
                    {
                        w.Write((byte)Int(value, part));
                    }
                    break;
                case "elipse":
                    float[] e = Floats(value, value.Value, 6);
                    // Six floats after its own reader index.
                    x.Object("ElipseReader");
                    foreach (float f in e)
                    {
                        w.Write(f);
                    }
                    break;
                default:
                    throw value.Fail("unknown parameter type '" + value.Key + "'");
            }
        }

        /// <summary>
        /// A conversation node: portraits and background (location, then external reference), id, pre and post
        /// functions ("name params = result"), text lines joined by newlines, then the child nodes inline.
        /// </summary>
        private static void WriteNode(Node node)
        {
            BinaryWriter w = x.W;
            // Each picture writes its name, then an external reference only when the name is not
            // empty; an empty name writes just "".
            foreach (string picture in new string[] { "left", "right", "background" })
            {
                string name = node.Get(picture, "");
                w.Write(name);
                if (name != "")
                {
                    ExternalTexture(node, name);
                }
            }
            w.Write(node.Value);
            // A flag per function, then name, parameters and result when the line is there.
            foreach (string function in new string[] { "pre", "post" })
            {
                Node call = node.Find(function);
                w.Write(call != null);
                if (call != null)
                {
                    // The added space lets a trailing " =" still split: "give gold 50 = ok" gives
                    // name "give", parameters "gold 50", result "ok"; "heal" gives "heal" with
                    // empty parameters and result.
                    string[] parts = (call.Value + " ").Split(" = ");
                    // The added space makes IndexOf always find a space, even for a one-word call.
                    string head = parts[0].Trim() + " ";
                    int space = head.IndexOf(' ');
                    w.Write(head.Substring(0, space));
                    w.Write(head.Substring(space + 1).Trim());
                    w.Write(parts.Length > 1 ? parts[1].Trim() : "");
                }
            }
            // No text lines write an empty string.
            w.Write(string.Join("\n", node.All("text").Select(t => t.Value)));
            // Children are written depth-first, each fully before the next sibling, matching how
            // the reader nests them.
            w.Write(node.All("node").Count());
            foreach (Node child in node.All("node"))
            {
                WriteNode(child);
            }
        }

        #endregion
    }
}
