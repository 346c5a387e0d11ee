using UnityEngine;
using Xunit;

public class StartTests : GameTest
{
	[Fact]
	public void LoadingPrefabIsThere()
	{
		Assert.NotNull( Resources.Load<GameObject>( "loading" ) );
	}
}
