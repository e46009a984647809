/*
 * Tests the measurement filter control and the outline view in real hosted windows, with Ui
 * playing the user through typed text, raised events and answered prompts. Archives saves four
 * measurements to a fresh folder and wraps them in a MeasurementList. The first test attaches that
 * list to a MeasuermentFilter and checks its row order, filters, sorting, selection events,
 * prompted deletion, column visibility and a bulk add. The second checks the sample rows shown
 * before any list is attached, and a measurement added twice. The third checks the curves, shared
 * scale and slider labels of AntroP.
 */
using telmeren.Ikelo.Controls;
using telmeren.Ikelo.Core;
using telmeren.Ikelo.Data;
using CheckBox = telmeren.Ikelo.Controls.CheckBox;

namespace telmeren.Ikelo.Tests;

public class ViewTests
{
    private static (MeasurementList list, string folder) Archives()
    {
        TestSettings.Use();
        string folder = TestSettings.NewFolder();
        // Els Claes is the only archive saved with the error flag, and only Maes gets a street, so
        // the error colour, the error filter and the address filter each single out one row.
        foreach (var (first, last, error, gender, year) in new[] { ("Jan", "Peeters", false, Gender.Values.genderMALE, 1980), ("Els", "Claes", true, Gender.Values.genderFEMALE, 1975), ("Piet", "Janssens", false, Gender.Values.genderMALE, 1990), ("An", "Maes", false, Gender.Values.genderFEMALE, 1985) })
        {
            var m = MeasurementTests.Make(first, last, error);
            m.Client.Gender.Value = gender;
            m.Client.DateBirth = new DateTime(year, 1, 2);
            if (last == "Maes")
                m.Client.Street = "Stationsplein";
            m.SaveAs(Path.Combine(folder, last + ".c8z"));
            // Spaces the saves apart in time, so the measurement dates differ and the expected
            // newest-first order at the top of the first test is fixed.
            Thread.Sleep(20);
        }
        return (new MeasurementList(folder), folder);
    }

    private static string[] Rows(ListView view) => view.Items.Cast<ListViewItem>().Select(i => i.Text).ToArray();

