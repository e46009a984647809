using System.Xml.Linq;

namespace telmeren.Ikelo.Data
{
    /// <summary>
    /// Class for handling f x surrey questions
    /// </summary>
    public class Question
    {
        #region Types

        /// <summary>
        /// Types of questions
        /// </summary>
        public enum Types
        {
            RadioButton,
            ComboBox,
            CheckBox
        }

        #endregion

        /// <summary>
        /// The number of the question, as it appears in the XML
        /// </summary>
        public int Index { get; set; }

        /// <summary>
        /// The question to be asked
        /// </summary>
        public string Text { get; set; }

        /// <summary>
        /// The possible answers
        /// </summary>
        public string[] Values { get; set; }

        /// <summary>
        /// The user selected answer
        /// </summary>
        public string Answer { get; set; }

        /// <summary>
        /// The type of the question - the presentation
        /// </summary>
        public Types Type { get; set; }

        /// <summary>
        /// Used only by FromXml, which sets every property.
        /// </summary>
        private Question() { }

        public Question(int index, string text, string[] values, string answer, Types type = Types.ComboBox)
        {
            Index = index;
            Text = text;
            Values = values;
            Answer = answer;
            Type = type;
        }

        /// <summary>
        /// Converts a question to it's xml representation
        /// </summary>
        /// <returns>Xml element representing the question</returns>
        public XElement ToXml()
        {
            // Values are joined with '|', so a value containing '|' splits into two when read
            // back, and Values must not be null. Type is written by name for Enum.Parse in
            // FromXml.
            return new XElement("Question",
                new XAttribute("Index", Index.ToString()),
                new XAttribute("Type", Type.ToString()),
                new XElement("Text", Text),
                new XElement("Values", string.Join('|', Values)),
                new XElement("Answer", Answer));
        }

        /// <summary>
        /// Parses an XML element to a question
        /// </summary>
        /// <param name="x">Xml element representing a question</param>
        /// <returns>A question</returns>
        public static Question FromXml(XElement x)
        {
            // A missing attribute or element throws, as does a bad Index or an unknown Type name,
            // which is matched case-sensitively. An empty Values element gives one empty value,
            // not an empty array.
            return new Question()
            {
                Index = int.Parse(x.Attribute("Index").Value),
                Type = (Types)System.Enum.Parse(typeof(Types), x.Attribute("Type").Value),
                Text = x.Element("Text").Value,
                Values = x.Element("Values").Value.Split('|'),
                Answer = x.Element("Answer").Value
            };
        }
    }
}
