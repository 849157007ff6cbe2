// Writes the game's two effects, Shaders\Particle and Shaders\LightningDraw, as XNB files that
// MonoGame DesktopGL's ContentManager.Load<Effect> reads: an XNB holding one EffectReader object,
// whose payload is an MGFX blob (version 10, OpenGL profile) built from the GLSL files beside this one.
// Usage (from the repository root): dotnet run --project tools/EffectBuilder [output folder]
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace EffectBuilder
{
    /// <summary>
    /// One effect parameter as the MGFX parameter table stores it. Value holds the default floats
    /// row by row and must have exactly Rows × Columns entries (16 for a 4×4 matrix, 3 for a 1×3
    /// vector). Mgfx writes them with no length prefix, so any other length shifts everything after
    /// them. Textures leave Value null and Rows and Columns at 0.
    /// </summary>
    class Param
    {
        public string Name;
        public EffectParameterClass Class;
        public EffectParameterType Type;
        public int Rows, Columns;
        public float[] Value;
    }

    /// <summary>
    /// A uniform buffer. Params are indexes into EffectDef.Params and Offsets are byte offsets
    /// within the buffer, paired by position, so both arrays must be the same length. Size is the
    /// buffer's total bytes.
    /// </summary>
    class CBuffer
    {
        public string Name;
        public int Size;
        public int[] Params, Offsets;
    }

    /// <summary>
    /// One GLSL shader. CBuffers indexes EffectDef.CBuffers and each sampler's Param indexes
    /// EffectDef.Params. Both tuple arrays default to empty, so a shader without attributes or
    /// samplers writes zero counts.
    /// </summary>
    class ShaderDef
    {
        public bool IsVertex;
        public string File;
        public int[] CBuffers;
        public (string Name, VertexElementUsage Usage, int Index)[] Attributes = new (string, VertexElementUsage, int)[0];
        public (string Name, int Param, SamplerState State)[] Samplers = new (string, int, SamplerState)[0];
    }

    /// <summary>
    /// One pass. Passes with the same Technique name are grouped under that technique, VertexShader
    /// and PixelShader index EffectDef.Shaders, and a null state is written as absent.
    /// </summary>
    class PassDef
    {
        public string Technique;
        public int VertexShader, PixelShader;
        public BlendState Blend;
        public DepthStencilState Depth;
        public RasterizerState Raster;
    }

    /// <summary>
    /// Everything one effect file holds. The other arrays refer to Params, CBuffers and Shaders by
    /// index, so reordering any of them means updating those indexes.
    /// </summary>
    class EffectDef
    {
        public string Name;
        public Param[] Params;
        public CBuffer[] CBuffers;
        public ShaderDef[] Shaders;
        public PassDef[] Passes;
    }

    static class Program
    {
        /// <summary>
        /// The 4×4 identity matrix as 16 floats, the default value of every matrix parameter here.
        /// </summary>
        static readonly float[] Identity = { 1, 0, 0, 0, 0, 1, 0, 0, 0, 0, 1, 0, 0, 0, 0, 1 };

        /// <summary>
        /// Texture parameters carry no rows, columns or default value, so nothing follows their
        /// fixed fields in the parameter table.
        /// </summary>
        static Param Texture(string name)
        {
            return new Param { Name = name, Class = EffectParameterClass.Object, Type = EffectParameterType.Texture2D };
        }

        /// <summary>
        /// The params array lets defaults be listed inline: Floats("Color", Vector, 1, 3, 1, 1, 1)
        /// gives a 1×3 vector defaulting to all ones.
        /// </summary>
        static Param Floats(string name, EffectParameterClass c, int rows, int columns, params float[] value)
        {
            return new Param { Name = name, Class = c, Type = EffectParameterType.Single, Rows = rows, Columns = columns, Value = value };
        }

        static int Main(string[] args)
        {
            // The default path is relative to the working folder, so without an argument the tool
            // must be run from the repository root.
            string output = args.Length > 0 ? args[0] : Path.Combine("003_TowerDefense", "Content", "Shaders");
            Directory.CreateDirectory(output);

            // The pixel buffer gives each parameter its own 16-byte slot: Color (param 3) at
            // offset 0 and Life (param 2) at 16, so Size is 2 × 16 = 32. The vertex buffer holds
            // only WvpXf, one 4×4 float matrix of 64 bytes. The two techniques share both shaders
            // and differ only in their depth state.
            var particle = new EffectDef
            {
                Name = "Particle",
                Params = new[]
                {
                    Texture("ColorTexture"),
                    Floats("WvpXf", EffectParameterClass.Matrix, 4, 4, Identity),
                    Floats("Life", EffectParameterClass.Scalar, 1, 1, 1),
                    Floats("Color", EffectParameterClass.Vector, 1, 3, 1, 1, 1),
                },
                CBuffers = new[]
                {
                    new CBuffer { Name = "vs_uniforms_vec4", Size = 64, Params = new[] { 1 }, Offsets = new[] { 0 } },
                    new CBuffer { Name = "ps_uniforms_vec4", Size = 32, Params = new[] { 3, 2 }, Offsets = new[] { 0, 16 } },
                },
                Shaders = new[]
                {
                    new ShaderDef
                    {
                        // Each attribute pairs a GLSL input name with the vertex element usage it
                        // receives, all at usage index 0.
                        IsVertex = true, File = "Particle.vert.glsl", CBuffers = new[] { 0 },
                        Attributes = new[]
                        {
                            ("vs_v0", VertexElementUsage.Position, 0),
                            ("vs_v1", VertexElementUsage.Color, 0),
                            ("vs_v2", VertexElementUsage.TextureCoordinate, 0),
                        },
                    },
                    new ShaderDef
                    {
                        IsVertex = false, File = "Particle.frag.glsl", CBuffers = new[] { 1 },
                        Samplers = new[] { ("ps_s0", 0, SamplerState.LinearClamp) },
                    },
                },
                Passes = new[]
                {
                    new PassDef { Technique = "Addition", VertexShader = 0, PixelShader = 1, Blend = BlendState.Additive,
                        Depth = DepthStencilState.DepthRead, Raster = RasterizerState.CullNone },
                    new PassDef { Technique = "AdditionNoZ", VertexShader = 0, PixelShader = 1, Blend = BlendState.Additive,
                        Depth = DepthStencilState.None, Raster = RasterizerState.CullNone },
                },
            };

            // The vertex buffer holds World, View and Projection at offsets 0, 64 and 128, three
            // 64-byte matrices making 192. The pixel buffer holds the two colours and FallOffPower
            // in 16-byte slots at 0, 16 and 32, making 48. Its single pass sets only a rasterizer
            // state, so blend and depth are written as absent.
            var lightning = new EffectDef
            {
                Name = "LightningDraw",
                Params = new[]
                {
                    Floats("World", EffectParameterClass.Matrix, 4, 4, Identity),
                    Floats("View", EffectParameterClass.Matrix, 4, 4, Identity),
                    Floats("Projection", EffectParameterClass.Matrix, 4, 4, Identity),
                    Floats("StartColor", EffectParameterClass.Vector, 1, 3, 1, 1, 1),
                    Floats("EndColor", EffectParameterClass.Vector, 1, 3, 1, 1, 1),
                    Floats("FallOffPower", EffectParameterClass.Scalar, 1, 1, 1),
                },
                CBuffers = new[]
                {
                    new CBuffer { Name = "vs_uniforms_vec4", Size = 192, Params = new[] { 0, 1, 2 }, Offsets = new[] { 0, 64, 128 } },
                    new CBuffer { Name = "ps_uniforms_vec4", Size = 48, Params = new[] { 3, 4, 5 }, Offsets = new[] { 0, 16, 32 } },
                },
                Shaders = new[]
                {
                    new ShaderDef
                    {
                        IsVertex = true, File = "LightningDraw.vert.glsl", CBuffers = new[] { 0 },
                        Attributes = new[]
                        {
                            ("vs_v0", VertexElementUsage.Position, 0),
                            ("vs_v1", VertexElementUsage.TextureCoordinate, 0),
                        },
                    },
                    new ShaderDef { IsVertex = false, File = "LightningDraw.frag.glsl", CBuffers = new[] { 1 } },
                },
                Passes = new[]
                {
                    new PassDef { Technique = "Technique1", VertexShader = 0, PixelShader = 1, Raster = RasterizerState.CullNone },
                },
            };

            // Mgfx builds each effect's blob and Xnb wraps it, overwriting any earlier file of the
            // same name.
            foreach (var effect in new[] { particle, lightning })
            {
                string path = Path.Combine(output, effect.Name + ".xnb");
                File.WriteAllBytes(path, Xnb(Mgfx(effect)));
                Console.WriteLine("wrote " + path);
            }
            return 0;
        }

        // XNB container: header, one type reader, no shared resources, then the effect object.
        static byte[] Xnb(byte[] mgfx)
        {
            // The body is built first because the header must state the whole file size. leaveOpen
            // keeps body readable after its writer is disposed.
            var body = new MemoryStream();
            using (var w = new BinaryWriter(body, Encoding.UTF8, true))
            {
                // Body layout: one type reader, its name, its version 0 and zero shared resources.
                // Then comes the object itself, whose 1 is the one-based index of that reader,
                // followed by the blob's length and bytes.
                w.Write7BitEncodedInt(1);
                w.Write("Microsoft.Xna.Framework.Content.EffectReader, MonoGame.Framework");
                w.Write(0);
                w.Write7BitEncodedInt(0);
                w.Write7BitEncodedInt(1);
                w.Write(mgfx.Length);
                w.Write(mgfx);
            }

            var file = new MemoryStream();
            using (var w = new BinaryWriter(file))
            {
                // The header is the tag and platform letter, format version 5, flags 0
                // (uncompressed), then a size that counts the 10 header bytes (3 + 1 + 1 + 1 + 4)
                // plus the body.
                w.Write(Encoding.ASCII.GetBytes("XNBd"));
                w.Write((byte)5);
                w.Write((byte)0);
                w.Write((uint)(10 + body.Length));
                w.Write(body.ToArray());
            }
            return file.ToArray();
        }

        // MGFX layout as read by Effect.ReadEffect / Shader(GraphicsDevice, BinaryReader) in MonoGame 3.8.
        static byte[] Mgfx(EffectDef effect)
        {
            // Sections go in this order: constant buffers, shaders, parameters, techniques. The
            // indexes stored in later sections point into earlier ones, so each section must keep
            // the order of its EffectDef array.
            var body = new MemoryStream();
            using (var w = new BinaryWriter(body, Encoding.UTF8, true))
            {
                w.Write(effect.CBuffers.Length);
                foreach (var cb in effect.CBuffers)
                {
                    w.Write(cb.Name);
                    // Size goes as a short and each offset as a ushort, so sizes must stay below
                    // 32768 and offsets below 65536.
                    w.Write((short)cb.Size);
                    w.Write(cb.Params.Length);
                    for (int i = 0; i < cb.Params.Length; i++)
                    {
                        w.Write(cb.Params[i]);
                        w.Write((ushort)cb.Offsets[i]);
                    }
                }

                w.Write(effect.Shaders.Length);
                foreach (var shader in effect.Shaders)
                    WriteShader(w, shader);

                w.Write(effect.Params.Length);
                foreach (var p in effect.Params)
                {
                    // After class, type and name come an empty semantic and a zero annotation
                    // count, then rows and columns. Two zero counts follow, for array elements and
                    // struct members. Last come the default floats with no count, and Texture
                    // parameters write none.
                    w.Write((byte)p.Class);
                    w.Write((byte)p.Type);
                    w.Write(p.Name);
                    w.Write("");
                    w.Write(0);
                    w.Write((byte)p.Rows);
                    w.Write((byte)p.Columns);
                    w.Write(0);
                    w.Write(0);
                    if (p.Value != null)
                        foreach (float f in p.Value)
                            w.Write(f);
                }

                // Technique names are collected in order of first appearance, so Particle yields
                // Addition then AdditionNoZ. Each technique writes its name, a zero annotation
                // count and its passes, named P0, P1 and so on within that technique.
                var techniques = new List<string>();
                foreach (var pass in effect.Passes)
                    if (!techniques.Contains(pass.Technique))
                        techniques.Add(pass.Technique);
                w.Write(techniques.Count);
                foreach (string technique in techniques)
                {
                    var passes = Array.FindAll(effect.Passes, p => p.Technique == technique);
                    w.Write(technique);
                    w.Write(0);
                    w.Write(passes.Length);
                    for (int i = 0; i < passes.Length; i++)
                        WritePass(w, "P" + i, passes[i]);
                }
            }

            byte[] data = body.ToArray();
            // A 32-bit FNV-1a hash of the body: start from the offset basis, then xor each byte
            // and multiply by the prime, letting the uint wrap. Any change to the shaders or
            // tables changes the key written in the header.
            uint key = 2166136261;
            foreach (byte b in data)
                key = (key ^ b) * 16777619;

            var file = new MemoryStream();
            using (var w = new BinaryWriter(file))
            {
                // The header is the tag, version 10, profile 0 and the key. The same four-byte tag
                // also closes the blob after the body.
                w.Write(Encoding.ASCII.GetBytes("MGFX"));
                w.Write((byte)10);
                w.Write((byte)0);
                w.Write(key);
                w.Write(data);
                w.Write(Encoding.ASCII.GetBytes("MGFX"));
            }
            return file.ToArray();
        }

        static void WriteShader(BinaryWriter w, ShaderDef shader)
        {
            // The GLSL files are read from beside the built program, so they must be copied to its
            // output folder. CRLF becomes LF, so the bytes, and with them the key, do not depend
            // on the checkout's line endings. ASCII encoding turns any non-ASCII character into
            // '?'.
            string glsl = File.ReadAllText(Path.Combine(AppContext.BaseDirectory, shader.File)).Replace("\r\n", "\n");
            byte[] code = Encoding.ASCII.GetBytes(glsl);
            w.Write(shader.IsVertex);
            w.Write(code.Length);
            w.Write(code);

            // Sampler i is bound to texture slot i and sampler slot i. A flag then says whether a
            // sampler state follows, and its fields go in a fixed order. The sampler's GLSL name
            // and its parameter index come last.
            w.Write((byte)shader.Samplers.Length);
            for (int i = 0; i < shader.Samplers.Length; i++)
            {
                var (name, param, state) = shader.Samplers[i];
                w.Write((byte)0);
                w.Write((byte)i);
                w.Write((byte)i);
                w.Write(state != null);
                if (state != null)
                {
                    w.Write((byte)state.AddressU);
                    w.Write((byte)state.AddressV);
                    w.Write((byte)state.AddressW);
                    WriteColor(w, state.BorderColor);
                    w.Write((byte)state.Filter);
                    w.Write(state.MaxAnisotropy);
                    w.Write(state.MaxMipLevel);
                    w.Write(state.MipMapLevelOfDetailBias);
                }
                w.Write(name);
                w.Write((byte)param);
            }

            // The shader's constant buffers go as one-byte indexes into the effect's buffer list.
            // Each attribute follows as its name, usage byte and index byte, then a zero short.
            w.Write((byte)shader.CBuffers.Length);
            foreach (int cb in shader.CBuffers)
                w.Write((byte)cb);

            w.Write((byte)shader.Attributes.Length);
            foreach (var (name, usage, index) in shader.Attributes)
            {
                w.Write(name);
                w.Write((byte)usage);
                w.Write((byte)index);
                w.Write((short)0);
            }
        }

        /// <summary>
        /// A pass writes its name, a zero annotation count and its two shader indexes. Then come
        /// the blend, depth-stencil and rasterizer states, each behind a presence flag. Enums go as
        /// single bytes and the other fields at their own width: int masks and stencil values,
        /// float biases, bool switches.
        /// </summary>
        static void WritePass(BinaryWriter w, string name, PassDef pass)
        {
            w.Write(name);
            w.Write(0);
            w.Write(pass.VertexShader);
            w.Write(pass.PixelShader);

            var blend = pass.Blend;
            w.Write(blend != null);
            if (blend != null)
            {
                w.Write((byte)blend.AlphaBlendFunction);
                w.Write((byte)blend.AlphaDestinationBlend);
                w.Write((byte)blend.AlphaSourceBlend);
                WriteColor(w, blend.BlendFactor);
                w.Write((byte)blend.ColorBlendFunction);
                w.Write((byte)blend.ColorDestinationBlend);
                w.Write((byte)blend.ColorSourceBlend);
                w.Write((byte)blend.ColorWriteChannels);
                w.Write((byte)blend.ColorWriteChannels1);
                w.Write((byte)blend.ColorWriteChannels2);
                w.Write((byte)blend.ColorWriteChannels3);
                w.Write(blend.MultiSampleMask);
            }

            var depth = pass.Depth;
            w.Write(depth != null);
            if (depth != null)
            {
                w.Write((byte)depth.CounterClockwiseStencilDepthBufferFail);
                w.Write((byte)depth.CounterClockwiseStencilFail);
                w.Write((byte)depth.CounterClockwiseStencilFunction);
                w.Write((byte)depth.CounterClockwiseStencilPass);
                w.Write(depth.DepthBufferEnable);
                w.Write((byte)depth.DepthBufferFunction);
                w.Write(depth.DepthBufferWriteEnable);
                w.Write(depth.ReferenceStencil);
                w.Write((byte)depth.StencilDepthBufferFail);
                w.Write(depth.StencilEnable);
                w.Write((byte)depth.StencilFail);
                w.Write((byte)depth.StencilFunction);
                w.Write(depth.StencilMask);
                w.Write((byte)depth.StencilPass);
                w.Write(depth.StencilWriteMask);
                w.Write(depth.TwoSidedStencilMode);
            }

            var raster = pass.Raster;
            w.Write(raster != null);
            if (raster != null)
            {
                w.Write((byte)raster.CullMode);
                w.Write(raster.DepthBias);
                w.Write((byte)raster.FillMode);
                w.Write(raster.MultiSampleAntiAlias);
                w.Write(raster.ScissorTestEnable);
                w.Write(raster.SlopeScaleDepthBias);
            }
        }

        /// <summary>
        /// A colour is written as four bytes in R, G, B, A order, the order the blend and sampler
        /// states expect here.
        /// </summary>
        static void WriteColor(BinaryWriter w, Color c)
        {
            w.Write(c.R);
            w.Write(c.G);
            w.Write(c.B);
            w.Write(c.A);
        }
    }
}
