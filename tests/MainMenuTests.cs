using Xunit;

public class MainMenuTests
{
	[Fact]
	public void StartShowsTheMenu()
	{
		using Session session = new Session();
		string screen = session.Screen();
		Assert.Contains("UI/MainMenuPanel/Play: button", screen);
	}
}
