using System.Reflection;
using telmeren.Ikelo.Forms;

namespace telmeren.Ikelo.Tests;

/// <summary>
/// Shows controls in a real window and plays the user's part.
/// </summary>
public static class Ui
{
    public static Form Host(Control control, int width = 900, int height = 600)
    {
        var form = new Form { Width = width, Height = height };
        form.Controls.Add(control);
        form.Show();
        Pump();
        return form;
    }

    public static void Pump(int milliseconds = 50) => PumpUntil(() => false, milliseconds);

    public static bool PumpUntil(Func<bool> done, int milliseconds = 5000)
    {
        var end = DateTime.Now.AddMilliseconds(milliseconds);
        while (DateTime.Now < end)
        {
            Application.DoEvents();
            if (done())
                return true;
            Thread.Sleep(5);
        }
        return done();
    }

    public static T Find<T>(Control root, string name) where T : Control => (T)root.Controls.Find(name, true).Single();

    public static object Field(object target, string name) =>
        target.GetType().GetField(name, BindingFlags.Instance | BindingFlags.NonPublic).GetValue(target);

    /// <summary>
    /// Raises an event the way the window system would, through the control's On... method.
    /// </summary>
    public static void Raise(object target, string method, params object[] args)
    {
        for (var type = target.GetType(); type != null; type = type.BaseType)
        {
            var m = type.GetMethod(method, BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public, null, args.Select(a => a.GetType()).ToArray(), null);
            if (m != null)
            {
                m.Invoke(target, args);
                return;
            }
        }
        throw new MissingMethodException(target.GetType().Name, method);
    }

    /// <summary>
    /// Answers the next Prompt that opens with the named button, after running before.
    /// </summary>
    public static System.Windows.Forms.Timer Answer(string button, Action before = null)
    {
        var timer = new System.Windows.Forms.Timer { Interval = 100 };
        timer.Tick += (s, e) =>
        {
            var prompt = Application.OpenForms.OfType<Prompt>().FirstOrDefault(p => p.Visible);
            if (prompt == null)
                return;
            timer.Stop();
            before?.Invoke();
            ((System.Windows.Forms.Button)prompt.Controls[button]).PerformClick();
        };
        timer.Start();
        return timer;
    }

    /// <summary>
    /// A splash screen that records the top-most values it is given.
    /// </summary>
    public class RecordingSplash : ISplashScreen
    {
        public List<bool> TopMost { get; } = new();
        public void SetID(string id) { }
        public void SetTopMostValue(bool topMost) => TopMost.Add(topMost);
        public void SetCalibrationDays(int days) { }
        public void SetRemark(string txt, Color color) { }
    }
}
