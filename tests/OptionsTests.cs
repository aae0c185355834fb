using UnityEngine;
using Xunit;

public class OptionsTests : EngineTest
{
    [Fact]
    public void EachKindOfOptionIsReadBackAfterAFreshLoad()
    {
        Assert.False(Options.lowQuality.HasValue);
        Assert.Equal(0.5f, (float)Options.musicVolume);

        Options.autoSkipCombat.Value = true;
        Options.musicVolume.Value = 0.25f;
        var count = new Options.IntParam("testCount", 3);
        count.Value = 7;
        var sign = new Options.StringParam("testSign");
        sign.Value = "Ranger";
        Options.Save();
        PlayerPrefs.Reload();

        Assert.True(Options.autoSkipCombat);
        Assert.Equal(0.25f, (float)Options.musicVolume);
        Assert.Equal(7, (int)count);
        Assert.Equal("Ranger", (string)sign);
        Assert.False(Options.disableAnimation);
        Assert.True(Options.autoSkipCombat.HasValue);
    }
}