    [Fact]
    public void MeasurementListViewShowsFiltersSortsAndDeletes()
    {
        var (list, folder) = Archives();
        var filter = new MeasuermentFilter { Dock = DockStyle.Fill };
        using var form = Ui.Host(filter);
        filter.MeasurementList = list;
        var view = Ui.Find<ListView>(filter, "listView");

        // The rows are expected in reverse save order, newest first.
        Assert.Equal(new[] { "AN MAES", "PIET JANSSENS", "ELS CLAES", "JAN PEETERS" }, Rows(view));
        var row = view.Items[0];
        // Only the street was set here; the rest of the address is what MeasurementTests.Make
        // gives the client.
        Assert.Equal(new[] { "AN MAES", "STATIONSPLEIN 12 9000 GENT", "1985", "Vrouw" }, row.SubItems.Cast<ListViewItem.ListViewSubItem>().Take(4).Select(s => s.Text).ToArray());
        Assert.Equal(list[0].MeasurementDate.ToString(), row.SubItems[4].Text);
        // Row 2 is Els Claes, the archive saved with the error flag, drawn in red.
        Assert.Equal(Color.Red, view.Items[2].ForeColor);

        // "jan" matches Janssens by last name and Jan Peeters by first name, with case ignored, so
        // the box is expected to search the whole shown name.
        Ui.Find<TextBox>(filter, "txtLastName").Text = "jan";
        Assert.Equal(new[] { "PIET JANSSENS", "JAN PEETERS" }, Rows(view));
        // Filters combine: "jan" and 1990 leave only Piet Janssens.
        Ui.Find<TextBox>(filter, "txtDateBirth").Text = "1990";
        Assert.Equal(new[] { "PIET JANSSENS" }, Rows(view));
        filter.ClearFilter();
        Ui.Find<TextBox>(filter, "txtAdres").Text = "station";
        Assert.Equal(new[] { "AN MAES" }, Rows(view));
        filter.ClearFilter();
        Assert.Equal(4, view.Items.Count);

        Ui.Find<CheckBox>(filter, "chkMale").Checked = false;
        Assert.Equal(new[] { "AN MAES", "ELS CLAES" }, Rows(view));
        Ui.Find<CheckBox>(filter, "chkMale").Checked = true;
        Assert.Equal(4, view.Items.Count);

        // Every archive was saved today, so a latest date of yesterday hides all of them.
        Ui.Find<DateTimePicker>(filter, "dateMeasurementMax").Value = DateTime.Today.AddDays(-1);
        Assert.Empty(view.Items);
        filter.ClearFilter();

        filter.IsVisibleErrors = false;
        Assert.DoesNotContain("ELS CLAES", Rows(view));
        filter.IsVisibleErrors = true;

        // Column clicks sort ascending, then descending.
        Ui.Raise(view, "OnColumnClick", new ColumnClickEventArgs(2));
        // Column 2 is the birth year: 1975, 1980, 1985, 1990 ascending.
        Assert.Equal(new[] { "ELS CLAES", "JAN PEETERS", "AN MAES", "PIET JANSSENS" }, Rows(view));
        Ui.Raise(view, "OnColumnClick", new ColumnClickEventArgs(2));
        Assert.Equal(new[] { "PIET JANSSENS", "AN MAES", "JAN PEETERS", "ELS CLAES" }, Rows(view));
        // A new column starts ascending again, here sorting by name.
        Ui.Raise(view, "OnColumnClick", new ColumnClickEventArgs(0));
        Assert.Equal(new[] { "AN MAES", "ELS CLAES", "JAN PEETERS", "PIET JANSSENS" }, Rows(view));

        int chosen = 0;
        filter.SelectedMeasurementChanged += (s, e) => chosen++;
        // After the name sort, row 1 is Els Claes.
        view.Items[1].Selected = true;
        Ui.Raise(view, "OnMouseDoubleClick", new MouseEventArgs(MouseButtons.Left, 2, 5, 5, 0));
        Ui.Raise(view, "OnKeyDown", new KeyEventArgs(Keys.Enter));
        // The double-click and the Enter key each raise SelectedMeasurementChanged once.
        Assert.Equal(2, chosen);
        using (var selected = filter.SelectedMeasurement)
            Assert.Equal("Claes", selected.Client.LastName);

        // Delete asks first: No keeps the archive, Yes deletes it through the list.
        var file = ((Measurement.Info)view.Items[1].Tag).FileName;
        // The answering timer is disposed when the block ends, so it cannot click a later prompt.
        using (Ui.Answer("btnNo"))
            Ui.Raise(view, "OnKeyDown", new KeyEventArgs(Keys.Delete));
        Assert.True(File.Exists(file));
        using (Ui.Answer("btnYes"))
            filter.DeleteSelectedRecord();
        Assert.False(File.Exists(file));
        Assert.Equal(3, list.Count);
        Assert.DoesNotContain("ELS CLAES", Rows(view));

        filter.IsVisibleColAddress = false;
        Assert.False(filter.IsVisibleColAddress);
        Assert.False(Ui.Find<TextBox>(filter, "txtAdres").Visible);
        filter.IsVisibleColBirthDay = false;
        Assert.False(Ui.Find<TextBox>(filter, "txtDateBirth").Visible);
        filter.IsVisibleColSex = false;
        // Hiding the sex column gives it zero width, and the matching filter boxes are expected to
        // be hidden with their columns.
        Assert.Equal(0, view.Columns[3].Width);
        filter.IsVisibleColSex = true;
        Assert.True(filter.IsVisibleColSex);

        // A bulk add carries no Info; the rows are rebuilt.
        MeasurementTests.Make("Mia", "Wouters").SaveAs(Path.Combine(folder, "Wouters.c8z"));
        // This makes three archives plus Wouters, so four rows are expected.
        list.Add(new[] { Measurement.GetInfo(Path.Combine(folder, "Wouters.c8z")) });
        Assert.Contains("MIA WOUTERS", Rows(view));
        Assert.Equal(4, view.Items.Count);
    }

