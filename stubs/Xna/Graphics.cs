// Stand-in for XNA Framework 3.1: graphics. It draws nothing; objects keep the state they are
// given. SpriteBatch.DrawString collects the strings drawn in a frame, and GraphicsDevice.Present
// writes them to standard output under "--- frame N" when they differ from the last frame printed
// (a string drawn several times in a row, as a shadow or outline, shows once).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Text;
using Microsoft.Xna.Framework.Content;

namespace Microsoft.Xna.Framework.Graphics
{
    public enum SurfaceFormat { Color, Bgr32, Rgba1010102, Single, HalfVector4, Vector4 }
    public enum DepthFormat { Unknown, Depth15Stencil1, Depth16, Depth24, Depth24Stencil8, Depth24Stencil8Single, Depth32 }
    public enum MultiSampleType { None, TwoSamples, FourSamples }
    public enum DeviceType { Hardware, Reference, NullReference }
    public enum CullMode { None, CullClockwiseFace, CullCounterClockwiseFace }
    public enum Blend { Zero, One, SourceColor, InverseSourceColor, SourceAlpha, InverseSourceAlpha, DestinationAlpha, InverseDestinationAlpha, DestinationColor, InverseDestinationColor }
    public enum CompareFunction { Always, Never, Less, LessEqual, Equal, GreaterEqual, Greater, NotEqual }
    public enum TextureAddressMode { Wrap, Mirror, Clamp, Border }
    public enum PrimitiveType { PointList, LineList, LineStrip, TriangleList, TriangleStrip, TriangleFan }
    [Flags] public enum ClearOptions { Target = 1, DepthBuffer = 2, Stencil = 4 }
    public enum SpriteBlendMode { None, AlphaBlend, Additive }
    public enum SpriteSortMode { Deferred, Immediate, Texture, BackToFront, FrontToBack }
    public enum SaveStateMode { None, SaveState }
    [Flags] public enum SpriteEffects { None = 0, FlipHorizontally = 1, FlipVertically = 2 }
    public enum VertexElementFormat { Single, Vector2, Vector3, Vector4, Color }
    public enum VertexElementMethod { Default }
    public enum EffectParameterType { Void, Bool, Int32, Single, String, Texture, Texture1D, Texture2D, Texture3D, TextureCube }
    public enum EffectParameterClass { Scalar, Vector, MatrixRows, MatrixColumns, Object, Struct }
    public enum VertexElementUsage { Position, Color, TextureCoordinate, Normal, BlendIndices, BlendWeight }

    [Serializable]
    public struct Color : IEquatable<Color>
    {
        public byte R, G, B, A;
        public Color(byte r, byte g, byte b, byte a) { R = r; G = g; B = b; A = a; }
        public Color(byte r, byte g, byte b) { R = r; G = g; B = b; A = 255; }
        public Color(float r, float g, float b) { R = ToByte(r); G = ToByte(g); B = ToByte(b); A = 255; }
        public Color(float r, float g, float b, float a) { R = ToByte(r); G = ToByte(g); B = ToByte(b); A = ToByte(a); }
        public Color(Vector3 v) : this(v.X, v.Y, v.Z) { }
        public Color(Vector4 v) : this(v.X, v.Y, v.Z, v.W) { }
        public Color(Color c, byte a) { R = c.R; G = c.G; B = c.B; A = a; }
        static int Clamp(int v) { return v < 0 ? 0 : (v > 255 ? 255 : v); }
        static byte ToByte(float f) { return (byte)Clamp((int)Math.Round(f * 255)); }
        public Vector3 ToVector3() { return new Vector3(R / 255f, G / 255f, B / 255f); }
        public Vector4 ToVector4() { return new Vector4(R / 255f, G / 255f, B / 255f, A / 255f); }
        public static Color Lerp(Color a, Color b, float t) { return new Color(Vector4.Lerp(a.ToVector4(), b.ToVector4(), t)); }
        public static Color TransparentBlack { get { return new Color((byte)0, (byte)0, (byte)0, (byte)0); } }
        public static Color TransparentWhite { get { return new Color(255, 255, 255, 0); } }
        public static Color White { get { return new Color(255, 255, 255, 255); } }
        public static Color Black { get { return new Color(0, 0, 0, 255); } }
        public static Color Red { get { return new Color(255, 0, 0, 255); } }
        public static Color Green { get { return new Color(0, 128, 0, 255); } }
        public static Color Blue { get { return new Color(0, 0, 255, 255); } }
        public static Color Yellow { get { return new Color(255, 255, 0, 255); } }
        public static Color Aqua { get { return new Color(0, 255, 255, 255); } }
        public static Color Gray { get { return new Color(128, 128, 128, 255); } }
        public static Color DarkGray { get { return new Color(169, 169, 169, 255); } }
        public static Color LightGray { get { return new Color(211, 211, 211, 255); } }
        public static Color BlanchedAlmond { get { return new Color(255, 235, 205, 255); } }
        public static Color DarkSlateBlue { get { return new Color(72, 61, 139, 255); } }
        public static Color operator *(Color c, float s) { return new Color(c.ToVector4() * s); }
        public static bool operator ==(Color a, Color b) { return a.R == b.R && a.G == b.G && a.B == b.B && a.A == b.A; }
        public static bool operator !=(Color a, Color b) { return !(a == b); }
        public bool Equals(Color o) { return this == o; }
        public override bool Equals(object o) { return o is Color && this == (Color)o; }
        public override int GetHashCode() { return R | (G << 8) | (B << 16) | (A << 24); }
        public override string ToString() { return "{R:" + R + " G:" + G + " B:" + B + " A:" + A + "}"; }
    }

