using WinSightCs.Models;

namespace WinSightCs.Tests;

public class MachineInfoTests
{
    [Fact]
    public void KeysAreMaskedToTheirLastFiveCharacters_AndUnavailableStays()
    {
        var info = new MachineInfo { ProductKey = "7QB3P-NXKR2-HYT46-9DMGC-JW8VF" };

        Assert.Equal("*****-*****-*****-*****-JW8VF", info.ProductKeyMasked);
        // OemKey is never set here.
        Assert.Equal("Unavailable", info.OemKeyMasked);
    }

    [Theory]
    [InlineData("00:1A:2B:3C:4D:5E", "00:1A:2B-**-**-**")]
    [InlineData("00:1A", "Unavailable")]
    public void MacMasked_KeepsTheFirstEightCharacters(string mac, string expected)
    {
        Assert.Equal(expected, new MachineInfo { MacAddress = mac }.MacMasked);
    }
}
