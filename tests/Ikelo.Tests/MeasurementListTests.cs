/*
 * Tests MeasurementList over one folder. The constructor saves three archives, one flagged as an
 * error, then adds a .c8z that is not a zip and a .txt file. The facts check newest-first order,
 * skipping of damaged or foreign files, the error filter, the events raised by add, reload and
 * delete, and filtering by text, gender, birth year and date.
 */
using telmeren.Ikelo.Data;

namespace telmeren.Ikelo.Tests;

public class MeasurementListTests
{
    private readonly string folder;
    /// <summary>
    /// Measurements reopened from disk, used later to edit, save and add again.
    /// </summary>
    private readonly List<Measurement> saved = new();

    public MeasurementListTests()
    {
        TestSettings.Use();
        folder = TestSettings.NewFolder();
        foreach (var (first, last, error, gender) in new[] { ("Jan", "Peeters", false, Gender.Values.genderMALE), ("Els", "Claes", true, Gender.Values.genderFEMALE), ("Piet", "Janssens", false, Gender.Values.genderMALE) })
        {
            var m = MeasurementTests.Make(first, last, error);
            m.Client.Gender.Value = gender;
            m.SaveAs(Path.Combine(folder, last + ".c8z"));
            saved.Add(new Measurement(Path.Combine(folder, last + ".c8z")));
            // The 20 ms pause gives each archive a later date, which fixes the newest-first order.
            Thread.Sleep(20);
        }
        File.WriteAllText(Path.Combine(folder, "damaged.c8z"), "not a zip");
        File.WriteAllText(Path.Combine(folder, "notes.txt"), "skipped");
    }

    private static string[] Names(MeasurementList list) => list.Select(i => i.Client.LastName).ToArray();

    [Fact]
    public void ListsTheFolderNewestFirstAndSkipsDamagedFiles()
    {
        var list = new MeasurementList(folder);
        // The last archive saved comes first; the damaged file and notes.txt are not listed.
        Assert.Equal(new[] { "Janssens", "Claes", "Peeters" }, Names(list));

        // ShowErrors is set before AddFromPath, so the archive flagged as an error is left out.
        var withoutErrors = new MeasurementList { ShowErrors = false };
        withoutErrors.AddFromPath(folder);
        Assert.Equal(new[] { "Janssens", "Peeters" }, Names(withoutErrors));
    }

    [Fact]
    public void AddReloadAndDeleteRaiseTheirEvents()
    {
        var list = new MeasurementList(folder);
        var events = new List<string>();
        list.MeasurementAdded += (s, e) => events.Add("added " + e.Info?.Client.LastName);
        list.MeasurementChanged += (s, e) => events.Add("changed " + e.Info.Client.LastName);
        list.MeasurementDeleted += (s, e) => events.Add("deleted " + e.Info.Client.LastName);

        // An entry already in the list raises Changed, not Added.
        list.Add(saved[0]);
        Assert.Equal(new[] { "changed Peeters" }, events);

        var newest = MeasurementTests.Make("Mia", "Wouters");
        newest.Save();
        // A new archive raises Added and lands at index 0 as the newest entry.
        list.Add(newest);
        Assert.Equal("added Wouters", events.Last());
        Assert.Equal("Wouters", list[0].Client.LastName);

        // Adding all current entries raises one Added with null Info, hence "added " with no name,
        // and creates no duplicates.
        list.Add(list.ToArray());
        Assert.Equal("added ", events.Last());
        Assert.Equal(4, list.Count);

        saved[1].Client.City = "Leuven";
        saved[1].Save();
        // Reload reads the entry from disk again without changing the count.
        list.Reload(saved[1]);
        Assert.Equal("Leuven", list.Single(i => i.Client.LastName == "Claes").Client.City);
        Assert.Equal(4, list.Count);

        // Adding a listed measurement replaces its entry.
        saved[1].Client.City = "Hasselt";
        saved[1].Save();
        list.Add(saved[1]);
        Assert.Equal("changed Claes", events.Last());
        Assert.Equal("Hasselt", list.Single(i => i.Client.LastName == "Claes").Client.City);
        // The second filter text matches the address without regard to case.
        Assert.Single(list.Filter("", "hasselt", ""));

        var peeters = list.Single(i => i.Client.LastName == "Peeters");
        // Delete removes the file and the entry and raises Deleted.
        list.Delete(peeters);
        Assert.Equal("deleted Peeters", events.Last());
        Assert.False(File.Exists(peeters.FileName));
        Assert.DoesNotContain(peeters, list);
        // Removes the extra archive saved in the data folder.
        newest.Delete();
    }

    [Fact]
    public void FilterByTextGenderAndDates()
    {
        var list = new MeasurementList(folder);
        // With all filters empty, the list itself is returned.
        Assert.Same(list, list.Filter("", "", ""));
        Assert.Equal(new[] { "Janssens", "Peeters" }, Names(list.Filter("", "", "", Gender.Values.genderMALE)));
        // The first text matches the name without regard to case; the third matches the birth
        // year, which is 1980 for all three.
        Assert.Equal(new[] { "Janssens" }, Names(list.Filter("piet", "", "")));
        Assert.Equal(new[] { "Claes" }, Names(list.Filter("", "kerkSTRAAT", "", Gender.Values.genderFEMALE)));
        Assert.Empty(list.Filter("", "", "1979"));
        Assert.Equal(3, list.Filter("", "", "1980").Count);

        var first = list.Last().MeasurementDate;
        var last = list.First().MeasurementDate;
        // The date range includes both ends: starting one tick later drops the oldest entry.
        Assert.Equal(3, list.Filter(first, last).Count);
        Assert.Equal(new[] { "Janssens", "Claes" }, Names(list.Filter(first.AddTicks(1), last)));
        Assert.Equal(new[] { "Peeters" }, Names(list.Filter(first, first)));
    }
}