    public class GraphicsAdapter
    {
        /// <summary>
        /// Always yields exactly one adapter, a new one on each enumeration, with the fixed
        /// description below, unlike XNA, which lists the machine's real display adapters.
        /// </summary>
        public static IEnumerable<GraphicsAdapter> Adapters { get { yield return new GraphicsAdapter(); } }
        public string Description { get { return "Stand-in adapter"; } }
    }

    public class PresentationParameters
    {
        public int BackBufferWidth { get; set; }
        public int BackBufferHeight { get; set; }
        public SurfaceFormat BackBufferFormat { get; set; }
        public DepthFormat AutoDepthStencilFormat { get; set; }
        public MultiSampleType MultiSampleType { get; set; }
        public int MultiSampleQuality { get; set; }
        public int FullScreenRefreshRateInHz { get; set; }
    }

    public struct Viewport
    {
        public int X, Y, Width, Height;
        public float MinDepth, MaxDepth;
        public float AspectRatio { get { return Height == 0 ? 0 : (float)Width / Height; } }
        public Vector3 Project(Vector3 source, Matrix projection, Matrix view, Matrix world)
        {
            Vector4 v = Vector4.Transform(new Vector4(source, 1), world * view * projection);
            if (v.W != 0) v = v * (1 / v.W);
            return new Vector3((v.X + 1) * 0.5f * Width + X, (-v.Y + 1) * 0.5f * Height + Y, v.Z * (MaxDepth - MinDepth) + MinDepth);
        }
        public Vector3 Unproject(Vector3 source, Matrix projection, Matrix view, Matrix world)
        {
            Matrix inv = Matrix.Invert(world * view * projection);
            Vector4 v = new Vector4((source.X - X) / Width * 2 - 1, -((source.Y - Y) / Height * 2 - 1), (source.Z - MinDepth) / (MaxDepth - MinDepth), 1);
            v = Vector4.Transform(v, inv);
            return v.W != 0 ? new Vector3(v.X / v.W, v.Y / v.W, v.Z / v.W) : new Vector3(v.X, v.Y, v.Z);
        }
    }

    public class RenderState
    {
        public CullMode CullMode { get; set; }
        public bool DepthBufferEnable { get; set; }
        public bool DepthBufferWriteEnable { get; set; }
        public bool AlphaBlendEnable { get; set; }
        public bool AlphaTestEnable { get; set; }
        public Blend SourceBlend { get; set; }
        public Blend DestinationBlend { get; set; }
        public int ReferenceAlpha { get; set; }
        public CompareFunction AlphaFunction { get; set; }
    }

    public class SamplerState
    {
        public TextureAddressMode AddressU { get; set; }
        public TextureAddressMode AddressV { get; set; }
        public TextureAddressMode AddressW { get; set; }
    }

