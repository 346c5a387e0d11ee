using System;
using UnityEngine;

static class Program
{
	static int Main( string[] args )
	{
		Debug.Log( "host: nothing to start yet" );
		return 0;
	}
}
