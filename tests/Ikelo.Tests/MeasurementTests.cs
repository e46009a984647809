/*
 * Tests the Measurement archive. Make builds a measurement with a fixed client and weight. The
 * facts save it to a .c8z zip holding data, config, calibration and images, open it again, edit it
 * in place, save a copy elsewhere, and check the file name built from the creation time and client
 * name. The constructor calls TestSettings.Use so that the data and settings folders are the test
 * ones.
 */
using Ionic.Zip;
using telmeren.Ikelo.Core;
using telmeren.Ikelo.Data;

namespace telmeren.Ikelo.Tests;

public class MeasurementTests
{
    public MeasurementTests() => TestSettings.Use();

    /// <summary>
    /// Gender keeps its default; error flags the measurement when asked.
    /// </summary>
    internal static Measurement Make(string first, string last, bool error = false)
    {
        var m = new Measurement();
        m.Client.FirstName = first;
        m.Client.LastName = last;
        m.Client.Street = "Kerkstraat";
        m.Client.Number = "12";
        m.Client.PostCode = "9000";
        m.Client.City = "Gent";
        m.Client.DateBirth = new DateTime(1980, 5, 17);
        m.BodyDimensions.Weight = 72.5;
        m.Error = error;
        return m;
    }

    [Fact]
    public void ArchiveSavesAndOpensAgain()
    {
        var m = Make("Jan", "Peeters");
        m.Client.Gender.Value = Gender.Values.genderFEMALE;
        m.ImageFrontLeft = TestSettings.Solid(8, 6, Color.Red);
        m.ImageFrontRight = TestSettings.Solid(8, 6, Color.Green);
        m.ImageSideLeft = TestSettings.Solid(8, 6, Color.Blue);
        m.ImageFrontLeftEdge = TestSettings.Solid(8, 6, Color.White);
        m.ImageFrontRightEdge = TestSettings.Solid(8, 6, Color.White);
        m.ImageSideLeftEdge = TestSettings.Solid(8, 6, Color.White);
        // A new measurement is saved in the data folder under its DateCreated and the client's
        // name.
        m.Save();

        string expected = Path.Combine(Settings.Default.DataFolder, m.DateCreated.ToString("yyyy.MM.dd HH.mm.ss") + " - Jan Peeters.c8z");
        Assert.Equal(expected, m.FileName);
        // Camera images are stored as bmp and edge images as png, next to the calibration, config
        // and data files; names are compared after a case-insensitive sort.
        using (var zip = ZipFile.Read(m.FileName))
            Assert.Equal(new[] { "calibration.cal", "config.xml", "data.xml", "ImageFrontLeft.bmp", "ImageFrontLeftEdge.png", "ImageFrontRight.bmp", "ImageFrontRightEdge.png", "ImageSideLeft.bmp", "ImageSideLeftEdge.png" },
                zip.EntryFileNames.OrderBy(n => n, StringComparer.OrdinalIgnoreCase));

        using (var opened = new Measurement(m.FileName))
        {
            Assert.Equal("Jan Peeters", opened.Client.Name);
            Assert.Equal(Gender.Values.genderFEMALE, opened.Client.Gender.Value);
            Assert.Equal(72.5, opened.BodyDimensions.Weight);
            Assert.Equal(Color.Blue.ToArgb(), opened.ImageSideLeft.GetPixel(3, 3).ToArgb());
            Assert.Equal(1, opened.ConfigFile.IkeloID);
            // The calibration file is a copy of the one in the settings folder; with no camera
            // mask saved, the mask is null.
            Assert.Equal(File.ReadAllText(Path.Combine(Settings.Default.SettingsFolder, "calibration.cal")), File.ReadAllText(opened.CalibrationFile));
            Assert.Null(opened.CameraLeftMask);

            // Save on an opened archive updates it in place.
            opened.Client.City = "Brugge";
            opened.Special = true;
            opened.Save();
        }

        // GetInfo reads the client details straight from the file; the address line is street,
        // number, postcode and city.
        var info = Measurement.GetInfo(m.FileName);
        Assert.Equal("Kerkstraat 12 9000 Brugge", info.Client.AddressLine);
        string copy = Path.Combine(TestSettings.NewFolder(), "copy.c8z");
        using (var again = new Measurement(m.FileName))
        {
            Assert.True(again.Special);
            Assert.Equal(Color.Red.ToArgb(), again.ImageFrontLeft.GetPixel(0, 0).ToArgb());

            // Save as on an opened archive: the copy takes the unsaved edit, the archive keeps its own.
            again.Client.City = "Leuven";
            again.SaveAs(copy);
        }
        Assert.Equal("Leuven", Measurement.GetInfo(copy).Client.City);
        Assert.Equal("Brugge", Measurement.GetInfo(m.FileName).Client.City);
        using (var copied = new Measurement(copy))
            Assert.Equal(Color.Blue.ToArgb(), copied.ImageSideLeft.GetPixel(3, 3).ToArgb());

        // Delete removes the archive file; Dispose comes afterwards.
        m.Delete();
        Assert.False(File.Exists(m.FileName));
        m.Dispose();
    }

    [Fact]
    public void OpenedArchiveTakesANewImageBeforeAnythingIsRead()
    {
        var m = Make("Jan", "Peeters");
        m.Save();
        using (var opened = new Measurement(m.FileName))
        {
            // The edge image is replaced before anything is read from the archive, and the new
            // image and the old data both survive Save.
            opened.ImageFrontLeftEdge = TestSettings.Solid(8, 6, Color.White);
            opened.Save();
        }
        using (var again = new Measurement(m.FileName))
        {
            Assert.Equal(Color.White.ToArgb(), again.ImageFrontLeftEdge.GetPixel(1, 1).ToArgb());
            Assert.Equal("Jan Peeters", again.Client.Name);
            Assert.Equal(72.5, again.BodyDimensions.Weight);
        }
        m.Delete();
    }

    [Fact]
    public void NewMeasurementSavedElsewhereAndForTheSameClient()
    {
        // Without a name the file name is the creation date alone, and SaveAs on a new measurement
        // never creates that default file.
        var m = Make("", "");
        // Without a name the file name is the date alone.
        Assert.EndsWith(m.DateCreated.ToString("yyyy.MM.dd HH.mm.ss") + ".c8z", m.FileName);
        string other = Path.Combine(TestSettings.NewFolder(), "new.c8z");
        m.SaveAs(other);
        Assert.False(File.Exists(m.FileName));
        Assert.Equal(72.5, new Measurement(other).BodyDimensions.Weight);

        var known = new Client { FirstName = "Els" };
        // Building from a Client or from another Measurement shares the same Client object instead
        // of a copy.
        Assert.Same(known, new Measurement(known).Client);
        Assert.Same(m.Client, new Measurement(m).Client);
    }
}
