// Stand-in for the engine's particle systems (not the engine itself): inert, they keep their
// settings and whether they play.
using System;

namespace UnityEngine
{
	public enum ParticleSystemStopBehavior { StopEmittingAndClear, StopEmitting }
	public enum ParticleSystemSimulationSpace { Local, World, Custom }

	public partial struct ParticleSystemMinMaxCurve
	{
		public float constant { get; set; }
		public float constantMin { get; set; }
		public float constantMax { get; set; }
		public ParticleSystemMinMaxCurve( float constant ) { this.constant = constant; constantMin = constantMax = constant; }
		public static implicit operator ParticleSystemMinMaxCurve( float constant ) { return new ParticleSystemMinMaxCurve( constant ); }
	}

	public partial struct ParticleSystemMinMaxGradient
	{
		public Color color { get; set; }
		public ParticleSystemMinMaxGradient( Color color ) { this.color = color; }
		public static implicit operator ParticleSystemMinMaxGradient( Color color ) { return new ParticleSystemMinMaxGradient( color ); }
	}

	public partial class ParticleSystem : Component
	{
		internal float m_startColorR = 1f, m_startColorG = 1f, m_startColorB = 1f, m_startColorA = 1f;
		internal bool m_playing;
		internal bool m_emissionEnabled = true;
		internal float m_rateOverTime = 10f;
		internal Burst[] m_bursts = new Burst[0];

		public bool isPlaying { get { return m_playing; } }
		public bool isStopped { get { return !m_playing; } }
		public bool isPaused { get { return false; } }
		public bool isEmitting { get { return m_playing && m_emissionEnabled; } }
		public int particleCount { get { return 0; } }
		public float time { get; set; }

		public Color startColor
		{
			get { return new Color( m_startColorR, m_startColorG, m_startColorB, m_startColorA ); }
			set { m_startColorR = value.r; m_startColorG = value.g; m_startColorB = value.b; m_startColorA = value.a; }
		}
		public float startSize { get; set; } = 1f;
		public float startSpeed { get; set; } = 5f;
		public float startLifetime { get; set; } = 5f;
		public float startRotation { get; set; }
		public float emissionRate { get { return m_rateOverTime; } set { m_rateOverTime = value; } }
		public float playbackSpeed { get; set; } = 1f;
		public bool loop { get; set; } = true;
		public float duration { get; set; } = 5f;
		public bool enableEmission { get { return m_emissionEnabled; } set { m_emissionEnabled = value; } }

		public MainModule main { get { return new MainModule( this ); } }
		public EmissionModule emission { get { return new EmissionModule( this ); } }
		public ShapeModule shape { get { return new ShapeModule(); } }

		public void Play() { Play( true ); }
		public void Play( bool withChildren )
		{
			m_playing = true;
			if ( withChildren ) foreach ( ParticleSystem p in GetComponentsInChildren<ParticleSystem>() ) p.m_playing = true;
		}
		public void Stop() { Stop( true ); }
		public void Stop( bool withChildren ) { Stop( withChildren, ParticleSystemStopBehavior.StopEmitting ); }
		public void Stop( bool withChildren, ParticleSystemStopBehavior stopBehavior )
		{
			m_playing = false;
			if ( withChildren ) foreach ( ParticleSystem p in GetComponentsInChildren<ParticleSystem>() ) p.m_playing = false;
		}
		public void Pause() { m_playing = false; }
		public void Pause( bool withChildren ) { m_playing = false; }
		public void Clear() { }
		public void Clear( bool withChildren ) { }
		public void Emit( int count ) { }
		public void Simulate( float t ) { }
		public void Simulate( float t, bool withChildren ) { }
		public void Simulate( float t, bool withChildren, bool restart ) { }
		public bool IsAlive() { return m_playing; }
		public bool IsAlive( bool withChildren ) { return m_playing; }

		public partial struct MainModule
		{
			readonly ParticleSystem m_system;
			internal MainModule( ParticleSystem system ) { m_system = system; }
			public ParticleSystemMinMaxGradient startColor { get { return m_system.startColor; } set { m_system.startColor = value.color; } }
			public ParticleSystemMinMaxCurve startSize { get { return m_system.startSize; } set { m_system.startSize = value.constant; } }
			public ParticleSystemMinMaxCurve startSpeed { get { return m_system.startSpeed; } set { m_system.startSpeed = value.constant; } }
			public ParticleSystemMinMaxCurve startLifetime { get { return m_system.startLifetime; } set { m_system.startLifetime = value.constant; } }
			public float duration { get { return m_system.duration; } set { m_system.duration = value; } }
			public bool loop { get { return m_system.loop; } set { m_system.loop = value; } }
			public float simulationSpeed { get { return m_system.playbackSpeed; } set { m_system.playbackSpeed = value; } }
			public ParticleSystemSimulationSpace simulationSpace { get; set; }
			public int maxParticles { get; set; }
		}

		public partial struct EmissionModule
		{
			readonly ParticleSystem m_system;
			internal EmissionModule( ParticleSystem system ) { m_system = system; }
			public bool enabled { get { return m_system.m_emissionEnabled; } set { m_system.m_emissionEnabled = value; } }
			public ParticleSystemMinMaxCurve rateOverTime { get { return m_system.m_rateOverTime; } set { m_system.m_rateOverTime = value.constant; } }
			public ParticleSystemMinMaxCurve rate { get { return rateOverTime; } set { rateOverTime = value; } }
			public float rateOverTimeMultiplier { get { return m_system.m_rateOverTime; } set { m_system.m_rateOverTime = value; } }
			public int burstCount { get { return m_system.m_bursts.Length; } }
			public void SetBursts( Burst[] bursts ) { m_system.m_bursts = (Burst[])bursts.Clone(); }
			public void SetBursts( Burst[] bursts, int size ) { m_system.m_bursts = new Burst[size]; Array.Copy( bursts, m_system.m_bursts, Math.Min( size, bursts.Length ) ); }
			public int GetBursts( Burst[] bursts ) { int n = Math.Min( bursts.Length, m_system.m_bursts.Length ); Array.Copy( m_system.m_bursts, bursts, n ); return n; }
			public void SetBurst( int index, Burst burst ) { m_system.m_bursts[index] = burst; }
			public Burst GetBurst( int index ) { return m_system.m_bursts[index]; }
		}

		public partial struct ShapeModule
		{
			public bool enabled { get; set; }
			public float radius { get; set; }
			public float angle { get; set; }
		}

		public partial struct Burst
		{
			public float time { get; set; }
			public short minCount { get; set; }
			public short maxCount { get; set; }
			public int cycleCount { get; set; }
			public float repeatInterval { get; set; }
			public Burst( float time, short count ) : this() { this.time = time; minCount = maxCount = count; }
			public Burst( float time, short minCount, short maxCount ) : this() { this.time = time; this.minCount = minCount; this.maxCount = maxCount; }
		}
	}

	public partial class ParticleSystemRenderer : Renderer { }
}
