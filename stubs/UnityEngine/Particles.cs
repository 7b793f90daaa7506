// Stand-in for Unity's particle system: only what the game's scripts call; the modules keep their
// settings on the system (write-through structs, as in Unity) and no particle is simulated or drawn.
namespace UnityEngine
{
    public enum ParticleSystemRenderMode { Billboard, Stretch }
    public enum ParticleSystemSimulationSpace { World }
    public enum ParticleSystemShapeType { Sphere, Cone }
    public enum ParticleSystemStopBehavior { StopEmittingAndClear }

    public class AnimationCurve
    {
        internal float[] keys; // time, value pairs

        public static AnimationCurve Linear(float timeStart, float valueStart, float timeEnd, float valueEnd) =>
            new AnimationCurve { keys = new[] { timeStart, valueStart, timeEnd, valueEnd } };

        public static AnimationCurve EaseInOut(float timeStart, float valueStart, float timeEnd, float valueEnd) =>
            Linear(timeStart, valueStart, timeEnd, valueEnd);
    }

    public struct GradientColorKey
    {
        public Color color;
        public float time;
        public GradientColorKey(Color color, float time) { this.color = color; this.time = time; }
    }

    public struct GradientAlphaKey
    {
        public float alpha, time;
        public GradientAlphaKey(float alpha, float time) { this.alpha = alpha; this.time = time; }
    }

    public class Gradient
    {
        GradientColorKey[] colorKeys;
        GradientAlphaKey[] alphaKeys;

        public void SetKeys(GradientColorKey[] colorKeys, GradientAlphaKey[] alphaKeys)
        {
            this.colorKeys = colorKeys;
            this.alphaKeys = alphaKeys;
        }
    }

    public class ParticleSystemRenderer : Renderer
    {
        public ParticleSystemRenderMode renderMode { get; set; }
        public float lengthScale { get; set; } = 2f;
        public float velocityScale { get; set; }
        /// <summary>
        /// This is always an empty box at the origin in this stub, while Unity's particle renderer
        /// bounds enclose the particles that are alive.
        /// </summary>
        internal override Bounds LocalBounds() => new Bounds(Vector3.zero, Vector3.zero);
    }

    [RequireComponent(typeof(ParticleSystemRenderer))]
    public class ParticleSystem : Component
    {
        public struct MinMaxCurve
        {
            float min, max;
            AnimationCurve curve;
            public MinMaxCurve(float constant) { min = max = constant; curve = null; }
            public MinMaxCurve(float min, float max) { this.min = min; this.max = max; curve = null; }
            public MinMaxCurve(float multiplier, AnimationCurve curve) { min = max = multiplier; this.curve = curve; }
            public static implicit operator MinMaxCurve(float constant) => new MinMaxCurve(constant);
        }

        public struct MinMaxGradient
        {
            Color a, b;
            Gradient gradient;
            public MinMaxGradient(Color color) { a = b = color; gradient = null; }
            public MinMaxGradient(Color min, Color max) { a = min; b = max; gradient = null; }
            public MinMaxGradient(Gradient gradient) { a = b = Color.white; this.gradient = gradient; }
            public static implicit operator MinMaxGradient(Color color) => new MinMaxGradient(color);
            public static implicit operator MinMaxGradient(Gradient gradient) => new MinMaxGradient(gradient);
        }

        public struct EmitParams
        {
            public Vector3 position, velocity;
            public bool applyShapeToPosition;
            public float startSize, startLifetime;
            public Color startColor;
        }

        // Module settings, kept on the system so every copy of a module struct writes through.
        internal bool playing;
        bool mLoop = true, mPlayOnAwake = true, eOn = true, cOn, sOn, vOn, nOn;
        ParticleSystemSimulationSpace mSpace, vSpace;
        MinMaxCurve mLifetime = 5f, mSpeed = 5f, mSize = 1f, mGravity, eRate = 10f, sSize = 1f, vX, vY, vZ, nStrength = 1f, nScroll;
        MinMaxGradient mColor = Color.white, cColor = Color.white;
        int mMax = 1000;
        ParticleSystemShapeType shType = ParticleSystemShapeType.Cone;
        float shAngle = 25f, shRadius = 1f, nFrequency = 0.5f;

