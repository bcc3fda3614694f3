namespace ZalvaVia.JobManager
{
	partial class DateForm
	{
		/// <summary>
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.IContainer components = null;

		/// <summary>
		/// 清理所有正在使用的资源。
		/// </summary>
		/// <param name="disposing">如果应释放托管资源，为 true；否则为 false。</param>
		protected override void Dispose(bool disposing)
		{
			if (disposing && (components != null))
			{
				components.Dispose();
			}
			base.Dispose(disposing);
		}

		#region Windows Form 设计器生成的代码

		/// <summary>
		/// 设计器支持所需的方法 - 不要
		/// 使用代码编辑器修改此方法的内容。
		/// </summary>
		private void InitializeComponent()
		{
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(DateForm));
			this.dateTimePicker_SetDate = new System.Windows.Forms.DateTimePicker();
			this.button_SetDate = new System.Windows.Forms.Button();
			this.SuspendLayout();
			// 
			// dateTimePicker_SetDate
			// 
			this.dateTimePicker_SetDate.CustomFormat = "yyyy-MM-ddTHH:mm:ss";
			this.dateTimePicker_SetDate.Format = System.Windows.Forms.DateTimePickerFormat.Custom;
			this.dateTimePicker_SetDate.Location = new System.Drawing.Point(27, 28);
			this.dateTimePicker_SetDate.Name = "dateTimePicker_SetDate";
			this.dateTimePicker_SetDate.Size = new System.Drawing.Size(169, 20);
			this.dateTimePicker_SetDate.TabIndex = 0;
			// 
			// button_SetDate
			// 
			this.button_SetDate.Location = new System.Drawing.Point(121, 65);
			this.button_SetDate.Name = "button_SetDate";
			this.button_SetDate.Size = new System.Drawing.Size(75, 23);
			this.button_SetDate.TabIndex = 1;
			this.button_SetDate.Text = "Ok";
			this.button_SetDate.UseVisualStyleBackColor = true;
			this.button_SetDate.Click += new System.EventHandler(this.button_SetDate_Click);
			// 
			// DateForm
			// 
			this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.ClientSize = new System.Drawing.Size(250, 109);
			this.Controls.Add(this.button_SetDate);
			this.Controls.Add(this.dateTimePicker_SetDate);
			this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
			this.Name = "DateForm";
			this.Text = "DateForm";
			this.ResumeLayout(false);
		}
		#endregion

		private System.Windows.Forms.DateTimePicker dateTimePicker_SetDate;
		private System.Windows.Forms.Button button_SetDate;
	}
}
