/*
 * Lists measurement records from an attached MeasurementList in a five-column view (name, address,
 * birth year, gender, measurement date), narrowed by name, address and birth text boxes, two date
 * pickers and two gender check boxes. Every filter change calls updateListView, which clears the
 * rows, builds them again from a filtered copy of the list and sorts them newest first. The list's
 * added, changed and deleted events patch single rows instead. A double click or Enter raises
 * SelectedMeasurementChanged, and SelectedMeasurement then loads the record named by the row's
 * Tag.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Windows.Forms;
using telmeren.Ikelo.Data;
using telmeren.Ikelo.Forms;
using NLog;

namespace telmeren.Ikelo.Controls
{
    public partial class MeasuermentFilter : UserControl
    {
        ///<summary>
        /// comparer for current list item sorter
        ///</summary>

        private class ListViewItemComparer : IComparer
        {
            /// <summary>
            /// Sub-item index compared, and the direction; a false asc flips the sign of every
            /// result.
            /// </summary>
            int col;
            bool asc;

            public ListViewItemComparer()
            {
                col = 0;
                asc = true;
            }

            public ListViewItemComparer(int column, bool ascending)
            {
                col = column;
                this.asc = ascending;
            }

            /// <summary>
            /// Column 2 is compared as an integer and column 4 as a DateTime parsed in the current
            /// culture; other columns compare as strings. Any exception, such as text that does not
            /// parse, makes the pair equal. With asc false, years 1965 and 1980 give -1 * -1 = 1,
            /// so 1980 sorts first.
            /// </summary>
            public int Compare(object x, object y)
            {
                int retval;

                try
                {
                    switch (col)
                    {
                        case 2:
                            retval = (asc ? 1 : -1) * int.Parse(((ListViewItem)x).SubItems[col].Text).CompareTo(int.Parse(((ListViewItem)y).SubItems[col].Text));
                            break;
                        case 4:
                            retval = (asc ? 1 : -1) * DateTime.Parse(((ListViewItem)x).SubItems[col].Text).CompareTo(DateTime.Parse(((ListViewItem)y).SubItems[col].Text));
                            break;
                        default:
                            retval = (asc ? 1 : -1)*String.Compare(((ListViewItem)x).SubItems[col].Text, ((ListViewItem)y).SubItems[col].Text);
                            break;
                    }
                }
                catch
                {
                    retval = 0;
                }
                return retval;
            }
        }

        /// <summary>
        /// Set by updateListView to the sorter in place before the rows were cleared.
        /// </summary>
        private IComparer currentItemSorter;

        private MeasurementList list;

        public bool IsVisibleErrors
        {
            // Rebuilds only on an actual change; while false, rows whose Info has Errors are left
            // out.
            set 
            {
                if (value != isVisibleErrors)
                {
                    isVisibleErrors = value;
                    this.updateListView();
                }
            }
            get { return isVisibleErrors; }
        }

        public delegate void SelectedMeasurementChangedEventHandler(object sender, EventArgs e);
        public event SelectedMeasurementChangedEventHandler SelectedMeasurementChanged;
        /// <summary>
        /// Raised on a double click or Enter; subscribers read SelectedMeasurement for the record.
        /// </summary>
        protected void OnSelectedMeasurementChanged()
        {
            if (SelectedMeasurementChanged != null)
                SelectedMeasurementChanged(this, System.EventArgs.Empty);
        }

        /// <summary>
        /// A hidden column has width 0. The setter also shows or hides the birth box and label, and
        /// sizes the panel from txtAdres.Height when the address or birth box is shown, else
        /// txtLastName.Height, each plus txtLastName.Top and 10.
        /// </summary>
        public bool IsVisibleColBirthDay
        {
            get { return listView.Columns[2].Width != 0; }
            set
            {
                listView.Columns[2].Width =  value ? 100 : 0;
                SetLayoutCols();
                this.txtDateBirth.Visible = value;
                this.lblBirthDay.Visible = value;
                this.panel1.Height = (txtAdres.Visible || txtDateBirth.Visible) ? txtAdres.Height +txtLastName.Top+10: this.txtLastName.Height+this.txtLastName.Top + 10;
            }
        }

        public bool IsVisibleColSex
        {
            get { return listView.Columns[3].Width != 0; }
            set
            {
                listView.Columns[3].Width = value ? 40 : 0;
                SetLayoutCols();
            }
        }

        /// <summary>
        /// Column 1 is 200 wide when shown; the address box and label follow it, and the panel
        /// height is set as in IsVisibleColBirthDay.
        /// </summary>
        public bool IsVisibleColAddress
        {
            get { return listView.Columns[1].Width != 0; }
            set
            {
                listView.Columns[1].Width = value ? 200: 0;
                SetLayoutCols();
                this.txtAdres.Visible = value;
                this.lblAdres.Visible = value;
                this.panel1.Height = (txtAdres.Visible || txtDateBirth.Visible) ? txtAdres.Height + txtLastName.Top + 10 : this.txtLastName.Height + this.txtLastName.Top + 10;
            }
        }
        /// <summary>
        /// Column 0 gets what the other four leave, less 26. With an 800-wide view and columns 200,
        /// 100, 40 and 175 it gets 800 - 26 - 515 = 259.
        /// </summary>
        private void SetLayoutCols()
        {
            int LayoutLength = listView.Width - 26;
            LayoutLength -= listView.Columns[1].Width;
            LayoutLength -= listView.Columns[2].Width;
            LayoutLength -= listView.Columns[3].Width;
            LayoutLength -= listView.Columns[4].Width;
            listView.Columns[0].Width = LayoutLength;
        }


        private bool isVisibleErrors = true;
        private static NLog.Logger nLogger = NLog.LogManager.GetCurrentClassLogger();
        /// <summary>
        /// One year before the moment the control was built; ClearFilter resets the lower picker to
        /// it.
        /// </summary>
        public DateTime DateFilterMin = DateTime.Now.AddYears(-1);
        Gender.Values genderFilter = Data.Gender.Values.genderALL;

        public Measurement SelectedMeasurement
        {
            // Null with no selection; otherwise builds a new Measurement on every call from the
            // row's Info FileName. If that throws, as it does for the sample rows that carry no
            // Tag, an error box is shown and null returned.
            get
            {
                if (listView.SelectedItems.Count == 0)
                    return null;
                    try
                    {
                        return new Data.Measurement(((Data.Measurement.Info)this.listView.SelectedItems[0].Tag).FileName);
                    }
                    catch
                    {
                        MessageBox.Show("Error parsing measurement", "Error", MessageBoxButtons.OK);
                        return null;
                    }
            }
        }

        public MeasuermentFilter()
        {
            // These sample rows stay until the first rebuild clears them; they carry no Tag or
            // Name.
            InitializeComponent();
            listView.Items.Add(new ListViewItem(new string[] { "Jane Doe", "Sample Street 1, Exampletown", "1965", "22/06/2012" }));
            listView.Items.Add(new ListViewItem(new string[] { "John Who", "Demo Lane 2", "1980", "19/04/2012" }));
            listView.Items.Add(new ListViewItem(new string[] { "Sam Sample", "Test Avenue 3, Exampletown", "1922", "20/06/2011" }));
        }

        #region Events
        public Data.MeasurementList MeasurementList
        {
            get 
            { 
                return list;
            }
            // Null is ignored. Handlers leave the previous list first, so its events stop reaching
            // this view. After subscribing, ClearFilter rebuilds only if a control changed, so
            // updateListView then rebuilds regardless to show the new list.
            set 
            {
                if (value != null)
                {
                    if (list != null)
                    {
                        list.MeasurementAdded -= new MeasurementList.MeasurementAddedEventHandler(list_MeasurementAdded);
                        list.MeasurementChanged -= new MeasurementList.MeasurementChangedEventHandler(list_MeasurementChanged);
                        list.MeasurementDeleted -= new MeasurementList.MeasurementDeletedEventHandler(list_MeasurementDeleted);
                    }
                    list = value;
                    list.SortByMeasurementDate();

                    list.MeasurementAdded += new MeasurementList.MeasurementAddedEventHandler(list_MeasurementAdded);
                    list.MeasurementChanged += new MeasurementList.MeasurementChangedEventHandler(list_MeasurementChanged);
                    list.MeasurementDeleted += new MeasurementList.MeasurementDeletedEventHandler(list_MeasurementDeleted);
                    ClearFilter();
                    updateListView();
                    SortByDate();

                }
            }
        }

        public void SortByDate()
        {
            // Assigning ListViewItemSorter sorts at once, by the date column descending. list.Sort
            // needs an attached list.
            this.listView.ListViewItemSorter = new ListViewItemComparer(this.listView.Columns.IndexOf(this.colDateMeas), false);
            list.Sort();
        }
        private void list_MeasurementDeleted(object sender, MeasurementEventArgs e)
        {
            // Builders set each row's Name to its Info's FileName, which is the key here.
            listView.Items.RemoveByKey(e.Info.FileName);
        }
        private void list_MeasurementChanged(object sender, MeasurementEventArgs e)
        {
            // Rewrites the matching row in the builders' formats and recolours it from Errors. A
            // changed record with no row is not added; the view is re-sorted either way.
            foreach (ListViewItem item in listView.Items)
            {
                if (((Measurement.Info)item.Tag).Equals(e.Info))
                {
                    item.SubItems[0].Text = e.Info.Client.Name.ToUpper();
                    item.SubItems[1].Text = e.Info.Client.AddressLine.ToUpper();
                    item.SubItems[2].Text = e.Info.Client.DateBirth.ToString("yyyy");
                    item.SubItems[3].Text = e.Info.Client.Gender.ToString();
                    item.SubItems[4].Text = e.Info.MeasurementDate.ToString();
                    item.ForeColor = e.Info.Errors ? System.Drawing.Color.Red : System.Drawing.Color.Black;
                    this.Refresh();
                    break;
                }
            }
            this.SortByDate();
        }
        private void list_MeasurementAdded(object sender, MeasurementEventArgs e)
        {
            nLogger.Trace("Adding item to measurement list");
            Measurement.Info mInfo = e.Info;
            // A bulk add carries no Info: all rows are rebuilt instead.
            if (mInfo == null)
            {
                updateListView();
                return;
            }
            // Rows with errors are added, in red, only while IsVisibleErrors is set.
            if ((!mInfo.Errors) || (this.IsVisibleErrors))
            {
                // Only the error rule applies here; the text, gender and date filters take effect
                // on the next full rebuild.
                ListViewItem item = new ListViewItem(mInfo.Client.Name.ToUpper());
                item.Tag = mInfo;
                item.Name = mInfo.FileName;
                item.SubItems.Add(mInfo.Client.AddressLine.ToUpper());
                item.SubItems.Add(mInfo.Client.DateBirth.ToString("yyyy"));
                item.SubItems.Add(mInfo.Client.Gender.ToString());
                item.SubItems.Add(mInfo.MeasurementDate.ToString());
                
                if (mInfo.Errors)
                    item.ForeColor = System.Drawing.Color.Red;
                
                this.listView.Items.Add(item);
            }
            nLogger.Trace("Sorting list");
            SortByDate();
            nLogger.Trace("Finished adding item to measurement list");
        }
        #endregion

        #region update listview
        private void updateListView()
        {
            nLogger.Trace("Updating ListView");
            if (list == null)
            {
                return;
            }
            // ClearFilter sets this so the change events its resets fire do not rebuild.
            if (clearingFilter)
                return;
            
            // Removing the sorter stops a re-sort on each Add; SortByDate restores date order,
            // replacing any column-click sort.
            currentItemSorter = listView.ListViewItemSorter;
            listView.ListViewItemSorter = null;
            
            listView.SuspendLayout();
            listView.Items.Clear();
            
            MeasurementList filteredList = list.Filter(txtLastName.Text, 
                                                       txtAdres.Text, 
                                                       txtDateBirth.Text, 
                                                       this.genderFilter);

            // Second pass: keeps measurement dates between the two pickers.
            filteredList = filteredList.Filter(dateMeasurementMin.Value, 
                                                dateMeasurementMax.Value);
            int n = filteredList.Count;

            for (int i = 0; i < n; i++)
            {
                Measurement.Info mInfo = filteredList[i];
                if ((!mInfo.Errors) || (this.IsVisibleErrors))
                {
                    ListViewItem item = new ListViewItem(mInfo.Client.Name.ToUpper());
                    item.Tag = mInfo;
                    item.Name = mInfo.FileName;
                    item.SubItems.Add(mInfo.Client.AddressLine.ToUpper());
                    item.SubItems.Add(mInfo.Client.DateBirth.ToString("yyyy"));
                    item.SubItems.Add(mInfo.Client.Gender.ToString());
                    item.SubItems.Add(mInfo.MeasurementDate.ToString());
                    
                    if (mInfo.Errors)
                        item.ForeColor = System.Drawing.Color.Red;
                    
                    this.listView.Items.Add(item);
                }
            }
            nLogger.Trace("Sorting ListView");
            SortByDate();
            nLogger.Trace("Done Updating ListView");
            // Leaves the top visible row selected after each rebuild.
            if (listView.Items.Count > 0)
                listView.TopItem.Selected = true;
                
            listView.ResumeLayout();
        }
        #endregion
        #region Events Listview
        private void listView_ColumnClick(object sender, ColumnClickEventArgs e)
        {
            // The Tag holds the next click's direction and flips each sort. colMF has no Tag, so
            // its first click sorts descending and sets Asc, and the second sorts ascending.
            if ((string) listView.Columns[e.Column].Tag == "Asc")
            {
                this.listView.ListViewItemSorter = new ListViewItemComparer(e.Column, true);
                listView.Sort();
                listView.Columns[e.Column].Tag = "Desc";
            }
            else
            {
                this.listView.ListViewItemSorter = new ListViewItemComparer(e.Column, false);
                listView.Sort();
                listView.Columns[e.Column].Tag = "Asc";
            }
        }
        private void listView_SelectedIndexChanged(object sender, System.EventArgs e)
        {
            if (((ListView) sender).SelectedItems.Count > 0)
                ((ListView) sender).SelectedItems[0].EnsureVisible();
        }
        private void listView_MouseDoubleClick(object sender, MouseEventArgs e)
        {
            // Raised even if no row is selected; Enter below requires one.
            this.OnSelectedMeasurementChanged();
        }
        private void listView_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.KeyCode == Keys.Delete)
            {
                DeleteSelectedRecord();
            }
            else if ((e.KeyCode == Keys.Enter) && (listView.SelectedItems.Count > 0))
            {
                OnSelectedMeasurementChanged();
            }
        }
        public void DeleteSelectedRecord()
        {
            // The sample rows shown before a list is attached have no Tag and delete nothing.
            if (listView.SelectedItems.Count == 0 || listView.SelectedItems[0].Tag == null)
                return;
            // The row itself is removed in list_MeasurementDeleted when the list raises
            // MeasurementDeleted.
            if (Prompt.Show(Properties.Resources.ErrorDeleteFile, PromptButton.YesNo) == DialogResult.Yes)
            {
                Measurement.Info mInfo = (Measurement.Info)listView.SelectedItems[0].Tag;
                list.Delete(mInfo);
            }
        }
        #endregion
        #region filter
        // events
        private void txtLastName_TextChanged(object sender, EventArgs e)
        {
            // Every keystroke rebuilds the whole view.
            this.updateListView();
        }
        private void txtAdres_TextChanged(object sender, EventArgs e)
        {
            this.updateListView();
        }
        private void txtDateBirth_TextChanged(object sender, EventArgs e)
        {
            this.updateListView();
        }
        /// <summary>
        /// Wired to both pickers, so either bound changing rebuilds.
        /// </summary>
        private void dateMeasurementMin_ValueChanged(object sender, EventArgs e)
        {
            this.updateListView();                
        }
        
        // support
        private bool updateNeeded;
        private bool clearingFilter;

        public void ClearFilter()
        {
            // updateNeeded records whether any control was actually reset, so at most one rebuild
            // runs, at the end.
            updateNeeded = false;

            clearingFilter = true;
            if (txtAdres.Text != "")
            {
                txtAdres.Text = "";
                updateNeeded = true;
            }
            if (txtLastName.Text != "")
            {
                txtLastName.Text = "";
                updateNeeded = true;
            }
            if (txtDateBirth.Text != "")
            {
                txtDateBirth.Text = "";
                updateNeeded = true;
            }
            if (dateMeasurementMin.Value != DateFilterMin)
            {
                dateMeasurementMin.Value = DateFilterMin;
                updateNeeded = true;
            }
            // The upper bound is today at 23:59:59: midnight tonight less one second.
            if (dateMeasurementMax.Value != DateTime.Today.AddDays(1).AddSeconds(-1))
            {
                dateMeasurementMax.Value = DateTime.Today.AddDays(1).AddSeconds(-1);
                updateNeeded = true;
            }
            clearingFilter = false;
            if (updateNeeded)
            {
                this.updateListView();
            }
        }

        private void MeasuermentFilter_VisibleChanged(object sender, EventArgs e)
        {
            if (Visible)
            {
                ClearFilter();
            }
        }
        /// <summary>
        /// Resets all five widths, including any set to 0 by the IsVisibleCol properties. Column 1
        /// takes the rest: a 1000-wide view leaves 1000 - 755 = 245.
        /// </summary>
        private void MeasuermentFilter_Resize(object sender, EventArgs e)
        {
            this.listView.Columns[0].Width = 300;
            this.listView.Columns[1].Width = (this.listView.Width - 300) - 190 - 175 - 30 - 60;
            this.listView.Columns[2].Width = 190;
            this.listView.Columns[3].Width = 60;
            this.listView.Columns[4].Width = 175;
        }
        private void chkMale_CheckValueChanged(object sender, EventArgs e)
        {
            // Handles both boxes. Both checked means all genders; with neither checked
            // genderFilter keeps its old value, so unchecking male then female leaves the female
            // filter.
            if (this.chkFemale.Checked & this.chkMale.Checked)
            {
                genderFilter = Gender.Values.genderALL;
            }
            else
            {
                if (this.chkFemale.Checked) genderFilter = Gender.Values.genderFEMALE;
                if (this.chkMale.Checked) genderFilter = Gender.Values.genderMALE;
            }
            this.updateListView();
        }
        #endregion
    }
}