    public class SamplerStateCollection
    {
        SamplerState[] m_States = { new SamplerState(), new SamplerState(), new SamplerState(), new SamplerState(),
                                    new SamplerState(), new SamplerState(), new SamplerState(), new SamplerState() };
        public SamplerState this[int index] { get { return m_States[index]; } }
    }

    public class GraphicsResource : IDisposable
    {
        public GraphicsDevice GraphicsDevice { get; protected set; }
        public string Name { get; set; }
        public object Tag { get; set; }
        public bool IsDisposed { get; private set; }
        /// <summary>
        /// Dispose only sets IsDisposed, and later use is not checked anywhere here, whereas in XNA
        /// it frees the underlying device resource.
        /// </summary>
        public void Dispose() { IsDisposed = true; }
    }

    public class GraphicsDevice : IDisposable
    {
        /// <summary>
        /// These three fields are static, so the frame count, the last printed text and the strings
        /// gathered by any SpriteBatch are shared by every GraphicsDevice in the process.
        /// </summary>
        static int s_Frame;
        static string s_LastPrinted = "";
        internal static List<string> s_FrameText = new List<string>();

        RenderTarget2D[] m_Targets = new RenderTarget2D[4];
        public GraphicsDevice(int width, int height, SurfaceFormat format, DepthFormat depth)
        {
            PresentationParameters = new PresentationParameters { BackBufferWidth = width, BackBufferHeight = height, BackBufferFormat = format, AutoDepthStencilFormat = depth, FullScreenRefreshRateInHz = 60 };
            Viewport = new Viewport { Width = width, Height = height, MaxDepth = 1 };
            RenderState = new RenderState { CullMode = CullMode.CullCounterClockwiseFace, DepthBufferEnable = true, DepthBufferWriteEnable = true };
            SamplerStates = new SamplerStateCollection();
            Vertices = new VertexStreamCollection();
            DepthStencilBuffer = new DepthStencilBuffer(this, width, height, depth);
        }
        public PresentationParameters PresentationParameters { get; private set; }
        public Viewport Viewport { get; set; }
        public RenderState RenderState { get; private set; }
        public SamplerStateCollection SamplerStates { get; private set; }
        public VertexDeclaration VertexDeclaration { get; set; }
        public VertexStreamCollection Vertices { get; private set; }
        public IndexBuffer Indices { get; set; }
        public DepthStencilBuffer DepthStencilBuffer { get; set; }
        /// <summary>
        /// Clear and all the Draw methods below have empty bodies, so no pixels are ever produced,
        /// unlike XNA, which renders into the current target.
        /// </summary>
        public void Clear(Color color) { }
        public void Clear(ClearOptions options, Color color, float depth, int stencil) { }
        public void Clear(ClearOptions options, Vector4 color, float depth, int stencil) { }
        /// <summary>
        /// Only stores the target for GetRenderTarget to return; a null is stored like any other
        /// value, while in XNA setting null on slot 0 goes back to the back buffer.
        /// </summary>
        public void SetRenderTarget(int index, RenderTarget2D target) { m_Targets[index] = target; }
        public RenderTarget2D GetRenderTarget(int index) { return m_Targets[index]; }
        public void DrawIndexedPrimitives(PrimitiveType type, int baseVertex, int minVertexIndex, int numVertices, int startIndex, int primitiveCount) { }
        public void DrawUserIndexedPrimitives<T>(PrimitiveType type, T[] vertices, int vertexOffset, int numVertices, short[] indices, int indexOffset, int primitiveCount) { }
        public void DrawUserIndexedPrimitives<T>(PrimitiveType type, T[] vertices, int vertexOffset, int numVertices, int[] indices, int indexOffset, int primitiveCount) { }
        public void DrawUserPrimitives<T>(PrimitiveType type, T[] vertices, int vertexOffset, int primitiveCount) { }
        public void DrawPrimitives(PrimitiveType type, int startVertex, int primitiveCount) { }

