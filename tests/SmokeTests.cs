using System.IO;
using Xunit;
using ZalvaVia.GlobalObjects;

namespace ZalvaVia.Tests
{
    [Collection("Program")]
    public class SmokeTests
    {
        readonly ProgramFixture program;
        public SmokeTests(ProgramFixture program) { this.program = program; }

        [Fact]
        public void Loads()
        {
            Assert.True(Directory.Exists(GlobalConfig.CloudRootFolder));
        }
    }
}
