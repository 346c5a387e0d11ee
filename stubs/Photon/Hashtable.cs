// Stand-in for the Photon client library's ExitGames.Client.Photon types (not the library itself):
// the property table, the transport choice, and the peer that reports the round trip time.
using System.Collections.Generic;
using UnityEngine;

namespace ExitGames.Client.Photon
{
	/// <summary>Keys and values of any type; a missing key reads as null.</summary>
	public class Hashtable : Dictionary<object, object>
	{
		public new object this[object key]
		{
			get { object value; return TryGetValue( key, out value ) ? value : null; }
			set { base[key] = value; }
		}
	}

	public enum ConnectionProtocol
	{
		Udp,
		Tcp,
	}
}

namespace ExitGames.Client.Photon.LoadBalancing
{
	public class LoadBalancingPeer
	{

		/// <summary>In-process, a request is answered on the next frame: one frame, in milliseconds.</summary>
		public int RoundTripTime { get { return (int)( EngineLoop.FrameTime * 1000f ); } }
	}
}