        /// <summary>Ends a frame: prints the frame's screen text when it changed.</summary>
        public void Present()
        {
            // Counts every Present, including frames that are not printed. Three frames with the
            // same text print only "--- frame 1", and a change on the fourth prints "--- frame 4".
            s_Frame++;
            StringBuilder sb = new StringBuilder();
            // A string drawn over itself (a shadow or an outline) shows once.
            string previous = null;
            foreach (string s in s_FrameText)
            {
                // Only adjacent repeats collapse: "A","A","B" gives two lines, but "A","B","A"
                // gives three.
                if (s != previous) sb.Append(s).Append('\n');
                previous = s;
            }
            s_FrameText.Clear();
            // A frame with no text gives "". Because s_LastPrinted starts as "", empty frames
            // print nothing until some text has been printed. After that, an empty frame prints
            // just its header line.
            string text = sb.ToString();
            if (text != s_LastPrinted)
            {
                s_LastPrinted = text;
                Console.Out.Write("--- frame " + s_Frame + "\n" + text);
                Console.Out.Flush();
            }
        }
        public void Dispose() { }
    }

    public class VertexStream
    {
        public VertexBuffer VertexBuffer { get; private set; }
        public void SetSource(VertexBuffer buffer, int offset, int stride) { VertexBuffer = buffer; }
    }

    public class VertexStreamCollection
    {
        VertexStream[] m_Streams = { new VertexStream(), new VertexStream() };
        public VertexStream this[int index] { get { return m_Streams[index]; } }
    }

    public class Texture : GraphicsResource { }

    public class Texture2D : Texture
    {
        public Texture2D(GraphicsDevice device, int width, int height) { GraphicsDevice = device; Width = width; Height = height; }
        public Texture2D(GraphicsDevice device, int width, int height, int levels, SurfaceFormat format) : this(device, width, height) { Format = format; }
        public int Width { get; private set; }
        public int Height { get; private set; }
        public SurfaceFormat Format { get; private set; }
        /// <summary>
        /// SetData throws the data away and GetData leaves the array unchanged, unlike XNA, which
        /// uploads texels and reads them back.
        /// </summary>
        public void SetData<T>(T[] data) where T : struct { }
        public void GetData<T>(T[] data) where T : struct { }
    }

    /// <summary>
    /// Fixed at 1, whereas XNA reports the cube's real edge length.
    /// </summary>
    public class TextureCube : Texture { public int Size { get { return 1; } } }

    public class RenderTarget2D : GraphicsResource
    {
        Texture2D m_Texture;
        public RenderTarget2D(GraphicsDevice device, int width, int height, int levels, SurfaceFormat format)
            : this(device, width, height, levels, format, MultiSampleType.None, 0) { }
        public RenderTarget2D(GraphicsDevice device, int width, int height, int levels, SurfaceFormat format, MultiSampleType type, int quality)
        {
            GraphicsDevice = device; Width = width; Height = height; Format = format;
            m_Texture = new Texture2D(device, width, height, levels, format);
        }
        public int Width { get; private set; }
        public int Height { get; private set; }
        public SurfaceFormat Format { get; private set; }
        public Texture2D GetTexture() { return m_Texture; }
    }

    public class DepthStencilBuffer : GraphicsResource
    {
        public DepthStencilBuffer(GraphicsDevice device, int width, int height, DepthFormat format)
            : this(device, width, height, format, MultiSampleType.None, 0) { }
        public DepthStencilBuffer(GraphicsDevice device, int width, int height, DepthFormat format, MultiSampleType type, int quality)
        {
            GraphicsDevice = device; Width = width; Height = height; Format = format;
        }
        public int Width { get; private set; }
        public int Height { get; private set; }
        public DepthFormat Format { get; private set; }
    }

    public class VertexBuffer : GraphicsResource { }
    public class IndexBuffer : GraphicsResource { }

    public struct VertexElement
    {
        public short Stream, Offset;
        public VertexElementFormat VertexElementFormat;
        public VertexElementMethod VertexElementMethod;
        public VertexElementUsage VertexElementUsage;
        public byte UsageIndex;
        public VertexElement(short stream, short offset, VertexElementFormat format, VertexElementMethod method, VertexElementUsage usage, byte usageIndex)
        {
            Stream = stream; Offset = offset; VertexElementFormat = format; VertexElementMethod = method; VertexElementUsage = usage; UsageIndex = usageIndex;
        }
    }

