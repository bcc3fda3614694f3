using System.Windows.Forms;
using ZalvaVia.SupportUtils;

namespace ZalvaVia.Tasks
{
    /// <summary>
    /// A list view whose cells can hold child controls, such as a progress bar.
    /// </summary>
    public class ListViewEx : DoubleBufferedListView
    {
        /// <summary>
        /// The child control that lies in the cell, or null.
        /// </summary>
        public Control GetEmbeddedControl(int col, int row)
        {
            if (row >= Items.Count || col >= Items[row].SubItems.Count)
            {
                return null;
            }
            foreach (Control control in Controls)
            {
                if (Items[row].SubItems[col].Bounds.Contains(control.Location))
                {
                    return control;
                }
            }
            return null;
        }

        public void RemoveEmbeddedControl(Control control)
        {
            if (control != null)
            {
                Controls.Remove(control);
                control.Dispose();
            }
        }
    }
}
