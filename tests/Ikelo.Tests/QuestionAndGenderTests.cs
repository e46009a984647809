/*
 * Checks that a question list survives a round trip through XML with order, types, values and
 * answers intact, and that Gender shows and parses its resource texts.
 */
using System.Xml.Linq;
using telmeren.Ikelo.Data;

namespace telmeren.Ikelo.Tests;

public class QuestionAndGenderTests
{
    [Fact]
    public void QuestionListRoundTripsThroughXml()
    {
        var list = new QuestionList();
        // Indices are added out of order, and reading back keeps the order added; the checkbox
        // answer joins choices with "|".
        list.Add(new Question(2, "Slaaphouding?", new[] { "Rug", "Zij", "Buik" }, "Zij|Buik", Question.Types.CheckBox));
        // A question given no type reads back as ComboBox.
        list.Add(new Question(1, "Matras?", new[] { "Zacht", "Hard" }, "Hard"));
        list.Add(new Question(3, "Rugpijn?", new[] { "Ja", "Nee" }, "", Question.Types.RadioButton));

        var back = QuestionList.FromXml(XElement.Parse(list.ToXml().ToString())).ToList();

        Assert.Equal(new[] { 2, 1, 3 }, back.Select(q => q.Index));
        Assert.Equal(new[] { Question.Types.CheckBox, Question.Types.ComboBox, Question.Types.RadioButton }, back.Select(q => q.Type).ToArray());
        Assert.Equal(new[] { "Rug", "Zij", "Buik" }, back[0].Values);
        Assert.Equal("Zij|Buik", back[0].Answer);
        Assert.Equal("Matras?", back[1].Text);
        // Children other than Question are ignored; the lowercase type "checkbox" raises
        // ArgumentException.
        Assert.Empty(QuestionList.FromXml(new XElement("QuestionList", new XElement("Other"))));
        Assert.Throws<ArgumentException>(() => Question.FromXml(XElement.Parse("<Question Index=\"1\" Type=\"checkbox\"><Text/><Values/><Answer/></Question>")));
    }

    [Fact]
    public void GenderShowsAndParsesItsResourceTexts()
    {
        // The default gender is male; an unrecognised text parses as genderALL, and getValues
        // lists male, female and all, in that order.
        Assert.Equal("Man", new Gender().ToString());
        Assert.Equal("Vrouw", new Gender(Gender.Values.genderFEMALE).ToString());
        Assert.Equal(Gender.Values.genderFEMALE, Gender.Parse("Vrouw"));
        Assert.Equal(Gender.Values.genderMALE, Gender.Parse("Man"));
        Assert.Equal(Gender.Values.genderALL, Gender.Parse("onbekend"));
        Assert.Equal(new[] { Gender.Values.genderMALE, Gender.Values.genderFEMALE, Gender.Values.genderALL }, Gender.getValues().Select(g => g.Value).ToArray());
    }
}