    public class VertexDeclaration : GraphicsResource
    {
        VertexElement[] m_Elements;
        public VertexDeclaration(GraphicsDevice device, VertexElement[] elements) { GraphicsDevice = device; m_Elements = elements; }
        public VertexElement[] GetVertexElements() { return (VertexElement[])m_Elements.Clone(); }
    }

    public struct VertexPositionColor
    {
        public Vector3 Position;
        public Color Color;
        public VertexPositionColor(Vector3 position, Color color) { Position = position; Color = color; }
        public static readonly VertexElement[] VertexElements = {
            new VertexElement(0, 0, VertexElementFormat.Vector3, VertexElementMethod.Default, VertexElementUsage.Position, 0),
            new VertexElement(0, 12, VertexElementFormat.Color, VertexElementMethod.Default, VertexElementUsage.Color, 0) };
        public static int SizeInBytes { get { return 16; } }
    }

    public struct VertexPositionColorTexture
    {
        public Vector3 Position;
        public Color Color;
        public Vector2 TextureCoordinate;
        public VertexPositionColorTexture(Vector3 position, Color color, Vector2 uv) { Position = position; Color = color; TextureCoordinate = uv; }
        public static readonly VertexElement[] VertexElements = {
            new VertexElement(0, 0, VertexElementFormat.Vector3, VertexElementMethod.Default, VertexElementUsage.Position, 0),
            new VertexElement(0, 12, VertexElementFormat.Color, VertexElementMethod.Default, VertexElementUsage.Color, 0),
            new VertexElement(0, 16, VertexElementFormat.Vector2, VertexElementMethod.Default, VertexElementUsage.TextureCoordinate, 0) };
        public static int SizeInBytes { get { return 24; } }
    }

    public struct VertexPositionNormalTexture
    {
        public Vector3 Position, Normal;
        public Vector2 TextureCoordinate;
        public VertexPositionNormalTexture(Vector3 position, Vector3 normal, Vector2 uv) { Position = position; Normal = normal; TextureCoordinate = uv; }
        public static readonly VertexElement[] VertexElements = {
            new VertexElement(0, 0, VertexElementFormat.Vector3, VertexElementMethod.Default, VertexElementUsage.Position, 0),
            new VertexElement(0, 12, VertexElementFormat.Vector3, VertexElementMethod.Default, VertexElementUsage.Normal, 0),
            new VertexElement(0, 24, VertexElementFormat.Vector2, VertexElementMethod.Default, VertexElementUsage.TextureCoordinate, 0) };
        public static int SizeInBytes { get { return 32; } }
    }

    // ---- Effects: parameters keep their values; techniques and parameters answer any name. ----

