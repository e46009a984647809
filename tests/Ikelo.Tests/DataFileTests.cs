/*
 * Checks how DataFile reads and writes the measurement XML. Load writes a document with a chosen
 * Version attribute, gender text and extra elements into a new folder, then opens it with
 * DataFile. The facts cover parsing for each version, saving back, the culture used for numbers,
 * damaged edge data and the dirty flag. Each test builds its own file, so the tests share no data
 * file.
 */
using System.Globalization;
using telmeren.Ikelo.Data;

namespace telmeren.Ikelo.Tests;

public class DataFileTests
{
    /// <summary>
    /// Fixed body measurements placed in every document; the round trip later expects SternumHeight
    /// 1300 from here.
    /// </summary>
    private const string Antro = "<Antro><Weight>70.5</Weight><Length>1800</Length><ShoulderHeight>1500</ShoulderHeight><ShoulderWidth>400</ShoulderWidth><SternumHeight>1300</SternumHeight><SternumWidth>300</SternumWidth><WaistHeight>1000</WaistHeight><WaistWidth>280</WaistWidth><HipHeight>900</HipHeight><HipWidth>350</HipWidth><ButtocksHeight>850</ButtocksHeight><ButtocksWidth>360</ButtocksWidth><Kyphosis>1</Kyphosis><Lordosis>2</Lordosis></Antro>";

    /// <summary>
    /// A null version leaves out the Version attribute entirely. measurementExtra goes inside
    /// Measurement, rest follows the Antro block, and rootAttributes are copied onto the Data
    /// element as written.
    /// </summary>
    private static DataFile Load(int? version, string gender, string measurementExtra = "", string rest = "", string rootAttributes = "")
    {
        string versionAttribute = version == null ? "" : $" Version=\"{version}\"";
        // The string is verbatim, so Remarks holds a literal backslash-r backslash-n; the tests
        // expect a real CR LF back, so reading turns that escape into a line break.
        string xml = $@"<Data{versionAttribute}{rootAttributes}>
  <Measurement><ProgramName>P</ProgramName><ProgramVersion>1.2</ProgramVersion><LabviewVersion>3.4</LabviewVersion><Error>True</Error><Remark>r</Remark>{measurementExtra}</Measurement>
  <Client><FirstName>An</FirstName><LastName>Vos</LastName><DateBirth>1990-03-04</DateBirth><Gender>{gender}</Gender><Street>S</Street><Number>1</Number><PostCode>2</PostCode><City>C</City><Country>B</Country><Remarks>a\r\nb</Remarks></Client>
  {Antro}{rest}
</Data>";
        // A new folder for each load keeps Save in one test from overwriting another test's file.
        string path = Path.Combine(TestSettings.NewFolder(), "data.xml");
        File.WriteAllText(path, xml);
        return new DataFile(path);
    }

    [Fact]
    public void EachVersionParsesAndSaveWritesVersionThree()
    {
        // With no Version attribute the file reads as version 0, and the text "vrouw" maps to
        // female.
        var v0 = Load(null, "vrouw");
        Assert.Equal(0, v0.Version);
        Assert.Equal("An Vos", v0.Client.Name);
        Assert.Equal(Gender.Values.genderFEMALE, v0.Client.Gender.Value);
        Assert.Equal(70.5, v0.Antro.Weight);
        Assert.True(v0.Error);
        Assert.False(v0.Client.IsNew);

        // Version 1 takes the gender as a number, where "1" reads as female.
        var v1 = Load(1, "1");
        Assert.Equal(Gender.Values.genderFEMALE, v1.Client.Gender.Value);
        Assert.Equal("a\r\nb", v1.Client.Remarks);

        var v2 = Load(2, "genderMALE", "<Checked>True</Checked><Special>True</Special>");
        Assert.True(v2.Checked);
        Assert.True(v2.Special);

        var v3 = Load(3, "0", "<ErrorWeight>True</ErrorWeight>",
            "<Edges><Sagittal min=\"900\" max=\"100\">0.1;0.2</Sagittal><Coronal min=\"0\" max=\"1000\">0.5</Coronal></Edges>");
        Assert.True(v3.ErrorWeight);
        Assert.False(v3.ErrorPosture);
        // Sagittal is written with min 900 and max 100, yet Range.Min is 100 and, after saving,
        // Range.Max is 900, so the ends are put in order; the single Coronal coefficient 0.5 gives
        // 0.5 at any x.
        Assert.Equal(100, v3.SagittalEdge.Range.Min);
        Assert.Equal(0.5, v3.CoronalEdge.PolyLine.Evaluate(3));

        v3.Client.City = "Aalst";
        v3.ErrorPosture = true;
        // Save writes version 3 and keeps the unchanged values: Checked, the edge text "0.1;0.2",
        // Antro values and the remark's line break.
        v3.Save();
        var again = new DataFile(v3.FileName);
        Assert.Equal(3, again.Version);
        Assert.Equal("Aalst", again.Client.City);
        Assert.True(again.ErrorPosture);
        Assert.True(again.Checked == v3.Checked);
        Assert.Equal("0.1;0.2", again.SagittalEdge.PolyLine.ToString());
        Assert.Equal(900, again.SagittalEdge.Range.Max);
        Assert.Equal(1300, again.Antro.SternumHeight);
        Assert.Equal("a\r\nb", again.Client.Remarks);
    }

