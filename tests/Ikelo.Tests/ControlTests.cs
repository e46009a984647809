/*
 * Tests the program's WinForms controls on a test host: message prompts, a scaler that moves a
 * layout between screen sizes, the styled button, check box and blinking panel, status strip items
 * set from other threads, animated dials, question controls bound to answers, and the splash
 * helper. Ui hosts the controls and pumps messages; Ui.Raise calls their protected handlers and
 * Ui.Field reads private fields, so the effects can be checked without user input.
 */
using telmeren.Ikelo.Controls;
using telmeren.Ikelo.Core;
using telmeren.Ikelo.Data;
using telmeren.Ikelo.Forms;
using Button = telmeren.Ikelo.Controls.Button;
using CheckBox = telmeren.Ikelo.Controls.CheckBox;

namespace telmeren.Ikelo.Tests;

public class ControlTests
{
    [Fact]
    public void PromptShowsItsButtonsAndAnswersWithTheOneClicked()
    {
        // The message holds a backslash and an n as two characters; the label shows a real line
        // break, so Prompt turns that escape into a newline.
        using (var prompt = new Prompt("Meting opslaan?\\nDe klant wacht.", PromptButton.YesNo))
        {
            prompt.Show();
            Ui.Pump();
            var message = Ui.Find<Label>(prompt, "lblMessage");
            Assert.Equal("Meting opslaan?\nDe klant wacht.", message.Text);
            Assert.True(prompt.Controls["btnYes"].Visible);
            Assert.True(prompt.Controls["btnNo"].Visible);
            Assert.False(prompt.Controls["btnOK"].Visible);
            // Both buttons lie wholly inside the form, however short the message.
            Assert.InRange(prompt.Controls["btnNo"].Left, 0, prompt.Controls["btnYes"].Left);
            Assert.InRange(prompt.Controls["btnYes"].Right, 0, prompt.Width);
            // The form is the message label's height plus 130.
            Assert.Equal(message.Height + 130, prompt.Height);
            Assert.True(prompt.TopMost);
        }
        using (var error = new Error("Fout"))
        {
            error.Show();
            Ui.Pump();
            Assert.True(error.Controls["btnOK"].Visible);
            Assert.False(error.Controls["btnYes"].Visible);
        }

        // Ui.Answer makes the named button answer the modal prompt while the returned scope is
        // open, and the static Show returns that button's DialogResult.
        using (Ui.Answer("btnNo"))
            Assert.Equal(DialogResult.No, Prompt.Show("Verder?", PromptButton.YesNo));
        using (Ui.Answer("btnYes"))
            Assert.Equal(DialogResult.Yes, Prompt.Show("Verder?", PromptButton.YesNo));
        using (Ui.Answer("btnOK"))
            Assert.Equal(DialogResult.OK, Prompt.Show("Klaar"));
    }

    [Fact]
    public void ControlScalerScalesAboutTheScreenCentre()
    {
        // The panel's centre is at (960, 540), the middle of a 1920x1080 screen.
        var panel = new Panel { Left = 860, Top = 490, Width = 200, Height = 100, Font = new Font(FontFamily.GenericSansSerif, 10) };
        var child = new Label { Left = 10, Top = 20, Width = 50, Height = 30 };
        var grandchild = new Label { Left = 5, Width = 40 };
        child.Controls.Add(grandchild);
        panel.Controls.Add(child);

        // 1920x1080 to 1280x1024: the height's ratio (0.948) is nearer 1 than the width's.
        new ControlScaler(new Size(1920, 1080), new Size(1280, 1024)).Scale(panel);

        // The smaller change, 1024/1080 ≈ 0.948 against 1280/1920 ≈ 0.667, is used for both axes.
        // Left is (860 − 960) × 0.948 + 640 = 545.2, which gives 545, and Top is (490 − 540) ×
        // 0.948 + 512 = 464.6, which gives 464.
        double ratio = 1024 / 1080.0;
        Assert.Equal((int)(ratio * 200), panel.Width);
        Assert.Equal((int)((860 - 960) * ratio + 640), panel.Left);
        Assert.Equal((int)((490 - 540) * ratio + 512), panel.Top);
        Assert.Equal((float)(10 * ratio), panel.Font.SizeInPoints, 2);
        // The child took its font from the panel and is scaled once.
        Assert.Equal((float)(10 * ratio), child.Font.SizeInPoints, 2);
        // The child is placed relative to the panel, not the screen centre, so its Left is just 10
        // × 0.948 = 9.48, which gives 9.
        Assert.Equal((int)(10 * ratio), child.Left);
        Assert.Equal((int)(30 * ratio), child.Height);
        // The grandchild's width stays 40, so the scaling does not reach it.
        Assert.Equal(40, grandchild.Width);
    }