    public class EffectParameter
    {
        object m_Value;
        internal EffectParameter(string name, int elements)
        {
            Name = name;
            List<EffectParameter> list = new List<EffectParameter>();
            for (int i = 0; i < elements; i++) list.Add(new EffectParameter(name + "[" + i + "]", 0));
            Elements = list.AsReadOnly();
        }
        public string Name { get; private set; }
        /// <summary>An array parameter's elements; empty for others.</summary>
        public System.Collections.ObjectModel.ReadOnlyCollection<EffectParameter> Elements { get; private set; }
        public void SetValue(bool v) { m_Value = v; }
        public void SetValue(int v) { m_Value = v; }
        public void SetValue(float v) { m_Value = v; }
        public void SetValue(float[] v) { m_Value = v; }
        public void SetValue(Vector2 v) { m_Value = v; }
        public void SetValue(Vector3 v) { m_Value = v; }
        public void SetValue(Vector4 v) { m_Value = v; }
        public void SetValue(Vector2[] v) { m_Value = v; }
        public void SetValue(Vector3[] v) { m_Value = v; }
        public void SetValue(Vector4[] v) { m_Value = v; }
        public void SetValue(Matrix v) { m_Value = v; }
        public void SetValue(Matrix[] v) { m_Value = v; }
        public void SetValue(Texture v) { m_Value = v; }
        T Get<T>() { return m_Value is T ? (T)m_Value : default(T); }
        // The blank effects declare no types: a parameter has the type of the value it was last
        // given (Void and Object before any).
        public EffectParameterType ParameterType
        {
            // Only int, float, Vector3, Matrix and the two texture kinds map to a type. A bool,
            // Vector2, Vector4 or any array gives Void, whereas XNA reports the type declared in
            // the compiled effect.
            get
            {
                if (m_Value is int) return EffectParameterType.Int32;
                if (m_Value is float || m_Value is Vector3 || m_Value is Matrix) return EffectParameterType.Single;
                if (m_Value is Texture2D) return EffectParameterType.Texture2D;
                return m_Value is TextureCube ? EffectParameterType.TextureCube : EffectParameterType.Void;
            }
        }
        public EffectParameterClass ParameterClass
        {
            get { return m_Value is int || m_Value is float ? EffectParameterClass.Scalar : m_Value is Vector3 ? EffectParameterClass.Vector : m_Value is Matrix ? EffectParameterClass.MatrixRows : EffectParameterClass.Object; }
        }
        public int ColumnCount { get { return m_Value is Vector3 ? 3 : m_Value is Matrix ? 4 : 1; } }
        public bool GetValueBoolean() { return Get<bool>(); }
        public int GetValueInt32() { return Get<int>(); }
        public float GetValueSingle() { return Get<float>(); }
        public Vector2 GetValueVector2() { return Get<Vector2>(); }
        public Vector3 GetValueVector3() { return Get<Vector3>(); }
        public Vector4 GetValueVector4() { return Get<Vector4>(); }
        public Matrix GetValueMatrix() { return Get<Matrix>(); }
        /// <summary>
        /// count is ignored. The stored array is returned as it is, whatever its length, or null if
        /// no Matrix[] was set. XNA returns count matrices.
        /// </summary>
        public Matrix[] GetValueMatrixArray(int count) { return Get<Matrix[]>(); }
        public Texture2D GetValueTexture2D() { return Get<Texture2D>(); }
        public TextureCube GetValueTextureCube() { return Get<TextureCube>(); }
    }

    public class EffectParameterCollection : IEnumerable<EffectParameter>
    {
        List<EffectParameter> m_List = new List<EffectParameter>();
        internal EffectParameterCollection(IDictionary<string, int> declared) { foreach (KeyValuePair<string, int> n in declared) Find(n.Key, n.Value); }
        EffectParameter Find(string name) { return Find(name, 0); }
        EffectParameter Find(string name, int elements)
        {
            foreach (EffectParameter p in m_List) if (p.Name == name) return p;
            EffectParameter np = new EffectParameter(name, elements);
            m_List.Add(np);
            return np;
        }
        /// <summary>
        /// An unknown name creates and keeps a new parameter, so Count grows with each new name
        /// looked up. XNA returns null for names the effect does not declare.
        /// </summary>
        public EffectParameter this[string name] { get { return Find(name); } }
        public int Count { get { return m_List.Count; } }
        public IEnumerator<EffectParameter> GetEnumerator() { return new List<EffectParameter>(m_List).GetEnumerator(); }
        IEnumerator IEnumerable.GetEnumerator() { return GetEnumerator(); }
    }

    public class EffectPass
    {
        public string Name { get { return "P0"; } }
        public void Begin() { }
        public void End() { }
    }

    public class EffectPassCollection : IEnumerable<EffectPass>
    {
        /// <summary>
        /// Every technique has exactly this one pass, named P0, and its Begin and End do nothing.
        /// </summary>
        List<EffectPass> m_Passes = new List<EffectPass> { new EffectPass() };
        public EffectPass this[int index] { get { return m_Passes[index]; } }
        public int Count { get { return m_Passes.Count; } }
        public IEnumerator<EffectPass> GetEnumerator() { return m_Passes.GetEnumerator(); }
        IEnumerator IEnumerable.GetEnumerator() { return GetEnumerator(); }
    }

    public class EffectTechnique
    {
        internal EffectTechnique(string name) { Name = name; Passes = new EffectPassCollection(); }
        public string Name { get; private set; }
        public EffectPassCollection Passes { get; private set; }
    }

    public class EffectTechniqueCollection
    {
        Dictionary<string, EffectTechnique> m_Techniques = new Dictionary<string, EffectTechnique>();
        public EffectTechnique this[string name]
        {
            get
            {
                EffectTechnique t;
                // Any name yields a technique, created on first lookup and reused after that,
                // where XNA gives null for a name the effect lacks.
                if (!m_Techniques.TryGetValue(name, out t)) m_Techniques[name] = t = new EffectTechnique(name);
                return t;
            }
        }
    }

