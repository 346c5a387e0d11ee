// Stand-in for the engine's particle systems (not the engine itself): inert, they keep their
// settings and whether they play.
using System;

namespace UnityEngine
{
	public enum ParticleSystemStopBehavior { StopEmitting }

	public partial class ParticleSystem : Component
	{
		internal float m_startColorR = 1f, m_startColorG = 1f, m_startColorB = 1f, m_startColorA = 1f;
		internal bool m_playing;
		internal bool m_emissionEnabled = true;
		internal Burst[] m_bursts = new Burst[0];

		public bool isPlaying { get { return m_playing; } }

		public Color startColor
		{
			get { return new Color( m_startColorR, m_startColorG, m_startColorB, m_startColorA ); }
			set { m_startColorR = value.r; m_startColorG = value.g; m_startColorB = value.b; m_startColorA = value.a; }
		}

		public EmissionModule emission { get { return new EmissionModule( this ); } }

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
		/// <summary>
		/// Pause here stops only this system and leaves its children playing, unlike Unity, whose
		/// Pause() pauses the children too by default.
		/// </summary>
		public void Pause() { m_playing = false; }

		public partial struct EmissionModule
		{
			readonly ParticleSystem m_system;
			internal EmissionModule( ParticleSystem system ) { m_system = system; }
			public bool enabled { get { return m_system.m_emissionEnabled; } set { m_system.m_emissionEnabled = value; } }
			public void SetBursts( Burst[] bursts ) { m_system.m_bursts = (Burst[])bursts.Clone(); }
			public int GetBursts( Burst[] bursts ) { int n = Math.Min( bursts.Length, m_system.m_bursts.Length ); Array.Copy( m_system.m_bursts, bursts, n ); return n; }
		}

		public partial struct Burst
		{
			public short minCount { get; set; }
			public short maxCount { get; set; }
		}
	}
}