    [Fact]
    public void StyledButtonAndCheckBoxAndBlinkPanel()
    {
        var button = new Button { ForeColor = Color.PaleGreen, BackColor = Color.Black };
        var check = new CheckBox();
        var blink = new BlinkPanel { BackColor = Color.Gray, BackColorOnFocus = Color.Lime, Interval = 10 };
        var panel = new Panel { Width = 400, Height = 100 };
        panel.Controls.AddRange(new Control[] { button, check, blink });
        using var form = Ui.Host(panel);

        // Hovering swaps in LimeGreen text on a light grey background, and leaving restores the
        // colours set at construction.
        Ui.Raise(button, "OnMouseEnter", EventArgs.Empty);
        Assert.Equal(Color.LimeGreen, button.ForeColor);
        Assert.Equal(Color.FromArgb(224, 224, 224), button.BackColor);
        Ui.Raise(button, "OnMouseLeave", EventArgs.Empty);
        Assert.Equal(Color.PaleGreen, button.ForeColor);
        Assert.Equal(Color.Black, button.BackColor);
        Ui.Raise(button, "OnMouseEnter", EventArgs.Empty);
        // Disabling the button while the pointer is over it restores its own background.
        button.Enabled = false;
        Assert.Equal(Color.Black, button.BackColor);

        int changes = 0;
        check.CheckValueChanged += (s, e) => changes++;
        // A click and the Space key each toggle the box, while other keys and setting an unchanged
        // value raise nothing, so two changes are counted.
        Ui.Raise(check, "OnClick", EventArgs.Empty);
        Assert.True(check.Checked);
        Ui.Raise(check, "OnKeyDown", new KeyEventArgs(Keys.Space));
        Assert.False(check.Checked);
        Ui.Raise(check, "OnKeyDown", new KeyEventArgs(Keys.A));
        check.Checked = false;
        Assert.False(check.Checked);
        Assert.Equal(2, changes);

        var seen = new HashSet<Color>();
        blink.Blink = true;
        // With a 10 ms interval, the background alternates between BackColor and BackColorOnFocus.
        // PumpUntil keeps handling messages until both colours have been seen.
        Assert.True(Ui.PumpUntil(() => { seen.Add(blink.BackColor); return seen.Count == 2; }));
        Assert.Equal(new[] { Color.Gray, Color.Lime }.OrderBy(c => c.Name), seen.OrderBy(c => c.Name));
        blink.Blink = false;
        // Stopping the blink puts the normal colour back at once.
        Assert.Equal(Color.Gray, blink.BackColor);

        // Disposed while blinking, the panel stops changing colour.
        blink.Blink = true;
        blink.Dispose();
        var last = blink.BackColor;
        // PumpUntil is given 200 ms here and is expected to time out with no colour change.
        Assert.False(Ui.PumpUntil(() => blink.BackColor != last, 200));
    }

    [Fact]
    public void StripItemsTakeValuesFromOtherThreads()
    {
        var label = new SafeToolStripLabel();
        var bar = new SafeToolStripProgressBar { Maximum = 100 };
        var strip = new StatusStrip();
        strip.Items.AddRange(new ToolStripItem[] { label, bar });
        using var form = Ui.Host(strip);
        int uiThread = Thread.CurrentThread.ManagedThreadId;
        int textSetOn = 0;
        label.TextChanged += (s, e) => textSetOn = Thread.CurrentThread.ManagedThreadId;

        // The worker sets the label and bar from a pool thread. The test keeps pumping messages
        // meanwhile, because the text change is handled on the UI thread, as the recorded thread
        // id shows.
        var worker = Task.Run(() =>
        {
            label.Text = "Bezig";
            bar.Value = 40;
            return (label.Text, bar.Value);
        });
        Assert.True(Ui.PumpUntil(() => worker.IsCompleted));
        Assert.Equal(("Bezig", 40), worker.Result);
        Assert.Equal(uiThread, textSetOn);
        Assert.Equal(40, ((ToolStripProgressBar)bar).Value);
    }

