// Stand-in for the engine's script component (not the engine itself): coroutines and Invoke.
using System;
using System.Collections;

namespace UnityEngine
{
	public partial class MonoBehaviour : Behaviour
	{
		internal bool m_awoken;
		internal bool m_started;
		internal bool m_onEnableCalled;

		public Coroutine StartCoroutine( IEnumerator routine ) { return EngineLoop.StartCoroutine( this, routine, null ); }
		public void StopCoroutine( IEnumerator routine ) { EngineLoop.StopCoroutines( this, c => c.m_root == routine ); }
		public void StopCoroutine( string methodName ) { EngineLoop.StopCoroutines( this, c => c.m_methodName == methodName ); }
		public void StopAllCoroutines() { EngineLoop.StopCoroutines( this, c => true ); }

		public void Invoke( string methodName, float time ) { EngineLoop.AddInvoke( this, methodName, time, -1f ); }
		public void CancelInvoke( string methodName ) { EngineLoop.CancelInvoke( this, methodName ); }

		public static void print( object message ) { Debug.Log( message ); }
	}

	public class YieldInstruction { }

	public sealed class Coroutine : YieldInstruction
	{
		internal MonoBehaviour m_owner;
		internal IEnumerator m_root;
		internal string m_methodName;
		internal readonly System.Collections.Generic.Stack<IEnumerator> m_stack = new System.Collections.Generic.Stack<IEnumerator>();
		internal object m_waitingOn;
		internal float m_resumeAt;
		internal bool m_done;
	}

	public sealed class WaitForSeconds : YieldInstruction
	{
		internal readonly float m_seconds;
		public WaitForSeconds( float seconds ) { m_seconds = seconds; }
	}

	public sealed class WaitForEndOfFrame : YieldInstruction { }
	public sealed class WaitForFixedUpdate : YieldInstruction { }

	public abstract class CustomYieldInstruction : IEnumerator
	{
		public abstract bool keepWaiting { get; }
		public object Current { get { return null; } }
		public bool MoveNext() { return keepWaiting; }
		public virtual void Reset() { }
	}

	public sealed class WaitForSecondsRealtime : CustomYieldInstruction
	{
		readonly float m_until;
		public WaitForSecondsRealtime( float time ) { m_until = Time.realtimeSinceStartup + time; }
		public override bool keepWaiting { get { return Time.realtimeSinceStartup < m_until; } }
	}

	public sealed class WaitWhile : CustomYieldInstruction
	{
		readonly Func<bool> m_predicate;
		public WaitWhile( Func<bool> predicate ) { m_predicate = predicate; }
		public override bool keepWaiting { get { return m_predicate(); } }
	}

	public sealed class WaitUntil : CustomYieldInstruction
	{
		readonly Func<bool> m_predicate;
		public WaitUntil( Func<bool> predicate ) { m_predicate = predicate; }
		public override bool keepWaiting { get { return !m_predicate(); } }
	}

	public class AsyncOperation : YieldInstruction
	{
		internal bool m_isDone;
		internal float m_progress;
		public bool isDone { get { return m_isDone; } }
		public float progress { get { return m_progress; } }
		/// <summary>
		/// Stored but never read here; in Unity, setting it to false holds a scene load at progress
		/// 0.9 until it is set back.
		/// </summary>
		public bool allowSceneActivation { get; set; } = true;
		public event Action<AsyncOperation> completed;
		internal void Complete() { m_isDone = true; m_progress = 1f; completed?.Invoke( this ); }
	}
}
