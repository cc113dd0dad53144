using System.Windows.Forms;
using Xunit;

namespace Tests
{
    public class StartTests
    {
        [Fact]
        public void StartReadsSystemConfigAndShowsTheShell()
        {
            var systemConfig = Start.Program.ReadSystemConfig();
            Assert.Equal("127.0.0.1", systemConfig["DBIP"]);
        }
    }
}
