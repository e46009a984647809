/*
 * Draws a front view and a side view of an outline in two ZedGraph panes, and lets a track bar
 * pick a height at which width and depth are read off. The front view mirrors the width from
 * CoronalEdge about x = 0, and the side view plots the positions from SagittalEdge. RefreshData
 * must run first, once CoronalEdge, SagittalEdge and Data are set. It samples both edges, gives
 * the front pane equal aspect and gives the side pane the same vertical range. It then draws the
 * reference height lines and a line through the sagittal edge at sternum and buttocks height, and
 * sets and centres the track bar. Each track bar change replaces the curves labelled "slider" and
 * "sliderstip" in both panes and rewrites the H, B and D labels.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using telmeren.Ikelo.Core;
using telmeren.Math.Geometry;
using telmeren.Math.Geometry.D2;
using ZedGraph;
using Point = telmeren.Math.Geometry.D2.Point;
using Line = telmeren.Math.Geometry.D2.Line;

namespace telmeren.Ikelo.Controls;

public class AntroP : System.Windows.Forms.UserControl
{
    private IContainer? components = null;
    /// <summary>
    /// Shows the D readout, the depth at the track bar height times 100.
    /// </summary>
    private System.Windows.Forms.Label lblD;
    private System.Windows.Forms.Label label2;
    private System.Windows.Forms.Label label1;
    /// <summary>
    /// Shows the H and B readouts: the track bar value divided by 10 and the width divided by 10.
    /// </summary>
    private System.Windows.Forms.Label lblW;
    private ZedGraph.ZedGraphControl zedGraphFront;
    private ZedGraph.ZedGraphControl zedGraphSide;
    /// <summary>
    /// Value is the selected height times 1000; RefreshData sets its range from the front pane's
    /// vertical scale.
    /// </summary>
    private System.Windows.Forms.TrackBar slider;

    /// <summary>
    /// Hides the axes, titles, legends and chart borders on both panes, so only the drawn curves
    /// show.
    /// </summary>
    public AntroP()
    {
        InitializeComponent();
        this.zedGraphFront.GraphPane.XAxis.IsVisible = false;
        this.zedGraphFront.GraphPane.YAxis.IsVisible = false;
        this.zedGraphFront.GraphPane.Title.IsVisible = false;
        this.zedGraphFront.GraphPane.Legend.IsVisible = false;
        this.zedGraphFront.GraphPane.Chart.Border.IsVisible = false;
        this.zedGraphSide.GraphPane.XAxis.IsVisible = false;
        this.zedGraphSide.GraphPane.YAxis.IsVisible = false;
        this.zedGraphSide.GraphPane.Title.IsVisible = false;
        this.zedGraphSide.GraphPane.Legend.IsVisible = false;
        this.zedGraphSide.GraphPane.Chart.Border.IsVisible = false;
    }

    /// <summary>
    /// PolyLine.Evaluate(-h) gives the full width at height h, and the front view draws half of it
    /// on each side of x = 0. It must be set before RefreshData or any track bar change.
    /// </summary>
    public Core.EdgePolyLine CoronalEdge { get; set; }

    /// <summary>
    /// PolyLine.Evaluate(-h) gives the side-view x position at height h; Range bounds the sampling
    /// in RefreshData.
    /// </summary>
    public Core.EdgePolyLine SagittalEdge { get; set; }

    /// <summary>
    /// Supplies the shoulder, sternum, waist and buttocks heights, which are divided by 1000 before
    /// they are used as pane coordinates.
    /// </summary>
    public Data.Measurement Data { get; set; }

    /// <summary>
    /// Renders the front pane as it currently stands, track bar markers included.
    /// </summary>
    public System.Drawing.Image ImgFront
    {
        get { return this.zedGraphFront.GetImage(); }
    }

    public System.Drawing.Image ImgSide
    {
        get { return this.zedGraphSide.GetImage(); }
    }

    /// <summary>
    /// Hides the inherited property, so the panes are recoloured only when it is set through an
    /// AntroP reference. Set through a base-typed reference, it changes only the control's own
    /// background.
    /// </summary>
    public new System.Drawing.Color BackColor
    {
        get { return base.BackColor; }
        set
        {
            base.BackColor = value;
            this.zedGraphFront.GraphPane.Chart.Fill.Brush = new SolidBrush(value);
            this.zedGraphFront.GraphPane.Fill.Color = value;
            this.zedGraphFront.Refresh();

            this.zedGraphSide.GraphPane.Chart.Fill.Brush = new SolidBrush(value);
            this.zedGraphSide.GraphPane.Fill.Color = value;
            this.zedGraphSide.Refresh();
        }
    }

    /// <summary>
    /// Reads CoronalEdge, SagittalEdge and Data, so all three must be set before the track bar can
    /// move.
    /// </summary>
    private void slider_ValueChanged(object sender, EventArgs e)
    {
        // Example: a Value of 1250 gives h = 1.25, and the H label shows 125.0.
        double h = this.slider.Value / 1000.0f;
        double min = this.zedGraphFront.GraphPane.XAxis.Scale.Min;
        double max = this.zedGraphFront.GraphPane.XAxis.Scale.Max;

        // Remove previous item and tip
        if (this.zedGraphFront.GraphPane.CurveList.IndexOf("slider") != -1) {
            this.zedGraphFront.GraphPane.CurveList.RemoveAt(this.zedGraphFront.GraphPane.CurveList.IndexOf("slider"));
        }
        // Curves are found by label, so the old markers must go before new ones with the same
        // label are added; otherwise every move would leave another line behind.
        if (this.zedGraphFront.GraphPane.CurveList.IndexOf("sliderstip") != -1) {
            this.zedGraphFront.GraphPane.CurveList.RemoveAt(this.zedGraphFront.GraphPane.CurveList.IndexOf("sliderstip"));
        }
        // Slider
        LineItem LI = this.zedGraphFront.GraphPane.AddCurve("slider", new PointPairList()
        {
            new PointPair(min, h),
            new PointPair(max, h)
        }, Color.FromArgb(255, 171, 89), SymbolType.None);
        LI.Line.Width = 1.5f;
        LI.Line.Style = System.Drawing.Drawing2D.DashStyle.DashDot;
        LI.Line.DashOn = 2;

        // Width stip
        LineItem LIH = this.zedGraphFront.GraphPane.AddCurve("sliderstip", new PointPairList()
        {
            new PointPair(-CoronalEdge.PolyLine.Evaluate(-h) / 2, h),
            new PointPair(CoronalEdge.PolyLine.Evaluate(-h) / 2, h)
        }, Color.FromArgb(255, 171, 89), SymbolType.None);
        LIH.Line.Width = 3f;
        // The width stip runs from -w/2 to w/2, where w is the coronal width at h; with w = 0.32
        // it spans -0.16 to 0.16.
        this.zedGraphFront.Refresh();
        // Update W
        this.lblW.Text = "H: " + (this.slider.Value / 10.0f).ToString("F1") + " B: " + (getWidth(h) / 10.0).ToString("F1");
        // B is getWidth(h) / 10, which is Evaluate(-h) * 100, so a width of 0.32 shows as B: 32.0.
        this.lblW.Refresh();

        // Depth plane
        double sternumHeight = this.Data.BodyDimensions.SternumHeight;
        double buttockHeight = this.Data.BodyDimensions.ButtocksHeight;
        // Equal heights would give two identical points and no defined line, so the sternum height
        // is raised by 0.1, before the /1000 scaling, to keep the points apart.
        if (buttockHeight == sternumHeight) {
            sternumHeight = buttockHeight + 0.1;
        }
        // PH and the sternum point both lie on the sagittal edge; LINE runs through them and is
        // the reference that depth is measured from.
        Point PH = new Point(
            this.SagittalEdge.PolyLine.Evaluate(-buttockHeight / 1000.0), buttockHeight / 1000.0);
        Line LINE = Line.FromPoints(new Point(
            this.SagittalEdge.PolyLine.Evaluate(-sternumHeight / 1000.0), sternumHeight / 1000.0), PH);

        // Remove previous item and tip
        if (this.zedGraphSide.GraphPane.CurveList.IndexOf("slider") != -1) {
            this.zedGraphSide.GraphPane.CurveList.RemoveAt(this.zedGraphSide.GraphPane.CurveList.IndexOf("slider"));
        }
        if (this.zedGraphSide.GraphPane.CurveList.IndexOf("sliderstip") != -1) {
            this.zedGraphSide.GraphPane.CurveList.RemoveAt(this.zedGraphSide.GraphPane.CurveList.IndexOf("sliderstip"));
        }
        // Slider
        LineItem LIS = this.zedGraphSide.GraphPane.AddCurve("slider", new PointPairList()
        {
            new PointPair(this.SagittalEdge.PolyLine.Evaluate(-h), h), new PointPair(this.zedGraphSide.GraphPane.XAxis.Scale.Max, h)
        }, Color.FromArgb(255, 171, 89), SymbolType.None);
        // The side marker runs from the sagittal edge at h to the right end of the side x axis.
        LIS.Line.Width = 1.5f;
        LIS.Line.Style = System.Drawing.Drawing2D.DashStyle.DashDot;
        LIS.Line.DashOn = 2;

        // Depth
        Point slider = new Point(this.SagittalEdge.PolyLine.Evaluate(-h), h);
        // The depth stip joins the edge point at h to the closest point on LINE. D is their
        // distance times 100, so a distance of 0.035 shows as D: 3.5.
        Point intersect = LINE.ClosestPoint(slider);

        // Depth stip
        LineItem LID = this.zedGraphSide.GraphPane.AddCurve("sliderstip", new PointPairList()
        {
            new PointPair(slider.X, slider.Y), new PointPair(intersect.X, intersect.Y)
        }, Color.FromArgb(255, 171, 89), SymbolType.None);
        LID.Line.Width = 3f;
        this.zedGraphSide.Refresh();

        // Update D
        this.lblD.Text = " D: " + (slider.DistanceTo(intersect) * 100.0).ToString("F1");
        this.lblD.Refresh();
    }

    /// <summary>
    /// The order of steps matters here, because the reference lines, the indentation line and the
    /// track bar range all read axis scales computed earlier in this method.
    /// </summary>
    public void RefreshData()
    {
        // Clearing every curve also drops the old track bar markers; the handler call at the end
        // draws new ones.
        this.zedGraphFront.GraphPane.CurveList.Clear();
        this.zedGraphSide.GraphPane.CurveList.Clear();
        PointPairList LEFT = new PointPairList();
        PointPairList RIGHT = new PointPairList();
        PointPairList SAGITTAL = new PointPairList();
        double SagittalDepth;
        // Samples every 10 units from Range.Min up to but not including Range.Max, and divides by
        // 1000 for the pane. For example, a range of 800 to 1500 gives 70 samples, from h = 0.8 to
        // h = 1.49.
        for (double i = this.CoronalEdge.Range.Min; i < this.CoronalEdge.Range.Max; i += 10) {
            double h = i / 1000.0;
            // Half the width goes on each side of x = 0, which makes the front outline
            // mirror-symmetric.
            double x1 = -this.CoronalEdge.PolyLine.Evaluate(-h) / 2;
            double x2 = this.CoronalEdge.PolyLine.Evaluate(-h) / 2;
            LEFT.Add(x1, h);
            RIGHT.Add(x2, h);
        }

        SagittalDepth = 0;
        for (double i = this.SagittalEdge.Range.Min; i < this.SagittalEdge.Range.Max; i += 10) {
            double h = i / 1000.0;
            double d = this.SagittalEdge.PolyLine.Evaluate(-h);
            SagittalDepth += d;
            SAGITTAL.Add(d, h);
        }

        // Mean of the sampled sagittal positions, used to centre the side view; with no samples
        // this is 0.0 / 0, which gives NaN.
        SagittalDepth /= SAGITTAL.Count;

        LineItem lLEFT = this.zedGraphFront.GraphPane.AddCurve("LEFT", LEFT, Color.Red, SymbolType.None);
        LineItem lRIGHT = this.zedGraphFront.GraphPane.AddCurve("RIGHT", RIGHT, Color.Red, SymbolType.None);
        LineItem lSAGITTAL = this.zedGraphSide.GraphPane.AddCurve("SAGITTAL", SAGITTAL, Color.Green,
            SymbolType.None);

        lLEFT.Line.Width = lRIGHT.Line.Width = lSAGITTAL.Line.Width = 5f;

        this.zedGraphFront.GraphPane.AxisChange();
        // Only the front pane gets equal aspect; the side pane's x range is set by hand below.
        AxisEqual(this.zedGraphFront.GraphPane);
        this.zedGraphSide.GraphPane.AxisChange();

        // The side pane takes the front pane's vertical range, so both panes span the same heights
        // that the shared track bar selects.
        this.zedGraphSide.GraphPane.YAxis.Scale.Min = this.zedGraphFront.GraphPane.YAxis.Scale.Min;
        this.zedGraphSide.GraphPane.YAxis.Scale.Max = this.zedGraphFront.GraphPane.YAxis.Scale.Max;

        // The side x axis spans 0.4 centred on the mean depth; a mean of 0.15 gives -0.05 to 0.35.
        this.zedGraphSide.GraphPane.XAxis.Scale.Min = -0.2 + SagittalDepth;
        this.zedGraphSide.GraphPane.XAxis.Scale.Max = 0.2 + SagittalDepth;

        this.zedGraphFront.Refresh();
        this.zedGraphSide.Refresh();

        // These lines are added after the scales are fixed, so their ends match the final x range.
        // Each one spans the whole axis at a height taken from Data.
        this.zedGraphFront.GraphPane.AddCurve("Shoulder", new PointPairList()
        {
            new PointPair(this.zedGraphFront.GraphPane.XAxis.Scale.Min, this.Data.BodyDimensions.ShoulderHeight / 1000.0),
            new PointPair(this.zedGraphFront.GraphPane.XAxis.Scale.Max, this.Data.BodyDimensions.ShoulderHeight / 1000.0)
        }, Color.LightGray);

        this.zedGraphFront.GraphPane.AddCurve("Sternum", new PointPairList()
        {
            new PointPair(this.zedGraphFront.GraphPane.XAxis.Scale.Min, this.Data.BodyDimensions.SternumHeight / 1000.0),
            new PointPair(this.zedGraphFront.GraphPane.XAxis.Scale.Max, this.Data.BodyDimensions.SternumHeight / 1000.0)
        }, Color.LightGray);

        this.zedGraphFront.GraphPane.AddCurve("Waist", new PointPairList()
        {
            new PointPair(this.zedGraphFront.GraphPane.XAxis.Scale.Min, this.Data.BodyDimensions.WaistHeight / 1000.0),
            new PointPair(this.zedGraphFront.GraphPane.XAxis.Scale.Max, this.Data.BodyDimensions.WaistHeight / 1000.0)
        }, Color.LightGray);

        this.zedGraphFront.GraphPane.AddCurve("Buttocks", new PointPairList()
        {
            new PointPair(this.zedGraphFront.GraphPane.XAxis.Scale.Min, this.Data.BodyDimensions.ButtocksHeight / 1000.0),
            new PointPair(this.zedGraphFront.GraphPane.XAxis.Scale.Max, this.Data.BodyDimensions.ButtocksHeight / 1000.0)
        }, Color.LightGray);

        double sternumHeight = this.Data.BodyDimensions.SternumHeight;
        double buttockHeight = this.Data.BodyDimensions.ButtocksHeight;
        if (buttockHeight == sternumHeight) {
            sternumHeight = buttockHeight + 0.1;
        }
        Point PH = new Point(
            this.SagittalEdge.PolyLine.Evaluate(-buttockHeight / 1000.0), buttockHeight / 1000.0);
        Line LINE = Line.FromPoints(new Point(
            this.SagittalEdge.PolyLine.Evaluate(-sternumHeight / 1000.0), sternumHeight / 1000.0), PH);

        // The value EvalutateY returns is used as LINE's x at the given y, so this draws the
        // sternum-buttocks line across the side pane's full vertical range.
        this.zedGraphSide.GraphPane.AddCurve("Indentation", new PointPairList()
        {
            new PointPair(LINE.EvalutateY(this.zedGraphSide.GraphPane.YAxis.Scale.Min),
                this.zedGraphSide.GraphPane.YAxis.Scale.Min),
            new PointPair(LINE.EvalutateY(this.zedGraphSide.GraphPane.YAxis.Scale.Max),
                this.zedGraphSide.GraphPane.YAxis.Scale.Max)
        }, Color.LightGray);

        this.zedGraphFront.Refresh();
        this.zedGraphSide.Refresh();

        // The track bar limits are the front vertical scale times 1000, truncated to int; a scale
        // of 0.5 to 2.0 gives 500 to 2000 and a middle of 1250.
        this.slider.Maximum = (int)(this.zedGraphFront.GraphPane.YAxis.Scale.Max * 1000);
        this.slider.Minimum = (int)(this.zedGraphFront.GraphPane.YAxis.Scale.Min * 1000);
        // Changing Value raises ValueChanged, which draws the slider and tip lines and fills the
        // labels. An unchanged Value raises nothing, so the handler is called directly.
        int middle = (this.slider.Maximum + this.slider.Minimum) / 2;
        if (this.slider.Value == middle)
            slider_ValueChanged(this.slider, EventArgs.Empty);
        else
            this.slider.Value = middle;
    }

    /// <summary>
    /// Returns the width at h times 1000, the inverse of the /1000 applied to heights; any
    /// exception from Evaluate becomes NaN.
    /// </summary>
    private double getWidth(double h)
    {
        try {
            return this.CoronalEdge.PolyLine.Evaluate(-h) * 1000.0;
        } catch {
            return Double.NaN;
        }
    }

    private double getDepth(double h)
    {
        try {
            return this.SagittalEdge.PolyLine.Evaluate(-this.Data.BodyDimensions.WaistHeight) -
                   this.SagittalEdge.PolyLine.Evaluate(-h);
        } catch {
            return Double.NaN;
        }
    }

    /// <summary>
    /// Make the graphPane have an equal aspect ratio.
    /// </summary>
    /// <param name="graphPane">The GraphPane object to change</param>
    private void AxisEqual(GraphPane graphPane)
    {
        // AxisChange runs first, so the ratios below start from ZedGraph's automatic ranges.
        graphPane.AxisChange();

        // Axis units per pixel of the pane rectangle, first for x and then for y.
        double curRatio = (graphPane.XAxis.Scale.Max - graphPane.XAxis.Scale.Min) / graphPane.Rect.Width;
        double newRatio = (graphPane.YAxis.Scale.Max - graphPane.YAxis.Scale.Min) / graphPane.Rect.Height;

        // The axis with fewer units per pixel is widened about its centre until it matches the
        // other. Example: an x span of 0.4 over 400 px gives 0.001 and a y span of 1.0 over 500 px
        // gives 0.002. The x span then becomes 400 * 0.002 = 0.8, so Min and Max each move out by
        // 0.2.
        if (curRatio > newRatio) {
            double minScale = graphPane.YAxis.Scale.Min;
            double maxScale = graphPane.YAxis.Scale.Max;
            double HeightScale = maxScale - minScale;
            double newHeightScale = graphPane.Rect.Height * curRatio;
            graphPane.YAxis.Scale.Min -= (newHeightScale - HeightScale) / 2;
            graphPane.YAxis.Scale.Max += (newHeightScale - HeightScale) / 2;
        } else if (newRatio > curRatio) {
            double minScale = graphPane.XAxis.Scale.Min;
            double maxScale = graphPane.XAxis.Scale.Max;
            double WidthScale = maxScale - minScale;
            double newWidthScale = graphPane.Rect.Width * newRatio;
            graphPane.XAxis.Scale.Min -= (newWidthScale - WidthScale) / 2;
            graphPane.XAxis.Scale.Max += (newWidthScale - WidthScale) / 2;
        }

        // PickScale recomputes tick steps and label format for the adjusted ranges; the Graphics
        // comes from zedGraphFront, the only pane this method is given.
        float scaleFactor = graphPane.CalcScaleFactor();
        using Graphics graphics = this.zedGraphFront.CreateGraphics();
        graphPane.XAxis.Scale.PickScale(graphPane, graphics, scaleFactor);
        graphPane.YAxis.Scale.PickScale(graphPane, graphics, scaleFactor);
    }

    /// <summary>
    /// Clean up any resources being used.
    /// </summary>
    /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
    protected override void Dispose(bool disposing)
    {
        if (disposing && (components != null)) {
            components.Dispose();
        }

        base.Dispose(disposing);
    }

    #region Component Designer generated code

    /// <summary>
    /// Required method for Designer support - do not modify
    /// the contents of this method with the code editor.
    /// </summary>
    private void InitializeComponent()
    {
        this.components = new System.ComponentModel.Container();
        System.ComponentModel.ComponentResourceManager resources =
            new System.ComponentModel.ComponentResourceManager(typeof(AntroP));
        this.lblD = new System.Windows.Forms.Label();
        this.label2 = new System.Windows.Forms.Label();
        this.label1 = new System.Windows.Forms.Label();
        this.lblW = new System.Windows.Forms.Label();
        this.zedGraphFront = new ZedGraph.ZedGraphControl();
        this.zedGraphSide = new ZedGraph.ZedGraphControl();
        this.slider = new System.Windows.Forms.TrackBar();
        ((System.ComponentModel.ISupportInitialize)(this.slider)).BeginInit();
        this.SuspendLayout();
        // 
        // lblD
        // 
        resources.ApplyResources(this.lblD, "lblD");
        this.lblD.Name = "lblD";
        // 
        // label2
        // 
        resources.ApplyResources(this.label2, "label2");
        this.label2.Name = "label2";
        // 
        // label1
        // 
        resources.ApplyResources(this.label1, "label1");
        this.label1.Name = "label1";
        // 
        // lblW
        // 
        resources.ApplyResources(this.lblW, "lblW");
        this.lblW.Name = "lblW";
        // 
        // zedGraphFront
        // 
        this.zedGraphFront.IsAntiAlias = true;
        resources.ApplyResources(this.zedGraphFront, "zedGraphFront");
        this.zedGraphFront.Name = "zedGraphFront";
        this.zedGraphFront.ScrollGrace = 0D;
        this.zedGraphFront.ScrollMaxX = 0D;
        this.zedGraphFront.ScrollMaxY = 0D;
        this.zedGraphFront.ScrollMaxY2 = 0D;
        this.zedGraphFront.ScrollMinX = 0D;
        this.zedGraphFront.ScrollMinY = 0D;
        this.zedGraphFront.ScrollMinY2 = 0D;
        this.zedGraphFront.UseExtendedPrintDialog = true;
        // 
        // zedGraphSide
        // 
        this.zedGraphSide.IsAntiAlias = true;
        resources.ApplyResources(this.zedGraphSide, "zedGraphSide");
        this.zedGraphSide.Name = "zedGraphSide";
        this.zedGraphSide.ScrollGrace = 0D;
        this.zedGraphSide.ScrollMaxX = 0D;
        this.zedGraphSide.ScrollMaxY = 0D;
        this.zedGraphSide.ScrollMaxY2 = 0D;
        this.zedGraphSide.ScrollMinX = 0D;
        this.zedGraphSide.ScrollMinY = 0D;
        this.zedGraphSide.ScrollMinY2 = 0D;
        this.zedGraphSide.UseExtendedPrintDialog = true;
        // 
        // slider
        // 
        resources.ApplyResources(this.slider, "slider");
        this.slider.LargeChange = 20;
        this.slider.Maximum = 100;
        this.slider.Name = "slider";
        this.slider.TickStyle = System.Windows.Forms.TickStyle.None;
        this.slider.ValueChanged += new System.EventHandler(this.slider_ValueChanged);
        // 
        // AntroP
        // 
        resources.ApplyResources(this, "$this");
        this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
        this.Controls.Add(this.lblD);
        this.Controls.Add(this.label2);
        this.Controls.Add(this.label1);
        this.Controls.Add(this.lblW);
        this.Controls.Add(this.zedGraphFront);
        this.Controls.Add(this.zedGraphSide);
        this.Controls.Add(this.slider);
        this.Name = "AntroP";
        ((System.ComponentModel.ISupportInitialize)(this.slider)).EndInit();
        this.ResumeLayout(false);
        this.PerformLayout();
    }

    #endregion
}
