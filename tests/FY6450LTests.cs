/*
 * Tests the FY6450L card through FY6450LIOAdapter's static calls, in the order they must be made:
 * open the device, switch and read channels, then close it. The test expects that once the device
 * is closed, switching is refused.
 */
using WELLAVIO.EAP.Utility.SerialHelper;
using Xunit;

public class FY6450LTests
{
    [Fact]
    public void OutputsSwitchAndReadBackThroughTheCard()
    {
        Assert.True(FY6450LIOAdapter.OpenDevice());
        Assert.True(FY6450LIOAdapter.IsOpen);

        Assert.True(FY6450LIOAdapter.OpenIOCH(2));
        Assert.Equal(FY6450LIOStatus.ON, FY6450LIOAdapter.CheckIOCHStatus(2));
        Assert.Equal(FY6450LIOStatus.OFF, FY6450LIOAdapter.CheckIOCHStatus(1));
        Assert.True(FY6450LIOAdapter.PluseIOCH(1, 50));
        Assert.Equal(FY6450LIOStatus.OFF, FY6450LIOAdapter.CheckIOCHStatus(1));

        // Channel 4 and channel -1 are expected to fall outside the card's channels, so switching
        // gives false and reading gives Unknown.
        Assert.False(FY6450LIOAdapter.OpenIOCH(4));
        Assert.Equal(FY6450LIOStatus.Unknown, FY6450LIOAdapter.CheckIOCHStatus(-1));

        Assert.True(FY6450LIOAdapter.CloseDevice());
        Assert.False(FY6450LIOAdapter.IsOpen);
        Assert.False(FY6450LIOAdapter.OpenIOCH(2));
    }
}
