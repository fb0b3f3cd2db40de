using Xunit;

public class StartTests
{
    [Fact]
    public void MenuAndIntroHandOverControl()
    {
        using var play = new Play(throughMenu: false);
        Assert.Contains("Начать", play.Screen());
        play.Do("wait 0.5", "press Enter", "wait 2", "press Space", "wait 4");
        Assert.Contains("Нажмите, чтобы продолжить", play.Screen());
        play.Do("press Enter", "wait 2", "hold W 0.5");
        Assert.True(Play.PlayerPosition.z > 1f);
    }
}