    [Fact]
    public void EmptyListShowsNoRowsAndItsFirstMeasurementChangesInPlace()
    {
        TestSettings.Use();
        var filter = new MeasuermentFilter { Dock = DockStyle.Fill };
        using var form = Ui.Host(filter);
        // The control is expected to show three sample rows before a list is attached.
        var view = Ui.Find<ListView>(filter, "listView");
        // Before a list is attached the sample rows show; deleting one asks nothing and deletes nothing.
        view.Items[0].Selected = true;
        // No prompt is expected here; the using block still stops the timer.
        using (Ui.Answer("btnYes"))
            filter.DeleteSelectedRecord();
        Assert.Equal(3, view.Items.Count);

        var list = new MeasurementList(TestSettings.NewFolder());
        filter.MeasurementList = list;
        Assert.Empty(view.Items);

        using var m = MeasurementTests.Make("Lotte", "Vermeulen");
        m.Save();
        list.Add(m);
        m.Client.LastName = "Peeters";
        m.Save();
        // The same measurement is added again after a rename, and a single row with the new name
        // is expected, so the entry is updated in place.
        list.Add(m);
        Assert.Equal(new[] { "LOTTE PEETERS" }, Rows(view));
    }

    [Fact]
    public void OutlineViewDrawsTheEdgesAndMeasuresAtTheSlider()
    {
        TestSettings.Use();
        using var m = MeasurementTests.Make("Jan", "Peeters");
        // Heights are given in millimetres; the graph is expected to plot in metres, so Shoulder
        // at 1500 is expected at y 1.5.
        m.BodyDimensions.ShoulderHeight = 1500;
        m.BodyDimensions.SternumHeight = 1300;
        m.BodyDimensions.WaistHeight = 1050;
        m.BodyDimensions.ButtocksHeight = 900;
        var view = new AntroP
        {
            Data = m,
            CoronalEdge = new EdgePolyLine(new[] { 0.35, 0.05 }, 0, 1800),
            SagittalEdge = new EdgePolyLine(new[] { 0.25, 0.02 }, 0, 1800)
        };
        using var form = Ui.Host(view);
        view.RefreshData();
        // Rebuilt with the same data, the slider keeps its value and its lines are drawn again.
        view.RefreshData();

        var front = Ui.Find<ZedGraph.ZedGraphControl>(view, "zedGraphFront").GraphPane;
        var side = Ui.Find<ZedGraph.ZedGraphControl>(view, "zedGraphSide").GraphPane;
        Assert.Equal(new[] { "LEFT", "RIGHT", "Shoulder", "Sternum", "Waist", "Buttocks", "slider", "sliderstip" }, front.CurveList.Select(c => c.Label.Text).ToArray());
        Assert.Equal(new[] { "SAGITTAL", "Indentation", "slider", "sliderstip" }, side.CurveList.Select(c => c.Label.Text).ToArray());
        Assert.Equal(180, front.CurveList["LEFT"].Points.Count);
        // The test expects the outline width to be 0.35 - 0.05 × h with h in metres; point 50 of
        // 180 over 0 to 1800 mm lies at 0.5 m, and the left edge sits at minus half that width.
        Assert.Equal(-(0.35 - 0.05 * 0.5) / 2, front.CurveList["LEFT"].Points[50].X, 9);
        Assert.Equal(1.5, front.CurveList["Shoulder"].Points[0].Y, 9);
        // Front and side graphs share the same vertical scale.
        Assert.Equal(front.YAxis.Scale.Max, side.YAxis.Scale.Max);

        var slider = Ui.Find<TrackBar>(view, "slider");
        // A slider value of 1000 mm is expected to read H 100.0 in centimetres, and B to be (0.35
        // - 0.05) × 1000 / 10 = 30.0.
        slider.Value = 1000;
        Assert.Equal("H: 100.0 B: " + ((0.35 - 0.05) * 1000 / 10).ToString("F1"), Ui.Find<Label>(view, "lblW").Text);
        Assert.StartsWith(" D: ", Ui.Find<Label>(view, "lblD").Text);
        Assert.Equal(1.0, front.CurveList["slider"].Points[0].Y, 9);
        // The width bar spans the outline, half the width on either side of the centre.
        Assert.Equal(-(0.35 - 0.05) / 2, front.CurveList["sliderstip"].Points[0].X, 9);
        Assert.Equal((0.35 - 0.05) / 2, front.CurveList["sliderstip"].Points[1].X, 9);
        Assert.NotNull(view.ImgFront);
    }
}
