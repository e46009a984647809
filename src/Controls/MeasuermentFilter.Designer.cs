namespace telmeren.Ikelo.Controls
{
    partial class MeasuermentFilter
    {
        private System.ComponentModel.IContainer components;
        private System.Windows.Forms.Panel panel1;
        private System.Windows.Forms.TextBox txtLastName;
        private System.Windows.Forms.Label label4;
        private System.Windows.Forms.TextBox txtAdres;
        private System.Windows.Forms.DateTimePicker dateMeasurementMax;
        private System.Windows.Forms.Label lblLastName;
        private System.Windows.Forms.DateTimePicker dateMeasurementMin;
        private System.Windows.Forms.Label lblAdres;
        private System.Windows.Forms.Label label3;
        private System.Windows.Forms.Label label1;
        private System.Windows.Forms.Label lblBirthDay;
        private CheckBox chkMale;
        private System.Windows.Forms.TextBox txtDateBirth;
        private System.Windows.Forms.ListView listView;
        private System.Windows.Forms.ColumnHeader colName;
        private System.Windows.Forms.ColumnHeader colAddress;
        private System.Windows.Forms.ColumnHeader colYearBirth;
        private System.Windows.Forms.ColumnHeader colDateMeas;
        private CheckBox chkFemale;
        private System.Windows.Forms.Label label5;
        private System.Windows.Forms.ColumnHeader colMF;

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Component Designer generated code
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(MeasuermentFilter));
            this.panel1 = new System.Windows.Forms.Panel();
            this.label5 = new System.Windows.Forms.Label();
            this.txtLastName = new System.Windows.Forms.TextBox();
            this.label4 = new System.Windows.Forms.Label();
            this.txtAdres = new System.Windows.Forms.TextBox();
            this.dateMeasurementMax = new System.Windows.Forms.DateTimePicker();
            this.lblLastName = new System.Windows.Forms.Label();
            this.dateMeasurementMin = new System.Windows.Forms.DateTimePicker();
            this.lblAdres = new System.Windows.Forms.Label();
            this.label3 = new System.Windows.Forms.Label();
            this.label1 = new System.Windows.Forms.Label();
            this.lblBirthDay = new System.Windows.Forms.Label();
            this.txtDateBirth = new System.Windows.Forms.TextBox();
            this.listView = new System.Windows.Forms.ListView();
            this.colName = new System.Windows.Forms.ColumnHeader();
            this.colAddress = new System.Windows.Forms.ColumnHeader();
            this.colYearBirth = new System.Windows.Forms.ColumnHeader();
            this.colMF = new System.Windows.Forms.ColumnHeader();
            this.colDateMeas = new System.Windows.Forms.ColumnHeader();
            this.chkFemale = new CheckBox();
            this.chkMale = new CheckBox();
            this.panel1.SuspendLayout();
            this.SuspendLayout();
            // 
            // panel1
            // 
            this.panel1.BackColor = System.Drawing.Color.Transparent;
            this.panel1.Controls.Add(this.chkFemale);
            this.panel1.Controls.Add(this.label5);
            this.panel1.Controls.Add(this.chkMale);
            this.panel1.Controls.Add(this.txtLastName);
            this.panel1.Controls.Add(this.txtAdres);
            this.panel1.Controls.Add(this.dateMeasurementMax);
            this.panel1.Controls.Add(this.lblLastName);
            this.panel1.Controls.Add(this.dateMeasurementMin);
            this.panel1.Controls.Add(this.lblAdres);
            this.panel1.Controls.Add(this.label3);
            this.panel1.Controls.Add(this.label1);
            this.panel1.Controls.Add(this.lblBirthDay);
            this.panel1.Controls.Add(this.txtDateBirth);
            this.panel1.Controls.Add(this.label4);
            resources.ApplyResources(this.panel1, "panel1");
            this.panel1.Name = "panel1";
            // 
            // label5
            // 
            resources.ApplyResources(this.label5, "label5");
            this.label5.BackColor = System.Drawing.Color.Transparent;
            this.label5.Name = "label5";
            // 
            // txtLastName
            // 
            this.txtLastName.BackColor = System.Drawing.Color.White;
            resources.ApplyResources(this.txtLastName, "txtLastName");
            this.txtLastName.Name = "txtLastName";
            this.txtLastName.TextChanged += new System.EventHandler(this.txtLastName_TextChanged);
            // 
            // label4
            // 
            resources.ApplyResources(this.label4, "label4");
            this.label4.BackColor = System.Drawing.Color.Transparent;
            this.label4.ForeColor = System.Drawing.Color.Silver;
            this.label4.Name = "label4";
            // 
            // txtAdres
            // 
            this.txtAdres.BackColor = System.Drawing.Color.White;
            resources.ApplyResources(this.txtAdres, "txtAdres");
            this.txtAdres.Name = "txtAdres";
            this.txtAdres.TextChanged += new System.EventHandler(this.txtAdres_TextChanged);
            // 
            // dateMeasurementMax
            // 
            resources.ApplyResources(this.dateMeasurementMax, "dateMeasurementMax");
            this.dateMeasurementMax.Format = System.Windows.Forms.DateTimePickerFormat.Custom;
            this.dateMeasurementMax.Name = "dateMeasurementMax";
            this.dateMeasurementMax.ValueChanged += new System.EventHandler(this.dateMeasurementMin_ValueChanged);
            // 
            // lblLastName
            // 
            resources.ApplyResources(this.lblLastName, "lblLastName");
            this.lblLastName.BackColor = System.Drawing.Color.Transparent;
            this.lblLastName.Name = "lblLastName";
            // 
            // dateMeasurementMin
            // 
            resources.ApplyResources(this.dateMeasurementMin, "dateMeasurementMin");
            this.dateMeasurementMin.Format = System.Windows.Forms.DateTimePickerFormat.Custom;
            this.dateMeasurementMin.Name = "dateMeasurementMin";
            this.dateMeasurementMin.ValueChanged += new System.EventHandler(this.dateMeasurementMin_ValueChanged);
            // 
            // lblAdres
            // 
            resources.ApplyResources(this.lblAdres, "lblAdres");
            this.lblAdres.BackColor = System.Drawing.Color.Transparent;
            this.lblAdres.Name = "lblAdres";
            // 
            // label3
            // 
            resources.ApplyResources(this.label3, "label3");
            this.label3.BackColor = System.Drawing.Color.Transparent;
            this.label3.Name = "label3";
            // 
            // label1
            // 
            resources.ApplyResources(this.label1, "label1");
            this.label1.BackColor = System.Drawing.Color.Transparent;
            this.label1.Name = "label1";
            // 
            // lblBirthDay
            // 
            resources.ApplyResources(this.lblBirthDay, "lblBirthDay");
            this.lblBirthDay.BackColor = System.Drawing.Color.Transparent;
            this.lblBirthDay.Name = "lblBirthDay";
            // 
            // txtDateBirth
            // 
            resources.ApplyResources(this.txtDateBirth, "txtDateBirth");
            this.txtDateBirth.BackColor = System.Drawing.Color.White;
            this.txtDateBirth.Name = "txtDateBirth";
            this.txtDateBirth.TextChanged += new System.EventHandler(this.txtDateBirth_TextChanged);
            // 
            // listView
            // 
            this.listView.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] {
            this.colName,
            this.colAddress,
            this.colYearBirth,
            this.colMF,
            this.colDateMeas});
            resources.ApplyResources(this.listView, "listView");
            this.listView.FullRowSelect = true;
            this.listView.GridLines = true;
            this.listView.HideSelection = false;
            this.listView.MultiSelect = false;
            this.listView.Name = "listView";
            this.listView.ShowGroups = false;
            this.listView.Sorting = System.Windows.Forms.SortOrder.Ascending;
            this.listView.UseCompatibleStateImageBehavior = false;
            this.listView.View = System.Windows.Forms.View.Details;
            this.listView.ColumnClick += new System.Windows.Forms.ColumnClickEventHandler(this.listView_ColumnClick);
            this.listView.SelectedIndexChanged += new System.EventHandler(this.listView_SelectedIndexChanged);
            this.listView.KeyDown += new System.Windows.Forms.KeyEventHandler(this.listView_KeyDown);
            this.listView.MouseDoubleClick += new System.Windows.Forms.MouseEventHandler(this.listView_MouseDoubleClick);
            // 
            // colName
            // 
            this.colName.Tag = "Asc";
            resources.ApplyResources(this.colName, "colName");
            // 
            // colAddress
            // 
            this.colAddress.Tag = "Asc";
            resources.ApplyResources(this.colAddress, "colAddress");
            // 
            // colYearBirth
            // 
            this.colYearBirth.Tag = "Asc";
            resources.ApplyResources(this.colYearBirth, "colYearBirth");
            // 
            // colMF
            // 
            resources.ApplyResources(this.colMF, "colMF");
            // 
            // colDateMeas
            // 
            this.colDateMeas.Tag = "Asc";
            resources.ApplyResources(this.colDateMeas, "colDateMeas");
            // 
            // chkFemale
            // 
            resources.ApplyResources(this.chkFemale, "chkFemale");
            this.chkFemale.BackColor = System.Drawing.Color.White;
            this.chkFemale.Checked = true;
            this.chkFemale.Name = "chkFemale";
            this.chkFemale.CheckValueChanged += new CheckBox.CheckValueChanged_Delegate(this.chkMale_CheckValueChanged);
            // 
            // chkMale
            // 
            resources.ApplyResources(this.chkMale, "chkMale");
            this.chkMale.BackColor = System.Drawing.Color.White;
            this.chkMale.Checked = true;
            this.chkMale.Name = "chkMale";
            this.chkMale.CheckValueChanged += new CheckBox.CheckValueChanged_Delegate(this.chkMale_CheckValueChanged);
            // 
            // MeasuermentFilter
            // 
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.listView);
            this.Controls.Add(this.panel1);
            this.ForeColor = System.Drawing.Color.Black;
            this.Name = "MeasuermentFilter";
            this.Resize += new System.EventHandler(this.MeasuermentFilter_Resize);
            this.panel1.ResumeLayout(false);
            this.panel1.PerformLayout();
            this.ResumeLayout(false);

        }
        #endregion
    }
}
