/*
 * Generates the hardware id twice, once by default and once for DeviceType.System, and expects the
 * same uppercase GUID-shaped string from both calls.
 */
using AltaLia.HardwareId;
using Xunit;

namespace AltaLia.EReceipt.Tests.Libraries;

public class HardwareIdTests
{
    [Fact]
    public void HardwareIdOfThisMachineIsStable()
    {
        var first = new HardwareIdGenerator().GetHardwareId();
        var second = new HardwareIdGenerator().GetHardwareId(DeviceType.System);

        Assert.Matches("^[0-9A-F]{8}-[0-9A-F]{4}-[0-9A-F]{4}-[0-9A-F]{4}-[0-9A-F]{12}$", first);
        Assert.Equal(first, second);
    }
}
