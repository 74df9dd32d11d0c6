using System;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Dordevex;
using Rhino;
using Xunit;
using static TeltaVel.Tests.Host;

namespace TeltaVel.Tests
{
    public class JobTests
    {
        public JobTests()
        {
            LoadPlugIn();
        }

        [Fact]
        public void SettingsShowsWhatIsSavedAndSavesTheSupportId()
        {
            Start("S-1", "/tmp/library");
            string version = null, shownId = null, location = null;
            Run("DordevexSettings",
                f => { version = Text(f, "version"); shownId = Text(f, "support_id", "value"); location = Text(f, "lfxloc"); Type(f, "support_id", "S-2"); },
                f => Call(f, "save"));
            Assert.Equal(DordevexPlugin.Instance.Version, version);
            Assert.Equal("S-1", shownId);
            Assert.Equal("/tmp/library", location);
            Assert.Equal("S-2", DordevexPlugin.GetSupportID());
        }
    }
}
