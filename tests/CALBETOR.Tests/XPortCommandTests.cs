using CALBETOR.DeviceCommunicationLibrary.XPort;
using Xunit;

namespace CALBETOR.Tests
{
    /// <summary>
    /// XPort command bytes parsed as the simulated unit and XPortServer parse them.
    /// </summary>
    public class XPortCommandTests
    {
        [Fact]
        public void UnknownCommandByteIsRejected()
        {
            Assert.Throws<XPortException>(() => CommandProcessor.BuildCommandFromBytes(new byte[] { 0, 0, 0, 0x42 }, 0));
        }
    }
}
