// The library's one short example: the host's part of showing the measurements of this station.
using telmeren.Ikelo;
using telmeren.Ikelo.Controls;
using telmeren.Ikelo.Data;

// The shipped config.xml and calibration file go into the settings folder when none is there.
foreach (var name in new[] { "config.xml", "calibration.cal" })
{
    string target = Path.Combine(Settings.Default.SettingsFolder, name);
    if (!File.Exists(target))
        File.Copy(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, name), target);
}
Ikelo.Config = Settings.Default.Config;

var filter = new MeasuermentFilter { Dock = DockStyle.Fill };
var outline = new AntroP { Dock = DockStyle.Right, Visible = false };
var form = new Form { Text = "Metingen", Width = 1400, Height = 600 };
form.Controls.Add(filter);
form.Controls.Add(outline);
filter.MeasurementList = new MeasurementList(Settings.Default.DataFolder);

// The outline of the measurement chosen (double click or Enter), from its data file's edges.
filter.SelectedMeasurementChanged += (sender, e) =>
{
    var m = filter.SelectedMeasurement;
    if (m == null)
        return;
    outline.Data = m;
    outline.CoronalEdge = m.DataFile.CoronalEdge;
    outline.SagittalEdge = m.DataFile.SagittalEdge;
    outline.Visible = outline.CoronalEdge != null && outline.SagittalEdge != null;
    if (outline.Visible)
        outline.RefreshData();
};

Application.Run(form);