        public MainModule main => new MainModule(this);
        public EmissionModule emission => new EmissionModule(this);
        public ShapeModule shape => new ShapeModule(this);
        public ColorOverLifetimeModule colorOverLifetime => new ColorOverLifetimeModule(this);
        public SizeOverLifetimeModule sizeOverLifetime => new SizeOverLifetimeModule(this);
        public VelocityOverLifetimeModule velocityOverLifetime => new VelocityOverLifetimeModule(this);
        public NoiseModule noise => new NoiseModule(this);

        /// <summary>
        /// Play and both Stop overloads only flip the playing flag, and withChildren and
        /// stopBehavior are ignored; Unity starts and stops real emission, also stops child systems
        /// when asked, and with StopEmittingAndClear removes particles already alive, which here
        /// never exist.
        /// </summary>
        public void Play() => playing = true;
        public void Stop() => playing = false;
        public void Stop(bool withChildren, ParticleSystemStopBehavior stopBehavior) => playing = false;
        /// <summary>
        /// Both Emit overloads do nothing in this stub, unlike Unity, which spawns count particles
        /// at once, taking position, velocity, size, lifetime and color from the EmitParams when
        /// they are given.
        /// </summary>
        public void Emit(int count) { }
        public void Emit(EmitParams emitParams, int count) { }

        public struct MainModule
        {
            readonly ParticleSystem p;
            internal MainModule(ParticleSystem p) { this.p = p; }
            public bool loop { get => p.mLoop; set => p.mLoop = value; }
            public bool playOnAwake { get => p.mPlayOnAwake; set => p.mPlayOnAwake = value; }
            public ParticleSystemSimulationSpace simulationSpace { get => p.mSpace; set => p.mSpace = value; }
            public MinMaxCurve startLifetime { get => p.mLifetime; set => p.mLifetime = value; }
            public MinMaxCurve startSpeed { get => p.mSpeed; set => p.mSpeed = value; }
            public MinMaxCurve startSize { get => p.mSize; set => p.mSize = value; }
            public MinMaxGradient startColor { get => p.mColor; set => p.mColor = value; }
            public MinMaxCurve gravityModifier { get => p.mGravity; set => p.mGravity = value; }
            public int maxParticles { get => p.mMax; set => p.mMax = value; }
        }

        public struct EmissionModule
        {
            readonly ParticleSystem p;
            internal EmissionModule(ParticleSystem p) { this.p = p; }
            public bool enabled { get => p.eOn; set => p.eOn = value; }
            public MinMaxCurve rateOverTime { get => p.eRate; set => p.eRate = value; }
        }

        public struct ShapeModule
        {
            readonly ParticleSystem p;
            internal ShapeModule(ParticleSystem p) { this.p = p; }
            public ParticleSystemShapeType shapeType { get => p.shType; set => p.shType = value; }
            public float angle { get => p.shAngle; set => p.shAngle = value; }
            public float radius { get => p.shRadius; set => p.shRadius = value; }
        }

        public struct ColorOverLifetimeModule
        {
            readonly ParticleSystem p;
            internal ColorOverLifetimeModule(ParticleSystem p) { this.p = p; }
            public bool enabled { get => p.cOn; set => p.cOn = value; }
            public MinMaxGradient color { get => p.cColor; set => p.cColor = value; }
        }

        public struct SizeOverLifetimeModule
        {
            readonly ParticleSystem p;
            internal SizeOverLifetimeModule(ParticleSystem p) { this.p = p; }
            public bool enabled { get => p.sOn; set => p.sOn = value; }
            public MinMaxCurve size { get => p.sSize; set => p.sSize = value; }
        }

        public struct VelocityOverLifetimeModule
        {
            readonly ParticleSystem p;
            internal VelocityOverLifetimeModule(ParticleSystem p) { this.p = p; }
            public bool enabled { get => p.vOn; set => p.vOn = value; }
            public ParticleSystemSimulationSpace space { get => p.vSpace; set => p.vSpace = value; }
            public MinMaxCurve x { get => p.vX; set => p.vX = value; }
            public MinMaxCurve y { get => p.vY; set => p.vY = value; }
            public MinMaxCurve z { get => p.vZ; set => p.vZ = value; }
        }

        public struct NoiseModule
        {
            readonly ParticleSystem p;
            internal NoiseModule(ParticleSystem p) { this.p = p; }
            public bool enabled { get => p.nOn; set => p.nOn = value; }
            public MinMaxCurve strength { get => p.nStrength; set => p.nStrength = value; }
            public float frequency { get => p.nFrequency; set => p.nFrequency = value; }
            public MinMaxCurve scrollSpeed { get => p.nScroll; set => p.nScroll = value; }
        }
    }
}
