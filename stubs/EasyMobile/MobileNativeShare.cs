// Stand-in for the EasyMobile native share plug-in (not the real one): sharing is not rebuilt.
// It returns the path the screenshot would be saved at, sends nothing, and records the last share
// for tests.
using System.IO;
using UnityEngine;

namespace EasyMobile
{
	public static class MobileNativeShare
	{
		static MobileNativeShare()
		{
			EngineLoop.Resetting += () => { LastSharePath = null; LastShareMessage = null; };
		}

		/// <summary>The stand-in's record of the last share (not part of the real API).</summary>
		public static string LastSharePath { get; private set; }
		public static string LastShareMessage { get; private set; }

		public static string ShareScreenshot( int startX, int startY, int width, int height, string filename, string message )
		{
			LastSharePath = Path.Combine( Application.persistentDataPath, filename + ".png" );
			LastShareMessage = message;
			return LastSharePath;
		}
	}
}
