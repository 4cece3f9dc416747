/*
 * Tests the window helpers on their own: the Modifiers control's mapping between check boxes and
 * key flags, DisplayPowerState's DisplayOn value and change events, and Standby's translation of
 * power broadcasts into PowerStateNotification values, each driven by delivering messages
 * directly.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using Xunit;
using zaltania.SageTVLauncher;
using zaltania.StandbyHelper;

namespace StandbyHelper.Tests
{
    public class WindowTests : App
    {
        [Fact]
        public void Modifiers_ModifiedBy_sets_the_boxes_and_reads_them_back()
        {
            Modifiers modifiers = new Modifiers();
            // Check boxes are found by control name in the Modifiers control's collection.
            Func<string, CheckBox> box = name => (CheckBox)modifiers.Controls[name];

            modifiers.ModifiedBy = KeyModifier.Control | KeyModifier.Windows;
            // Control and Windows check only the first and last boxes.
            Assert.Equal(new[] { true, false, false, true }, new[] { "chkCtrl", "chkShift", "chkAlt", "chkWin" }.Select(n => box(n).Checked));

            box("chkCtrl").Checked = false;
            box("chkShift").Checked = true;
            box("chkAlt").Checked = true;
            // The value is read back from the boxes, not from the flags set earlier.
            Assert.Equal(KeyModifier.Shift | KeyModifier.Alt | KeyModifier.Windows, modifiers.ModifiedBy);
        }

        [Fact]
        public void DisplayPowerState_follows_only_the_monitor_power_setting()
        {
            using (DisplayPowerState display = new DisplayPowerState())
            {
                int changes = 0;
                display.DisplayChange += (sender, e) => changes++;

                // A power setting broadcast under another GUID, even with value 0, leaves
                // DisplayOn true and raises no DisplayChange, which the count of two below depends
                // on.
                DisplayPower(display, 0, "5D3E9A59-E9D5-4B00-A6BD-FF34FF516548");
                Assert.True(display.DisplayOn);
                DisplayPower(display, 0);
                Assert.False(display.DisplayOn);
                DisplayPower(display, 1);
                Assert.True(display.DisplayOn);
                Assert.Equal(2, changes);
            }
        }

        [Fact]
        public void Standby_maps_the_suspend_and_resume_broadcasts()
        {
            List<PowerStateNotification> states = new List<PowerStateNotification>();
            using (Standby standby = new Standby((sender, e) => states.Add(e.State)))
            {
                // Four codes give three states, and the 0x0112 message with the same parameter
                // adds none.
                foreach (int code in new[] { 4, 7, 0x12, 0xA })
                    Deliver(standby, WM_POWERBROADCAST, code);
                Deliver(standby, 0x0112, 4);
            }

            // The callback records states in order; Standby is disposed before the assertion.
            Assert.Equal("EnterStandby Resume ResumeAutomatic", string.Join(" ", states));
        }
    }
}
