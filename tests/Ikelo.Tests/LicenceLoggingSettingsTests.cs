/*
 * Tests licence checking, logging and settings. The licence checker refuses malformed and unissued
 * keys, compares hardware IDs and guards against a clock set back. The logger writes at its
 * current level into a file named by the minute under Documents. Product info and the settings
 * singleton are read from the test configuration. TestSettings.Use runs first so that
 * Settings.Default and its Config refer to the test folders.
 */
using NLog;
using SoftActivate.Licensing;
using telmeren.Ikelo.Tools;

namespace telmeren.Ikelo.Tests;

public class LicenceLoggingSettingsTests
{
    [Fact]
    public void LicenceCheckRefusesKeysAndChecksHardwareAndClock()
    {
        TestSettings.Use();
        var config = Settings.Default.Config;
        // The key template has five groups of four characters and two validation fields.
        Assert.Equal(5, LicenseChecker.KeyTemplate.NumberOfGroups);
        Assert.Equal(4, LicenseChecker.KeyTemplate.CharactersPerGroup);
        Assert.Equal(2, LicenseChecker.KeyTemplate.ValidationFields.Count);

        var checker = new LicenseChecker(config);
        // Null, empty, wrongly shaped and well-formed but unissued keys are all refused.
        foreach (var key in new[] { null, "", "not-a-key", "ABCD-EFGH-IJKL-MNOP-QRST" })
        {
            config.LicenseKey = key;
            Assert.False(checker.IsValid());
        }

        // The checker reports the library's current hardware ID, which matches the config; any
        // other stored ID fails.
        Assert.Equal(KeyHelper.GetCurrentHardwareId(), checker.getHardwareID());
        Assert.True(checker.IsHardwareValid());
        config.HardwareID = "another machine";
        Assert.False(checker.IsHardwareValid());

        // The clock set back: the later date stays.
        config.LastStartUpDate = DateTime.Today.AddDays(3);
        // A stored start-up date later than today makes the check return true and is kept as it
        // is.
        Assert.True(checker.StartUpTimeCheck(config));
        Assert.Equal(new DateTime(2026, 1, 5), Settings.Default.Config.LastStartUpDate);

        // An earlier stored date returns false and is replaced by today.
        config.LastStartUpDate = DateTime.Today.AddDays(-3);
        Assert.False(checker.StartUpTimeCheck(config));
        Assert.Equal(DateTime.Today, Settings.Default.Config.LastStartUpDate);
    }

    [Fact]
    public void LoggingWritesAtItsLevelIntoAFileNamedByTheMinute()
    {
        // The minute is taken before logging; the file may be named for the next minute, so the
        // test accepts either.
        var before = DateTime.Now.ToString("yyyy.MM.dd HH.mm");
        // Info is dropped at Warn; SetLogLevel changes the level for loggers already made, so
        // "info after" is written and "warn last" is not.
        Logger.Initialize(LogLevel.Warn);
        var log = LogManager.GetLogger("test");
        log.Info("info before");
        log.Warn("warn before");
        Logger.SetLogLevel(LogLevel.Info);
        log.Info("info after");
        Logger.SetLogLevel(LogLevel.Error);
        log.Warn("warn last");
        log.Error("error last");
        LogManager.Flush();

        string file = ((NLog.Targets.FileTarget)LogManager.Configuration.FindTargetByName("file")).FileName.Render(LogEventInfo.CreateNullEvent());
        Assert.StartsWith(Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments), file);
        Assert.Equal("Logs", Path.GetFileName(Path.GetDirectoryName(file)));
        Assert.True(Path.GetFileName(file) == before + ".log" || Path.GetFileName(file) == DateTime.Now.ToString("yyyy.MM.dd HH.mm") + ".log");
        string text = File.ReadAllText(file);
        Assert.DoesNotContain("info before", text);
        Assert.Contains("warn before", text);
        Assert.Contains("info after", text);
        Assert.DoesNotContain("warn last", text);
        Assert.Contains("error last", text);
        Assert.Equal(LogLevel.Error, Logger.LogLevel);
        // Clearing the configuration stops later tests from writing into this file.
        LogManager.Configuration = null;
    }

    [Fact]
    public void ProductInfoShowsTheSerialNumberOrTheId()
    {
        TestSettings.Use();
        var config = Settings.Default.Config;
        string info = Logger.GetProductInfo(config);
        Assert.Contains("IK-0001", info);
        Assert.Contains("Shirt", info);
        Assert.Contains(new DateTime(2027, 1, 5).ToShortDateString(), info);
        Assert.Contains(config.CalibrationDate.ToShortDateString(), info);
        config.SerialNumber = null;
        // Without a serial number, the product name padded to 40 characters is followed by the ID
        // 1 and CR LF.
        Assert.Contains("Ikelo ".PadRight(40) + "1\r\n", Logger.GetProductInfo(config));
    }

    [Fact]
    public void SettingsAreMadeOnceAndReadTheConfigAnew()
    {
        // Use returns the same object as Settings.Default, and every folder it names exists.
        var settings = TestSettings.Use();
        Assert.Same(settings, Settings.Default);
        foreach (var folder in new[] { settings.DataFolder, settings.ErrorFolder, settings.SettingsFolder, settings.LabViewFolder })
            Assert.True(Directory.Exists(folder));
        Assert.EndsWith(Path.Combine("norbevik", "Ikelo", "LabView"), settings.LabViewFolder);

        // Each read of Config loads the file again: an edit to an object already read changes
        // nothing until Save, and two reads give different objects.
        var first = settings.Config;
        first.IkeloID = 99;
        Assert.Equal(1, settings.Config.IkeloID);
        first.Save();
        Assert.Equal(99, settings.Config.IkeloID);
        Assert.NotSame(settings.Config, settings.Config);

        // Ikelo.Languages equals Settings.Languages and has six rows; Ikelo.Resolutions is a
        // separate list, so clearing it leaves three in Settings.
        Assert.Equal("nl-BE", Settings.Languages[0, 1]);
        Assert.Equal(Settings.Languages, Ikelo.Languages);
        Assert.Equal(6, Ikelo.Languages.GetLength(0));
        Assert.Equal(new Size(1366, 768), Ikelo.Resolutions[1]);
        Ikelo.Resolutions.Clear();
        Assert.Equal(3, Settings.Resolutions.Count);
    }
}
