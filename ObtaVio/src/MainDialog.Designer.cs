namespace ObtaVio
{
   partial class MainDialog
   {
      private System.ComponentModel.IContainer components = null;

      protected override void Dispose(bool disposing)
      {
         if (disposing && (components != null))
         {
            components.Dispose();
         }
         base.Dispose(disposing);
      }

      private void InitializeComponent()
      {
         System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(MainDialog));
         this.mData = new System.Windows.Forms.DataGridView();
         this.mButtonAddApplication = new System.Windows.Forms.Button();
         this.mButtonSaveClose = new System.Windows.Forms.Button();
         this.mButtonValidateInstalls = new System.Windows.Forms.Button();
         this.mButtonLocateKnownApps = new System.Windows.Forms.Button();
         this.linkLabel1 = new System.Windows.Forms.LinkLabel();
         ((System.ComponentModel.ISupportInitialize)(this.mData)).BeginInit();
         this.SuspendLayout();
         // 
         // mData
         // 
         this.mData.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom)
            | System.Windows.Forms.AnchorStyles.Left)
            | System.Windows.Forms.AnchorStyles.Right)));
         this.mData.AllowUserToAddRows = false;
         this.mData.AutoSizeColumnsMode = System.Windows.Forms.DataGridViewAutoSizeColumnsMode.Fill;
         this.mData.BackgroundColor = System.Drawing.Color.GhostWhite;
         this.mData.ColumnHeadersHeightSizeMode = System.Windows.Forms.DataGridViewColumnHeadersHeightSizeMode.AutoSize;
         this.mData.Location = new System.Drawing.Point(15, 50);
         this.mData.Name = "mData";
         this.mData.RowHeadersVisible = false;
         this.mData.Size = new System.Drawing.Size(798, 250);
         this.mData.TabIndex = 0;
         this.mData.CellValueChanged += new System.Windows.Forms.DataGridViewCellEventHandler(this.mData_CellValueChanged);
         this.mData.CellMouseEnter += new System.Windows.Forms.DataGridViewCellEventHandler(this.mData_CellMouseEnter);
         this.mData.CurrentCellDirtyStateChanged += new System.EventHandler(this.mData_CurrentCellDirtyStateChanged);
         this.mData.DataError += new System.Windows.Forms.DataGridViewDataErrorEventHandler(this.mData_DataError);
         this.mData.DataBindingComplete += new System.Windows.Forms.DataGridViewBindingCompleteEventHandler(this.mData_DataBindingComplete);
         this.mData.CellContentClick += new System.Windows.Forms.DataGridViewCellEventHandler(this.mData_CellClick);
         // 
         // mButtonAddApplication
         // 
         this.mButtonAddApplication.Location = new System.Drawing.Point(15, 12);
         this.mButtonAddApplication.Name = "mButtonAddApplication";
         this.mButtonAddApplication.Size = new System.Drawing.Size(143, 23);
         this.mButtonAddApplication.TabIndex = 1;
         this.mButtonAddApplication.Text = "Add Application";
         this.mButtonAddApplication.UseVisualStyleBackColor = true;
         this.mButtonAddApplication.Click += new System.EventHandler(this.mButtonAddApplication_Click);
         // 
         // mButtonSaveClose
         // 
         this.mButtonSaveClose.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
         this.mButtonSaveClose.Location = new System.Drawing.Point(710, 311);
         this.mButtonSaveClose.Name = "mButtonSaveClose";
         this.mButtonSaveClose.Size = new System.Drawing.Size(103, 23);
         this.mButtonSaveClose.TabIndex = 2;
         this.mButtonSaveClose.Text = "Save and Close";
         this.mButtonSaveClose.UseVisualStyleBackColor = true;
         this.mButtonSaveClose.Click += new System.EventHandler(this.mButtonSaveClose_Click);
         // 
         // mButtonValidateInstalls
         // 
         this.mButtonValidateInstalls.Location = new System.Drawing.Point(164, 12);
         this.mButtonValidateInstalls.Name = "mButtonValidateInstalls";
         this.mButtonValidateInstalls.Size = new System.Drawing.Size(143, 23);
         this.mButtonValidateInstalls.TabIndex = 3;
         this.mButtonValidateInstalls.Text = "Validate Installs";
         this.mButtonValidateInstalls.UseVisualStyleBackColor = true;
         this.mButtonValidateInstalls.Click += new System.EventHandler(this.mButtonValidateInstalls_Click);
         // 
         // mButtonLocateKnownApps
         // 
         this.mButtonLocateKnownApps.Location = new System.Drawing.Point(313, 12);
         this.mButtonLocateKnownApps.Name = "mButtonLocateKnownApps";
         this.mButtonLocateKnownApps.Size = new System.Drawing.Size(143, 23);
         this.mButtonLocateKnownApps.TabIndex = 4;
         this.mButtonLocateKnownApps.Text = "Locate Known Apps";
         this.mButtonLocateKnownApps.UseVisualStyleBackColor = true;
         this.mButtonLocateKnownApps.Click += new System.EventHandler(this.mButtonLocateKnownApps_Click);
         // 
         // linkLabel1
         // 
         this.linkLabel1.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
         this.linkLabel1.AutoSize = true;
         this.linkLabel1.Location = new System.Drawing.Point(12, 316);
         this.linkLabel1.Name = "linkLabel1";
         this.linkLabel1.Size = new System.Drawing.Size(339, 13);
         this.linkLabel1.TabIndex = 5;
         this.linkLabel1.TabStop = true;
         this.linkLabel1.Text = "Click for additional information on running your applications in stereo3D";
         this.linkLabel1.LinkClicked += new System.Windows.Forms.LinkLabelLinkClickedEventHandler(this.linkLabel1_LinkClicked);
         // 
         // MainDialog
         // 
         this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
         this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
         this.ClientSize = new System.Drawing.Size(822, 346);
         this.Controls.Add(this.linkLabel1);
         this.Controls.Add(this.mButtonLocateKnownApps);
         this.Controls.Add(this.mButtonValidateInstalls);
         this.Controls.Add(this.mButtonSaveClose);
         this.Controls.Add(this.mButtonAddApplication);
         this.Controls.Add(this.mData);
         this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
         this.MaximizeBox = false;
         this.MinimumSize = new System.Drawing.Size(500, 150);
         this.Name = "MainDialog";
         this.Text = "obtaVioStereo Enabler";
         ((System.ComponentModel.ISupportInitialize)(this.mData)).EndInit();
         this.ResumeLayout(false);
         this.PerformLayout();
      }

      private System.Windows.Forms.DataGridView mData;
      private System.Windows.Forms.Button mButtonAddApplication;
      private System.Windows.Forms.Button mButtonSaveClose;
      private System.Windows.Forms.Button mButtonValidateInstalls;
      private System.Windows.Forms.Button mButtonLocateKnownApps;
      private System.Windows.Forms.LinkLabel linkLabel1;
   }
}
