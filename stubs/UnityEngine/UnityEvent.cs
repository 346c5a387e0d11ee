// Stand-in for the engine's serialized events (not the engine itself): persistent calls (a target
// object and a method name) as a data file writes them.
using System;
using System.Collections.Generic;

namespace UnityEngine.Events
{
	public enum PersistentListenerMode { EventDefined, Object, Int, Float, String, Bool }

	/// <summary>A call the editor wires: a target, a method and the argument of its mode.</summary>
	[Serializable]
	public class PersistentCall
	{
		public Object m_target;
		public string m_methodName;
		public PersistentListenerMode m_mode;
		public Object m_objectArgument;
		public int m_intArgument;
		public float m_floatArgument;
		public string m_stringArgument;
		public bool m_boolArgument;

		internal object Argument( object eventArgument )
		{
			switch ( m_mode )
			{
				case PersistentListenerMode.Object: return m_objectArgument;
				case PersistentListenerMode.Int: return m_intArgument;
				case PersistentListenerMode.Float: return m_floatArgument;
				case PersistentListenerMode.String: return m_stringArgument;
				case PersistentListenerMode.Bool: return m_boolArgument;
				default: return eventArgument;
			}
		}
	}

	[Serializable]
	public abstract class UnityEventBase
	{
		public List<PersistentCall> m_persistentCalls = new List<PersistentCall>();

		protected void InvokePersistent( object arg )
		{
			foreach ( PersistentCall call in m_persistentCalls.ToArray() )
			{
				if ( call.m_target == null ) continue;
				if ( call.m_target is GameObject go ) go.SendMessage( call.m_methodName, call.Argument( arg ) );
				else EngineLoop.SendNow( call.m_target, call.m_methodName, call.Argument( arg ) );
			}
		}
	}

	[Serializable]
	public class UnityEvent : UnityEventBase
	{
		public void Invoke()
		{
			InvokePersistent( null );
		}
	}

	[Serializable]
	public class UnityEvent<T0> : UnityEventBase
	{
		public void Invoke( T0 arg0 )
		{
			InvokePersistent( arg0 );
		}
	}
}
