using UnityEngine;
using Xunit;

public class MenuTests : GameTest
{
    [Fact]
    public void LaunchShowsTheMainMenuAloneWithTheSavedSettings()
    {
        Assert.True(Shown<StartPanel>());
        Assert.False(Shown<LevelSelectPanel>());
        Assert.False(Shown<GamePanel>());
        Assert.False(Shown<PausePanel>());
        Assert.Equal(Textures.MenuOnText, Element<UnityEngine.UI.Image>(UI.instance.GetPanel<StartPanel>(), "B_SOUND").sprite);
    }
}
