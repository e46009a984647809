/*
 * Shows a scrolling stack of Question controls, one per item of a Data.QuestionList, and rebuilds
 * them whenever Questions is assigned. Every layout pass resizes each row to the panel width, less
 * the scrollbar width when one shows.
 */
using telmeren.Ikelo.Data;
using System.ComponentModel;
using System.Windows.Forms;

namespace telmeren.Ikelo.Controls
{
    public partial class QuestionList : UserControl
    {
        Data.QuestionList questions;

		[Browsable(false)]
		public Data.QuestionList Questions
		{
			get { return questions; }
			set
			{
				// Null is ignored, leaving the current questions and their controls in place.
				if (value == null) return;
				questions = value;
				InitializeQuestions();
			}
		}
        public QuestionList()
        {
            InitializeComponent();

            // Two sample questions are shown until Questions is set. The overloaded constructor
            // runs this one first and then replaces them.
            questions = new Data.QuestionList();

            questions.Add(new Data.Question(0, "Dit is de eerste vraag", new string[]{"ja", "nee" }, "", Data.Question.Types.ComboBox));
            questions.Add(new Data.Question(0, "Dit is de tweede vraag", new string[] { "1", "2", "3", "4" }, "", Data.Question.Types.CheckBox));
            InitializeQuestions();
        }
        public QuestionList(Data.QuestionList questions)
            : this()
        {
            Questions = questions;
        }

        private void InitializeQuestions()
        {
            // The old question controls are released, not only removed.
            var old = new Control[flowLayoutPanel1.Controls.Count];
            flowLayoutPanel1.Controls.CopyTo(old, 0);
            flowLayoutPanel1.Controls.Clear();
            foreach (var control in old) control.Dispose();
            if (questions == null) return;
            foreach (Data.Question q in questions)
            {
                Controls.Question question = new Controls.Question(q);
                question.Width = flowLayoutPanel1.Width - 1;
                flowLayoutPanel1.Controls.Add(question);
                // The height the row auto-sized to at this width is kept, and AutoSize is turned
                // off, so later width changes in LayoutQuestions leave the height unchanged.
                var h = question.Height;
                question.AutoSize = false;
                question.Height = h;
                LayoutQuestions();
            }
        }
        protected override void OnLayout(LayoutEventArgs e)
        {
            base.OnLayout(e);
            LayoutQuestions();
        }

        private void LayoutQuestions()
        {
            foreach (Control control in flowLayoutPanel1.Controls)
                control.Width = flowLayoutPanel1.Width - 1;

            if (flowLayoutPanel1.VerticalScroll.Visible == true)
            {
                // For example, a 391-wide panel with a 17-pixel scrollbar gives rows 391 - 1 - 17
                // = 373 wide.
                foreach (Control control in flowLayoutPanel1.Controls)
                    control.Width = flowLayoutPanel1.Width - 1 - SystemInformation.VerticalScrollBarWidth;
            }

            Invalidate();
        }
    }
}
