/*
 * Lets the user pick a date and time later than now; Ok stores it in date and closes the form,
 * otherwise it shows an error.
 */
using System;
using System.Windows.Forms;

namespace ZalvaVia.JobManager
{
	public partial class DateForm : Form
	{
		/// <summary>
		/// Stays MinValue unless Ok accepted a value later than the current time.
		/// </summary>
		public DateTime date = DateTime.MinValue;
		public DateForm(string name)
		{
			InitializeComponent();
			Text = name;
			dateTimePicker_SetDate.Value = DateTime.Now;
		}

		private void button_SetDate_Click(object sender, EventArgs e)
		{
			// A value equal to now is rejected too.
			if (dateTimePicker_SetDate.Value.Subtract(DateTime.Now).TotalMilliseconds <= 0)
			{
				ZalvaVia.SupportUtils.MessageBoxHelper.PrepToCenterMessageBoxOnForm(this);
				MessageBox.Show("The time was set must be greater than current time.",
						  "Set date time",
						  MessageBoxButtons.OK,
						  MessageBoxIcon.Error);
				return;
			}
			date = dateTimePicker_SetDate.Value;
			Close();
		}
	}
}
