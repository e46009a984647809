/*
 * Builds one question row: a label with the question text on the left and, in the second column of
 * the designer table, an input chosen by the question's type. Each input's change handler writes
 * straight back to the shared Data.Question's Answer. For radio buttons and the combo box the
 * Answer is the chosen text; for check boxes it is the checked values joined by '|'. The
 * parameterless constructor runs first, so the designer controls exist before they are filled.
 */
using telmeren.Ikelo.Data;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;

namespace telmeren.Ikelo.Controls
{
    public partial class Question : UserControl
    {
        Data.Question question;

        public Question()
        {
            InitializeComponent();
            AutoSize = true;
        }
        public Question(Data.Question q)
            : this()
        {
            question = q;
            lblText.Text = q.Text;

            int k = 0;
            int columns = 2;
            // Options are laid out two per row. For example, 5 values give Ceiling(2.5) = 3 rows,
            // and option k goes to column k % 2, row k / 2, so the fifth option (k = 4) lands in
            // column 0, row 2.
            int rows = (int)System.Math.Ceiling(q.Values.Length / (double)columns);

            TableLayoutPanel table = new TableLayoutPanel();
            table.AutoSize = true;
            table.Margin = new Padding(0);
            table.Padding = new Padding(0);

            switch (q.Type)
            {
                case Data.Question.Types.RadioButton:
                    tableLayoutPanel1.Controls.Add(table, 1, 0);
                    foreach (var s in q.Values)
                    {
                        var c = new RadioButton();
                        c.Text = s;
                        c.CheckedChanged += RadioButton_CheckedChanged;
                        // The handler is attached before Checked is set, so the preselection runs
                        // through RadioButton_CheckedChanged and writes the same Answer back.
                        // Radio buttons sharing this table uncheck one another.
                        if (s == q.Answer) c.Checked = true;
                        table.Controls.Add(c, k % columns, k / columns);
                        k++;
                    }

                    break;
                case Data.Question.Types.ComboBox:
                    var cmb = new ComboBox();
                    cmb.Items.AddRange(q.Values);
                    // Answer is only updated on SelectedIndexChanged, so text that never changes
                    // the selected item is not written back.
                    cmb.Text = q.Answer;
                    cmb.SelectedIndexChanged += this.Cmb_SelectedIndexChanged;
                    tableLayoutPanel1.Controls.Add(cmb, 1, 0);
                    break;
                case Data.Question.Types.CheckBox:
                    tableLayoutPanel1.Controls.Add(table, 1, 0);
                    table.ColumnCount = columns;
                    table.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 50));
                    table.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 50));
                    table.RowCount = rows;
                    table.RowStyles.Clear();
                    for (int i = 0; i < rows; i++)
                        table.RowStyles.Add(new RowStyle(SizeType.AutoSize));

                    var answers = q.Answer.Split('|');
                    foreach (var s in q.Values)
                    {
                        var c = new System.Windows.Forms.CheckBox();
                        c.Text = s;
                        c.Margin = new Padding(3, 0, 0, 0);
                        c.Padding = new Padding(0);
                        c.Anchor = AnchorStyles.Left;
                        c.CheckedChanged += CheckBox_CheckedChanged;
                        // This fires CheckBox_CheckedChanged. Its Contains check keeps the value
                        // from being added twice.
                        if (Array.IndexOf(answers, s) >= 0) c.Checked = true;
                        table.Controls.Add(c, k % columns, k / columns);
                        k++;
                    }
                    break;
            }
        }

        private void CheckBox_CheckedChanged(object sender, EventArgs e)
        {
            var c = sender as System.Windows.Forms.CheckBox;
            // Answer is rebuilt from its '|'-joined form on every toggle. For an empty Answer,
            // Split yields one empty entry, so checking "2" gives "|2" and the Trim turns it into
            // "2". Unchecking "1" from "1|2" leaves "2".
            var tags = new List<string>(question.Answer.Split('|'));

            if (c.Checked == true)
            {
                if (!tags.Contains(c.Text))
                    tags.Add(c.Text);
            }
            else
            {
                if (tags.Contains(c.Text))
                    tags.Remove(c.Text);
            }

            question.Answer = string.Join("|", tags.ToArray()).Trim('|');
        }

        private void Cmb_SelectedIndexChanged(object sender, EventArgs e)
        {
            var c = sender as ComboBox;
            question.Answer = c.Text;
        }

        private void RadioButton_CheckedChanged(object sender, EventArgs e)
        {
            var c = sender as RadioButton;
            if (c.Checked == true)
                question.Answer = c.Text;
        }

        private void Question_Layout(object sender, LayoutEventArgs e)
        {
            // A maximum height of 0 means no height limit. Only the width is capped at this
            // control's width, so the auto-sizing table can't grow wider than the row.
            tableLayoutPanel1.MaximumSize = new Size(Width, 0);
        }
    }
}