    public class Effect : GraphicsResource
    {
        /// <summary>An effect whose declared parameters are the names given, with their element counts.</summary>
        public Effect(GraphicsDevice device, IDictionary<string, int> parameters)
        {
            GraphicsDevice = device;
            Parameters = new EffectParameterCollection(parameters);
            Techniques = new EffectTechniqueCollection();
            CurrentTechnique = Techniques["Default"];
        }
        public EffectParameterCollection Parameters { get; private set; }
        public EffectTechniqueCollection Techniques { get; private set; }
        public EffectTechnique CurrentTechnique { get; set; }
        public void Begin() { }
        public void Begin(SaveStateMode mode) { }
        public void End() { }
        public void CommitChanges() { }
        public Effect Clone(GraphicsDevice device)
        {
            Dictionary<string, int> names = new Dictionary<string, int>();
            foreach (EffectParameter p in Parameters) names[p.Name] = p.Elements.Count;
            return new Effect(device, names);
        }
    }

    // ---- Sprites and text ----

    public class SpriteFont
    {
        /// <summary>Each character is this many pixels wide; a line is LineSpacing high.</summary>
        public const float CharacterWidth = 10f;
        /// <summary>
        /// Fixed at 20, and the setter discards its value, unlike XNA, where assigning changes the
        /// font's line spacing.
        /// </summary>
        public int LineSpacing { get { return 20; } set { } }
        static readonly System.Collections.ObjectModel.ReadOnlyCollection<char> s_Characters = MakeCharacters();
        static System.Collections.ObjectModel.ReadOnlyCollection<char> MakeCharacters()
        {
            List<char> chars = new List<char>();
            for (char c = ' '; c <= '~'; c++) chars.Add(c);
            return chars.AsReadOnly();
        }
        /// <summary>The characters the font holds: printable ASCII.</summary>
        public System.Collections.ObjectModel.ReadOnlyCollection<char> Characters { get { return s_Characters; } }
        public float Spacing { get; set; }
        /// <summary>
        /// Every character counts CharacterWidth whatever the glyph, and Spacing is ignored.
        /// "ab\ncde" measures 3 × 10 by 2 × 20, giving (30, 40). A trailing "\n" adds an empty line
        /// of height, and null or empty text gives zero.
        /// </summary>
        public Vector2 MeasureString(string text)
        {
            if (string.IsNullOrEmpty(text)) return Vector2.Zero;
            string[] lines = text.Split('\n');
            int longest = 0;
            foreach (string l in lines) longest = Math.Max(longest, l.TrimEnd('\r').Length);
            return new Vector2(longest * CharacterWidth, lines.Length * LineSpacing);
        }
        public Vector2 MeasureString(StringBuilder text) { return MeasureString(text.ToString()); }
    }

    public class SpriteBatch : GraphicsResource
    {
        public SpriteBatch(GraphicsDevice device) { GraphicsDevice = device; }
        public void Begin() { }
        public void Begin(SpriteBlendMode blend) { }
        public void Begin(SpriteBlendMode blend, SpriteSortMode sort, SaveStateMode state) { }
        public void Begin(SpriteBlendMode blend, SpriteSortMode sort, SaveStateMode state, Matrix transform) { }
        public void End() { }
        public void Draw(Texture2D texture, Rectangle destination, Color color) { }
        public void Draw(Texture2D texture, Vector2 position, Color color) { }
        public void Draw(Texture2D texture, Rectangle destination, Rectangle? source, Color color) { }
        public void Draw(Texture2D texture, Vector2 position, Rectangle? source, Color color, float rotation, Vector2 origin, float scale, SpriteEffects effects, float depth) { }
        public void Draw(Texture2D texture, Vector2 position, Rectangle? source, Color color, float rotation, Vector2 origin, Vector2 scale, SpriteEffects effects, float depth) { }
        public void Draw(Texture2D texture, Rectangle destination, Rectangle? source, Color color, float rotation, Vector2 origin, SpriteEffects effects, float depth) { }
        /// <summary>
        /// DrawString only records the text and ignores font, position, colour and the other
        /// arguments. It also works without Begin, where XNA throws. The Draw overloads above
        /// render nothing.
        /// </summary>
        public void DrawString(SpriteFont font, string text, Vector2 position, Color color) { GraphicsDevice.s_FrameText.Add(text); }
        public void DrawString(SpriteFont font, StringBuilder text, Vector2 position, Color color) { GraphicsDevice.s_FrameText.Add(text.ToString()); }
        public void DrawString(SpriteFont font, string text, Vector2 position, Color color, float rotation, Vector2 origin, float scale, SpriteEffects effects, float depth) { GraphicsDevice.s_FrameText.Add(text); }
        public void DrawString(SpriteFont font, string text, Vector2 position, Color color, float rotation, Vector2 origin, Vector2 scale, SpriteEffects effects, float depth) { GraphicsDevice.s_FrameText.Add(text); }
    }

