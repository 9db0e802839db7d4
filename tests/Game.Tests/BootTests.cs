using Discord;
using UnityEngine;
using Xunit;

public class BootTests
{
	[Fact]
	public void BootCreatesTheSystemsAndStartsTheGameFlow()
	{
		GameFixture.Boot();
		Assert.True(Singleton<InputSystem>.Exists);
		Assert.True(Singleton<ScreenOverlayManager>.Exists);
		Assert.True(Singleton<GameDefinition>.Exists);
		Assert.True(Singleton<FontLocaliser>.Exists);
		Assert.NotNull(GameFlow.Instance);
	}
}
