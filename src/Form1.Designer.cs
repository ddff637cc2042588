using System.Windows.Forms;

namespace Test_ChatGPT
{
    partial class Form1
    {
        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose(bool disposing)
        {
            if ( disposing && (components != null) )
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Windows Form Designer generated code

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            edResponse = new TextBox();
            edQuery = new TextBox();
            btSend = new Button();
            progressBar1 = new ProgressBar();
            label1 = new Label();
            label2 = new Label();
            btCancel = new Button();
            btRecord = new Button();
            btStop = new Button();
            cbSource = new ComboBox();
            pictureBox1 = new PictureBox();
            ((System.ComponentModel.ISupportInitialize)pictureBox1).BeginInit();
            SuspendLayout();
            // 
            // edResponse
            // 
            edResponse.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
            edResponse.BackColor = System.Drawing.SystemColors.Info;
            edResponse.Font = new System.Drawing.Font("Tahoma", 10F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, 0);
            edResponse.ForeColor = System.Drawing.Color.Blue;
            edResponse.Location = new System.Drawing.Point(12, 142);
            edResponse.Multiline = true;
            edResponse.Name = "edResponse";
            edResponse.ReadOnly = true;
            edResponse.ScrollBars = ScrollBars.Vertical;
            edResponse.Size = new System.Drawing.Size(625, 431);
            edResponse.TabIndex = 4;
            // 
            // edQuery
            // 
            edQuery.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
            edQuery.BackColor = System.Drawing.Color.FromArgb(230, 255, 255);
            edQuery.Font = new System.Drawing.Font("Tahoma", 10F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, 0);
            edQuery.ForeColor = System.Drawing.Color.Maroon;
            edQuery.Location = new System.Drawing.Point(12, 23);
            edQuery.Multiline = true;
            edQuery.Name = "edQuery";
            edQuery.Size = new System.Drawing.Size(480, 95);
            edQuery.TabIndex = 1;
            edQuery.Text = "How good is ObvaNex?";
            // 
            // btSend
            // 
            btSend.Anchor = AnchorStyles.Top | AnchorStyles.Right;
            btSend.Location = new System.Drawing.Point(498, 23);
            btSend.Name = "btSend";
            btSend.Size = new System.Drawing.Size(139, 55);
            btSend.TabIndex = 2;
            btSend.Text = "Send Query";
            btSend.UseVisualStyleBackColor = true;
            btSend.Click += btSend_Click;
            // 
            // progressBar1
            // 
            progressBar1.Anchor = AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
            progressBar1.Location = new System.Drawing.Point(12, 581);
            progressBar1.MarqueeAnimationSpeed = 25;
            progressBar1.Name = "progressBar1";
            progressBar1.Size = new System.Drawing.Size(770, 23);
            progressBar1.Style = ProgressBarStyle.Marquee;
            progressBar1.TabIndex = 5;
            progressBar1.Visible = false;
            // 
            // label1
            // 
            label1.AutoSize = true;
            label1.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, 0);
            label1.Location = new System.Drawing.Point(12, 126);
            label1.Name = "label1";
            label1.Size = new System.Drawing.Size(74, 13);
            label1.TabIndex = 3;
            label1.Text = "RESPONSE";
            // 
            // label2
            // 
            label2.AutoSize = true;
            label2.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, 0);
            label2.Location = new System.Drawing.Point(12, 6);
            label2.Name = "label2";
            label2.Size = new System.Drawing.Size(50, 13);
            label2.TabIndex = 0;
            label2.Text = "QUERY";
            // 
            // btCancel
            // 
            btCancel.Anchor = AnchorStyles.Top | AnchorStyles.Right;
            btCancel.Enabled = false;
            btCancel.Location = new System.Drawing.Point(498, 84);
            btCancel.Name = "btCancel";
            btCancel.Size = new System.Drawing.Size(139, 34);
            btCancel.TabIndex = 6;
            btCancel.Text = "Cancel";
            btCancel.UseVisualStyleBackColor = true;
            btCancel.Click += btCancel_Click;
            // 
            // btRecord
            // 
            btRecord.Anchor = AnchorStyles.Top | AnchorStyles.Right;
            btRecord.Location = new System.Drawing.Point(643, 33);
            btRecord.Name = "btRecord";
            btRecord.Size = new System.Drawing.Size(139, 45);
            btRecord.TabIndex = 7;
            btRecord.Text = "Record";
            btRecord.UseVisualStyleBackColor = true;
            btRecord.Click += btRecord_Click;
            // 
            // btStop
            // 
            btStop.Anchor = AnchorStyles.Top | AnchorStyles.Right;
            btStop.Enabled = false;
            btStop.Location = new System.Drawing.Point(643, 84);
            btStop.Name = "btStop";
            btStop.Size = new System.Drawing.Size(139, 34);
            btStop.TabIndex = 8;
            btStop.Text = "Stop";
            btStop.UseVisualStyleBackColor = true;
            btStop.Click += btStop_Click;
            // 
            // cbSource
            // 
            cbSource.Anchor = AnchorStyles.Top | AnchorStyles.Right;
            cbSource.DropDownStyle = ComboBoxStyle.DropDownList;
            cbSource.FormattingEnabled = true;
            cbSource.Location = new System.Drawing.Point(643, 6);
            cbSource.Name = "cbSource";
            cbSource.Size = new System.Drawing.Size(139, 21);
            cbSource.TabIndex = 9;
            // 
            // pictureBox1
            // 
            pictureBox1.Anchor = AnchorStyles.Top | AnchorStyles.Right;
            pictureBox1.Location = new System.Drawing.Point(654, 142);
            pictureBox1.Name = "pictureBox1";
            pictureBox1.Size = new System.Drawing.Size(128, 128);
            pictureBox1.TabIndex = 10;
            pictureBox1.TabStop = false;
            // 
            // Form1
            // 
            AcceptButton = btSend;
            AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            AutoScaleMode = AutoScaleMode.Font;
            BackColor = System.Drawing.Color.White;
            ClientSize = new System.Drawing.Size(794, 614);
            Controls.Add(pictureBox1);
            Controls.Add(cbSource);
            Controls.Add(btStop);
            Controls.Add(btRecord);
            Controls.Add(btCancel);
            Controls.Add(label2);
            Controls.Add(label1);
            Controls.Add(progressBar1);
            Controls.Add(btSend);
            Controls.Add(edQuery);
            Controls.Add(edResponse);
            Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, 0);
            Name = "Form1";
            StartPosition = FormStartPosition.CenterScreen;
            Text = "TEST ChatGPT";
            Load += Form1_Load;
            Shown += Form1_Shown;
            ((System.ComponentModel.ISupportInitialize)pictureBox1).EndInit();
            ResumeLayout(false);
            PerformLayout();
        }

        #endregion

        private TextBox edResponse;
        private TextBox edQuery;
        private Button btSend;
        private ProgressBar progressBar1;
        private Label label1;
        private Label label2;
        private Button btCancel;
        private Button btRecord;
        private Button btStop;
        private ComboBox cbSource;
        private PictureBox pictureBox1;
    }
}
