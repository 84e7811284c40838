namespace VeSamplerVb
{
	using System;
	using System.Diagnostics;
	using System.Windows.Forms;
	
	
	[global::Microsoft.VisualBasic.CompilerServices.DesignerGenerated()]
	public partial class OutboundIVRUI : System.Windows.Forms.UserControl
	{
		
		//UserControl overrides dispose to clean up the component list.
		[System.Diagnostics.DebuggerNonUserCode()]
		protected override void Dispose(bool disposing)
		{
			try
			{
				Lock -= OutboundIVRUI_Lock;
				Unlock -= OutboundIVRUI_Unlock;
				if ((disposing && components != null))
				{
					components.Dispose();
				}
			}
			finally
			{
				base.Dispose(disposing);
			}
		}
		
		//Required by the Windows Form Designer
		private System.ComponentModel.IContainer components;
		
		//NOTE: The following procedure is required by the Windows Form Designer
		//It can be modified using the Windows Form Designer.  
		//Do not modify it using the code editor.
		[System.Diagnostics.DebuggerStepThrough()]
		private void InitializeComponent()
		{
			this.components = new System.ComponentModel.Container();
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.richTextBox1 = new System.Windows.Forms.RichTextBox();
			this.label1 = new System.Windows.Forms.Label();
			this.label2 = new System.Windows.Forms.Label();
			this.openFileDialog1 = new System.Windows.Forms.OpenFileDialog();
			this.txtAnsweringMachine = new System.Windows.Forms.TextBox();
			this.txtLiveAnswer = new System.Windows.Forms.TextBox();
			this.txtPhone1 = new System.Windows.Forms.TextBox();
			this.label3 = new System.Windows.Forms.Label();
			this.txtPhone2 = new System.Windows.Forms.TextBox();
			this.txtPhone3 = new System.Windows.Forms.TextBox();
			this.butLiveAnswerSelect = new System.Windows.Forms.Button();
			this.butAnsweringMachineSelect = new System.Windows.Forms.Button();
			this.butAnsweringMachineRecord = new System.Windows.Forms.Button();
			this.butLiveAnswerRecord = new System.Windows.Forms.Button();
			this.butStartJob = new System.Windows.Forms.Button();
			this.label4 = new System.Windows.Forms.Label();
			this.txtCode = new System.Windows.Forms.TextBox();
			this.panel1 = new System.Windows.Forms.Panel();
			this.panel1.SuspendLayout();
			this.SuspendLayout();
			//
			//richTextBox1
			//
			this.richTextBox1.BorderStyle = System.Windows.Forms.BorderStyle.None;
			this.richTextBox1.Location = new System.Drawing.Point(3, 14);
			this.richTextBox1.Name = "richTextBox1";
			this.richTextBox1.ReadOnly = true;
			this.richTextBox1.Size = new System.Drawing.Size(716, 181);
			this.richTextBox1.TabIndex = 0;
			this.richTextBox1.Text = "";
			//
			//label1
			//
			this.label1.AutoSize = true;
			this.label1.Location = new System.Drawing.Point(3, 12);
			this.label1.Name = "label1";
			this.label1.Size = new System.Drawing.Size(164, 13);
			this.label1.TabIndex = 1;
			this.label1.Text = "Message to Play for Live Answer:";
			//
			//label2
			//
			this.label2.AutoSize = true;
			this.label2.Location = new System.Drawing.Point(3, 38);
			this.label2.Name = "label2";
			this.label2.Size = new System.Drawing.Size(199, 13);
			this.label2.TabIndex = 2;
			this.label2.Text = "Message to Play for Answering Machine:";
			//
			//openFileDialog1
			//
			this.openFileDialog1.FileName = "openFileDialog1";
			//
			//txtAnsweringMachine
			//
			this.txtAnsweringMachine.Location = new System.Drawing.Point(215, 35);
			this.txtAnsweringMachine.Name = "txtAnsweringMachine";
			this.txtAnsweringMachine.Size = new System.Drawing.Size(317, 20);
			this.txtAnsweringMachine.TabIndex = 3;
			this.txtAnsweringMachine.TextChanged += new System.EventHandler(this.txtAnsweringMachine_TextChanged);
			//
			//txtLiveAnswer
			//
			this.txtLiveAnswer.Location = new System.Drawing.Point(215, 9);
			this.txtLiveAnswer.Name = "txtLiveAnswer";
			this.txtLiveAnswer.Size = new System.Drawing.Size(317, 20);
			this.txtLiveAnswer.TabIndex = 4;
			this.txtLiveAnswer.TextChanged += new System.EventHandler(this.txtLiveAnswer_TextChanged);
			//
			//txtPhone1
			//
			this.txtPhone1.Location = new System.Drawing.Point(215, 73);
			this.txtPhone1.Name = "txtPhone1";
			this.txtPhone1.Size = new System.Drawing.Size(100, 20);
			this.txtPhone1.TabIndex = 5;
			this.txtPhone1.TextChanged += new System.EventHandler(this.txtPhone1_TextChanged);
			//
			//label3
			//
			this.label3.AutoSize = true;
			this.label3.Location = new System.Drawing.Point(3, 76);
			this.label3.Name = "label3";
			this.label3.Size = new System.Drawing.Size(126, 13);
			this.label3.TabIndex = 6;
			this.label3.Text = "Phone Number(s) to dial::";
			//
			//txtPhone2
			//
			this.txtPhone2.Location = new System.Drawing.Point(321, 73);
			this.txtPhone2.Name = "txtPhone2";
			this.txtPhone2.Size = new System.Drawing.Size(100, 20);
			this.txtPhone2.TabIndex = 7;
			this.txtPhone2.TextChanged += new System.EventHandler(this.txtPhone2_TextChanged);
			//
			//txtPhone3
			//
			this.txtPhone3.Location = new System.Drawing.Point(427, 73);
			this.txtPhone3.Name = "txtPhone3";
			this.txtPhone3.Size = new System.Drawing.Size(100, 20);
			this.txtPhone3.TabIndex = 8;
			this.txtPhone3.TextChanged += new System.EventHandler(this.txtPhone3_TextChanged);
			//
			//butLiveAnswerSelect
			//
			this.butLiveAnswerSelect.Location = new System.Drawing.Point(538, 7);
			this.butLiveAnswerSelect.Name = "butLiveAnswerSelect";
			this.butLiveAnswerSelect.Size = new System.Drawing.Size(75, 23);
			this.butLiveAnswerSelect.TabIndex = 9;
			this.butLiveAnswerSelect.Text = "Select...";
			this.butLiveAnswerSelect.UseVisualStyleBackColor = true;
			this.butLiveAnswerSelect.Click += new System.EventHandler(this.butLiveAnswerSelect_Click);
			//
			//butAnsweringMachineSelect
			//
			this.butAnsweringMachineSelect.Location = new System.Drawing.Point(538, 33);
			this.butAnsweringMachineSelect.Name = "butAnsweringMachineSelect";
			this.butAnsweringMachineSelect.Size = new System.Drawing.Size(75, 23);
			this.butAnsweringMachineSelect.TabIndex = 10;
			this.butAnsweringMachineSelect.Text = "Select...";
			this.butAnsweringMachineSelect.UseVisualStyleBackColor = true;
			this.butAnsweringMachineSelect.Click += new System.EventHandler(this.butAnsweringMachineSelect_Click);
			//
			//butAnsweringMachineRecord
			//
			this.butAnsweringMachineRecord.Location = new System.Drawing.Point(619, 33);
			this.butAnsweringMachineRecord.Name = "butAnsweringMachineRecord";
			this.butAnsweringMachineRecord.Size = new System.Drawing.Size(75, 23);
			this.butAnsweringMachineRecord.TabIndex = 12;
			this.butAnsweringMachineRecord.Text = "Record";
			this.butAnsweringMachineRecord.UseVisualStyleBackColor = true;
			this.butAnsweringMachineRecord.Click += new System.EventHandler(this.butAnsweringMachineRecord_Click);
			//
			//butLiveAnswerRecord
			//
			this.butLiveAnswerRecord.Location = new System.Drawing.Point(619, 7);
			this.butLiveAnswerRecord.Name = "butLiveAnswerRecord";
			this.butLiveAnswerRecord.Size = new System.Drawing.Size(75, 23);
			this.butLiveAnswerRecord.TabIndex = 11;
			this.butLiveAnswerRecord.Text = "Record";
			this.butLiveAnswerRecord.UseVisualStyleBackColor = true;
			this.butLiveAnswerRecord.Click += new System.EventHandler(this.butLiveAnswerRecord_Click);
			//
			//butStartJob
			//
			this.butStartJob.Location = new System.Drawing.Point(538, 71);
			this.butStartJob.Name = "butStartJob";
			this.butStartJob.Size = new System.Drawing.Size(75, 23);
			this.butStartJob.TabIndex = 13;
			this.butStartJob.Text = "Start Job";
			this.butStartJob.UseVisualStyleBackColor = true;
			this.butStartJob.Click += new System.EventHandler(this.butStartJob_Click);
			//
			//label4
			//
			this.label4.AutoSize = true;
			this.label4.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25f, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, (byte)(0));
			this.label4.Location = new System.Drawing.Point(3, 304);
			this.label4.Name = "label4";
			this.label4.Size = new System.Drawing.Size(144, 13);
			this.label4.TabIndex = 15;
			this.label4.Text = "The Code for this script:";
			//
			//txtCode
			//
			this.txtCode.BackColor = System.Drawing.SystemColors.Window;
			this.txtCode.ForeColor = System.Drawing.SystemColors.Highlight;
			this.txtCode.Location = new System.Drawing.Point(3, 320);
			this.txtCode.Multiline = true;
			this.txtCode.Name = "txtCode";
			this.txtCode.ReadOnly = true;
			this.txtCode.ScrollBars = System.Windows.Forms.ScrollBars.Both;
			this.txtCode.Size = new System.Drawing.Size(706, 230);
			this.txtCode.TabIndex = 14;
			//
			//panel1
			//
			this.panel1.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
			this.panel1.Controls.Add(this.label1);
			this.panel1.Controls.Add(this.label2);
			this.panel1.Controls.Add(this.txtAnsweringMachine);
			this.panel1.Controls.Add(this.butStartJob);
			this.panel1.Controls.Add(this.txtLiveAnswer);
			this.panel1.Controls.Add(this.butAnsweringMachineRecord);
			this.panel1.Controls.Add(this.txtPhone1);
			this.panel1.Controls.Add(this.butLiveAnswerRecord);
			this.panel1.Controls.Add(this.label3);
			this.panel1.Controls.Add(this.butAnsweringMachineSelect);
			this.panel1.Controls.Add(this.txtPhone2);
			this.panel1.Controls.Add(this.butLiveAnswerSelect);
			this.panel1.Controls.Add(this.txtPhone3);
			this.panel1.Location = new System.Drawing.Point(3, 201);
			this.panel1.Name = "panel1";
			this.panel1.Size = new System.Drawing.Size(716, 100);
			this.panel1.TabIndex = 16;
			//
			//OutboundIVRUI
			//
			this.AutoScaleDimensions = new System.Drawing.SizeF(6.0f, 13.0f);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.AutoScroll = true;
			this.Controls.Add(this.panel1);
			this.Controls.Add(this.label4);
			this.Controls.Add(this.txtCode);
			this.Controls.Add(this.richTextBox1);
			this.Name = "OutboundIVRUI";
			this.Size = new System.Drawing.Size(722, 555);
			this.panel1.ResumeLayout(false);
			this.panel1.PerformLayout();
			this.ResumeLayout(false);
			this.PerformLayout();
		}

		private System.Windows.Forms.RichTextBox richTextBox1;
		private System.Windows.Forms.Label label1;
		private System.Windows.Forms.Label label2;
		private System.Windows.Forms.OpenFileDialog openFileDialog1;
		private System.Windows.Forms.TextBox txtAnsweringMachine;
		private System.Windows.Forms.TextBox txtLiveAnswer;
		private System.Windows.Forms.TextBox txtPhone1;
		private System.Windows.Forms.Label label3;
		private System.Windows.Forms.TextBox txtPhone2;
		private System.Windows.Forms.TextBox txtPhone3;
		private System.Windows.Forms.Button butLiveAnswerSelect;
		private System.Windows.Forms.Button butAnsweringMachineSelect;
		private System.Windows.Forms.Button butAnsweringMachineRecord;
		private System.Windows.Forms.Button butLiveAnswerRecord;
		private System.Windows.Forms.Button butStartJob;
		private System.Windows.Forms.Label label4;
		private System.Windows.Forms.TextBox txtCode;
		private System.Windows.Forms.Panel panel1;
	}
}
