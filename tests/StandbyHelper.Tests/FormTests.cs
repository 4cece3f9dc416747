using System.Linq;
using System.Windows.Forms;
using Xunit;
using zaltania.StandbyHelper.App.Properties;

namespace StandbyHelper.Tests
{
    public class FormTests : App
    {
        private Control Find(string name)
        {
            return Form.Controls.Find(name, true).Single();
        }

        [Fact]
        public void Load_fills_the_tabs_from_the_saved_settings_and_the_tray_menu_holds_its_items()
        {
            Start(s =>
            {
                s.IdleMin = 12;
                s.MonitorSage = true;
                s.SageServer = "http://127.0.0.1:1";
                s.SpeakerCount = 6;
                s.ResetDisplayKey = (int)Keys.F9;
                s.ResetKeyModifier = 3;
            });

            Assert.Equal(4, ((TabControl)Find("tabControl1")).TabPages.Count);
            Assert.Equal("12", Find("txtIdleMin").Text);
            Assert.True(((CheckBox)Find("chkMonitorSage")).Checked);
            Assert.Equal("http://127.0.0.1:1", Find("txtSageServer").Text);
            Assert.Equal("FivePointOne", Find("cbSpeakerConfig").Text);
            Assert.Equal("F9", Find("cbResetDisplay").Text);
            Assert.Equal(zaltania.SageTVLauncher.KeyModifier.Control | zaltania.SageTVLauncher.KeyModifier.Shift, ((zaltania.SageTVLauncher.Modifiers)Find("modResetDisplay")).ModifiedBy);
            Assert.Equal(new[] { "Settings", "Disable For", "Close" }, Field<ContextMenuStrip>("contextMenuStrip1").Items.Cast<ToolStripItem>().Select(i => i.Text));
        }
    }
}