    /// <summary>
    /// In version 0, "m" is male, "0" is female and any unrecognised text falls back to male.
    /// </summary>
    [Theory]
    [InlineData("m", Gender.Values.genderMALE)]
    [InlineData("0", Gender.Values.genderFEMALE)]
    [InlineData("unknown", Gender.Values.genderMALE)]
    public void VersionZeroGenderTexts(string text, Gender.Values expected)
    {
        Assert.Equal(expected, Load(0, text).Client.Gender.Value);
    }

    [Fact]
    public void CultureFollowsAttributeThenVersionThenSeparators()
    {
        // A CultureInfo attribute on the root is used first, even in a version 1 file.
        Assert.Equal("fr-FR", Load(1, "0", rootAttributes: " CultureInfo=\"fr-FR\"").CultureInfo.Name);
        // Without that attribute, version 2 and older read numbers as nl-BE with "." as the
        // decimal separator and "," for groups.
        var old = Load(2, "0").CultureInfo;
        Assert.Equal("nl-BE", old.Name);
        Assert.Equal(".", old.NumberFormat.NumberDecimalSeparator);
        Assert.Equal(",", old.NumberFormat.NumberGroupSeparator);
        // Version 3 with no attributes uses the invariant culture.
        Assert.Equal(CultureInfo.InvariantCulture.Name, Load(3, "0").CultureInfo.Name);
        var separators = Load(3, "0", rootAttributes: " NumberDecimalSeparator=\";\" NumberGroupSeparator=\" \"").CultureInfo;
        Assert.Equal(";", separators.NumberFormat.NumberDecimalSeparator);
        Assert.Equal(" ", separators.NumberFormat.NumberGroupSeparator);
        // The separator attributes win over the culture named beside them.
        Assert.Equal(";", Load(3, "0", rootAttributes: " CultureInfo=\"fr-FR\" NumberDecimalSeparator=\";\"").CultureInfo.NumberFormat.NumberDecimalSeparator);
    }

    [Fact]
    public void DamagedEdgesClearBoth()
    {
        // Only Coronal has an unreadable min ("x"), yet both edges come back null.
        var d = Load(3, "0", rest: "<Edges><Sagittal min=\"0\" max=\"1\">0.1</Sagittal><Coronal min=\"x\" max=\"1\">0.5</Coronal></Edges>");
        Assert.Null(d.SagittalEdge);
        Assert.Null(d.CoronalEdge);
        // The rest of the file still loads.
        Assert.Equal("An Vos", d.Client.Name);
        // A file without an Edges element leaves SagittalEdge null.
        Assert.Null(Load(3, "0").SagittalEdge);
    }

    [Fact]
    public void RemarkAndErrorFlagsMarkTheFile()
    {
        var d = Load(3, "0");
        // Clearing Error and assigning the Remark already loaded leave the file clean; setting
        // ErrorWeight also sets Error and marks the file dirty.
        d.Error = false;
        d.Remark = "r";
        Assert.False(d.IsDirty);
        d.ErrorWeight = true;
        Assert.True(d.Error);
        Assert.True(d.IsDirty);
    }
}
