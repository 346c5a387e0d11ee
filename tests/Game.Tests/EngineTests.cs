using UnityEngine;
using Xunit;

[Collection( "engine" )]
public class EngineTests
{
	[Fact]
	public void FrameLoopAdvancesTime()
	{
		EngineLoop.Reset();
		EngineLoop.Step();
		Assert.Equal( 1, Time.frameCount );
	}
}
