using System.Drawing;
using System.Windows.Forms;

namespace zaltania.SageTVLauncher
{
    /// <summary>
    /// Four check boxes in a row, Ctrl, Shift, Alt and Win, that pick a hotkey's modifiers.
    /// </summary>
    public class Modifiers : UserControl
    {
        /// <summary>
        /// One box per modifier, in the order built below; each box's Tag holds its KeyModifier
        /// bit.
        /// </summary>
        private CheckBox[] _boxes;

        public Modifiers()
        {
            string[] names = { "Ctrl", "Shift", "Alt", "Win" };
            // Must stay in step with names: box i shows names[i] and carries bits[i].
            KeyModifier[] bits = { KeyModifier.Control, KeyModifier.Shift, KeyModifier.Alt, KeyModifier.Windows };

            _boxes = new CheckBox[names.Length];
            for (int i = 0; i < names.Length; i++)
            {
                CheckBox box = new CheckBox();
                box.Name = "chk" + names[i];
                box.Text = names[i];
                box.Tag = bits[i];
                // Boxes sit 67 px apart and are 62 wide: Ctrl at 0, Shift at 67, Alt at 134, Win
                // at 201, the last ending at 263 inside the 270-wide control.
                box.Location = new Point(i * 67, 0);
                box.Size = new Size(62, 18);
                _boxes[i] = box;
                Controls.Add(box);
            }

            Size = new Size(270, 18);
        }

        /// <summary>
        /// The OR of the checked boxes' modifiers.
        /// </summary>
        public KeyModifier ModifiedBy
        {
            get
            {
                KeyModifier modifiers = KeyModifier.None;
                foreach (CheckBox box in _boxes)
                {
                    if (box.Checked)
                        modifiers |= (KeyModifier)box.Tag;
                }

                return modifiers;
            }
            // Bits with no box are dropped, and a value with none of the four bits unchecks every
            // box.
            set
            {
                foreach (CheckBox box in _boxes)
                    box.Checked = (value & (KeyModifier)box.Tag) != 0;
            }
        }
    }
}