    // ---- Models: a blank model is a root bone and no meshes; its Tag comes from the content placeholder. ----

    public class ModelBone
    {
        public ModelBone(string name, int index, ModelBone parent) { Name = name; Index = index; Parent = parent; Transform = Matrix.Identity; Children = new ModelBoneCollection(new List<ModelBone>()); }
        public string Name { get; private set; }
        public int Index { get; private set; }
        public ModelBone Parent { get; private set; }
        public ModelBoneCollection Children { get; private set; }
        public Matrix Transform { get; set; }
    }

    public class ModelBoneCollection : System.Collections.ObjectModel.ReadOnlyCollection<ModelBone>
    {
        public ModelBoneCollection(IList<ModelBone> list) : base(list) { }
        public ModelBone this[string name] { get { foreach (ModelBone b in this) if (b.Name == name) return b; throw new KeyNotFoundException(name); } }
    }

    public class ModelMeshPart
    {
        public int BaseVertex { get; set; }
        public int NumVertices { get; set; }
        public int PrimitiveCount { get; set; }
        public int StartIndex { get; set; }
        public int StreamOffset { get; set; }
        public int VertexStride { get; set; }
        public VertexDeclaration VertexDeclaration { get; set; }
        public Effect Effect { get; set; }
        public object Tag { get; set; }
    }

    public class ModelMesh
    {
        public string Name { get; set; }
        public ModelBone ParentBone { get; set; }
        public BoundingSphere BoundingSphere { get; set; }
        public List<ModelMeshPart> MeshParts { get; set; }
        public List<Effect> Effects { get; set; }
        public VertexBuffer VertexBuffer { get; set; }
        public IndexBuffer IndexBuffer { get; set; }
        public object Tag { get; set; }
        /// <summary>
        /// Empty body: nothing is drawn, unlike XNA, which renders each mesh part with its effect.
        /// </summary>
        public void Draw() { }
    }

    public class ModelMeshCollection : System.Collections.ObjectModel.ReadOnlyCollection<ModelMesh>
    {
        public ModelMeshCollection(IList<ModelMesh> list) : base(list) { }
        public ModelMesh this[string name] { get { foreach (ModelMesh m in this) if (m.Name == name) return m; throw new KeyNotFoundException(name); } }
    }

    public class Model
    {
        public Model(object tag)
        {
            ModelBone root = new ModelBone("Root", 0, null);
            Bones = new ModelBoneCollection(new List<ModelBone> { root });
            Root = root;
            Meshes = new ModelMeshCollection(new List<ModelMesh>());
            Tag = tag;
        }
        public ModelBoneCollection Bones { get; private set; }
        public ModelBone Root { get; private set; }
        public ModelMeshCollection Meshes { get; private set; }
        public object Tag { get; set; }
        public void CopyAbsoluteBoneTransformsTo(Matrix[] transforms)
        {
            for (int i = 0; i < Bones.Count; i++)
            {
                ModelBone b = Bones[i];
                transforms[i] = b.Parent == null ? b.Transform : b.Transform * transforms[b.Parent.Index];
            }
        }
        public void CopyBoneTransformsTo(Matrix[] transforms) { for (int i = 0; i < Bones.Count; i++) transforms[i] = Bones[i].Transform; }
    }
}
