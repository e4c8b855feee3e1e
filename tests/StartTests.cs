using Xunit;

// The start: both scenes as host/ builds them, stepped, with every lookup of Awake and Start found.
public class StartTests
{
	[Fact]
	public void FirstStartShowsLoginAndBothScenesRunClean()
	{
		Harness.Boot();
		Assert.True(Harness.Shows("LoginPanel"), Harness.Screen);
		Harness.NoExceptions();

		Harness.Register(Harness.UniqueName("start"));
		Harness.Run("call ComputerGameUI play");
		Harness.Until(() => UnityEngine.Object.FindObjectOfType<LudoBoard>() != null);
		Harness.Frames(30);
		Assert.StartsWith("scene: game", Harness.Screen);
		Assert.Contains("pawn team 0 #0", Harness.Screen);
		Harness.NoExceptions();
	}
}