    [Fact]
    public void DialsSweepDownToTheirValueAndStop()
    {
        var calibration = new CalibrationDial();
        var expiration = new ExpirationDial { Left = 130 };
        var panel = new Panel { Width = 300, Height = 140 };
        panel.Controls.AddRange(new Control[] { calibration, expiration });
        using var form = Ui.Host(panel);

        calibration.IndexValue = 40;
        expiration.IndexValue = 75;
        // Setting IndexValue starts the needle at 100, and each timer tick moves it down until it
        // reaches the value and the timer stops.
        Assert.Equal(100, Ui.Field(calibration, "current"));
        var calibrationTimer = (System.Windows.Forms.Timer)Ui.Field(calibration, "timer");
        var expirationTimer = (System.Windows.Forms.Timer)Ui.Field(expiration, "timer");
        Assert.True(Ui.PumpUntil(() => !calibrationTimer.Enabled && !expirationTimer.Enabled));
        Assert.Equal(40, Ui.Field(calibration, "current"));
        Assert.Equal(75, Ui.Field(expiration, "current"));
        Assert.Equal(40, calibration.IndexValue);

        // A new value starts the sweep from the top again.
        calibration.IndexValue = 95;
        // After a new value, the sweep restarts at 100 and stops at 95.
        Assert.True(Ui.PumpUntil(() => !calibrationTimer.Enabled));
        Assert.Equal(95, Ui.Field(calibration, "current"));

        // The needle (pointing right at 100) is painted over the face at the value's angle.
        AssertNeedleAt(calibration, -36);
        AssertNeedleAt(expiration, -180);
    }

    private static void AssertNeedleAt(Control dial, double angle)
    {
        // The dial is painted into a 128x128 bitmap, and pixels are sampled 40 px from the centre
        // (64, 64). Image y grows downward, so -36 points up and to the right, and -180 points
        // left.
        using var bitmap = new Bitmap(128, 128);
        using (var g = Graphics.FromImage(bitmap))
            Ui.Raise(dial, "OnPaint", new PaintEventArgs(g, new Rectangle(0, 0, 128, 128)));
        Color At(double a) => bitmap.GetPixel((int)(64 + 40 * System.Math.Cos(a * System.Math.PI / 180)), (int)(64 + 40 * System.Math.Sin(a * System.Math.PI / 180)));
        // The needle's side is dark, and the opposite side shows the face with a red component of
        // 200.
        Assert.True(At(angle).GetBrightness() < 0.3);
        Assert.Equal(200, At(angle + 180).R);
    }

    [Fact]
    public void QuestionControlsWriteTheChoiceBack()
    {
        var radio = new Data.Question(1, "Rugpijn?", new[] { "Ja", "Nee" }, "Ja", Data.Question.Types.RadioButton);
        var combo = new Data.Question(2, "Matras?", new[] { "Zacht", "Hard" }, "", Data.Question.Types.ComboBox);
        var checks = new Data.Question(3, "Houding?", new[] { "Rug", "Zij", "Buik" }, "Buik", Data.Question.Types.CheckBox);
        var questions = new Data.QuestionList();
        foreach (var q in new[] { radio, combo, checks })
            questions.Add(q);
        var view = new Controls.QuestionList(questions) { Width = 500, Height = 300 };
        using var form = Ui.Host(view);

        var shown = view.Controls.Find("flowLayoutPanel1", false).Single().Controls.OfType<Controls.Question>().ToList();
        Assert.Equal(3, shown.Count);
        var radios = Descendants(shown[0]).OfType<RadioButton>().ToList();
        Assert.Equal(new[] { "Ja", "Nee" }, radios.Select(r => r.Text).ToArray());
        // The radio button matching the stored answer "Ja" starts checked, and checking another
        // one writes its text back.
        Assert.True(radios[0].Checked);
        radios[1].Checked = true;
        Assert.Equal("Nee", radio.Answer);

        var box = Descendants(shown[1]).OfType<ComboBox>().Single();
        Assert.Equal(new object[] { "Zacht", "Hard" }, box.Items.Cast<object>().ToArray());
        box.SelectedIndex = 1;
        Assert.Equal("Hard", combo.Answer);

        var boxes = Descendants(shown[2]).OfType<System.Windows.Forms.CheckBox>().ToList();
        Assert.Equal(new[] { false, false, true }, boxes.Select(b => b.Checked).ToArray());
        boxes[0].Checked = true;
        // Newly checked options are appended after the existing answer with a "|", so the result
        // follows the order of checking, not the order of the options: "Buik|Rug" rather than
        // "Rug|Buik".
        Assert.Equal("Buik|Rug", checks.Answer);
        boxes[2].Checked = false;
        Assert.Equal("Rug", checks.Answer);
    }

    /// <summary>
    /// Depth-first: each child comes before its own descendants.
    /// </summary>
    private static IEnumerable<Control> Descendants(Control c) => c.Controls.Cast<Control>().SelectMany(x => new[] { x }.Concat(Descendants(x)));

    [Fact]
    public void SplasherPassesTopMostToTheSplashScreen()
    {
        // The value set while no splash screen is attached adds no entry, so the recording splash
        // holds exactly the two values set after it was attached, in order.
        Splasher.SplashScreen = null;
        Splasher.TopMostValue = true;
        var splash = new Ui.RecordingSplash();
        Splasher.SplashScreen = splash;
        Splasher.TopMostValue = true;
        Splasher.TopMostValue = false;
        Assert.Equal(new[] { true, false }, splash.TopMost);
        Splasher.SplashScreen = null;
    }
}
