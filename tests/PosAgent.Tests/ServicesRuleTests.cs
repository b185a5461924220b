using PosAgent.Services.Setting;
using Xunit;

namespace PosAgent.Tests;

public class ServicesRuleTests
{
    [Theory]
    [InlineData("15분", 15)] // as SettingPage stores it
    [InlineData("20m", 20)]  // as PickupMinuteSetting formats it
    [InlineData("3m", 5)]
    [InlineData("45m", 30)]
    [InlineData("", 5)]
    [InlineData(null, 5)]
    [InlineData("abc", 5)]
    public void PickupMinutesReadEitherStoredFormAndStayWithin5To30(string stored, int minutes)
    {
        Assert.Equal(minutes, PickupMinuteSetting.Parse(stored));
        Assert.Equal($"{minutes}m", PickupMinuteSetting.Normalize(stored));
    }
}
