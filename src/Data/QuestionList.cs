using System.Collections;
using System.Collections.Generic;
using System.Xml.Linq;

namespace telmeren.Ikelo.Data
{
    /// <summary>
    /// Handles a lits of questions
    /// </summary>
    public class QuestionList : IEnumerable<Question>
    {
        /// <summary>
        /// List of f x surrey questions
        /// </summary>
        public List<Question> questions { get; private set; }

        public QuestionList()
        {
            questions = new List<Question>();
        }

        public void Add(Question q)
        {
            questions.Add(q);
        }

        public IEnumerator<Question> GetEnumerator()
        {
            return questions.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return questions.GetEnumerator();
        }

        /// <summary>
        /// Result of filling the f x surrey questionnaire
        /// </summary>
        public XElement ToXml()
        {
            // Question order is kept, so FromXml returns the questions in the same order.
            XElement xml = new XElement("QuestionList");
            foreach (Question q in questions)
            {
                xml.Add(q.ToXml());
            }
            return xml;
        }

        /// <summary>
        /// Produces a questinnaire from an xml element
        /// </summary>
        /// <param name="x">Xml representation of a questionnaire</param>
        /// <returns>QuestionList</returns>
        public static QuestionList FromXml(XElement x)
        {
            QuestionList qList = new();
            // Only direct children named Question are read; other elements are ignored. An element
            // with none gives an empty list.
            foreach (XElement q in x.Elements("Question"))
            {
                qList.Add(Question.FromXml(q));
            }
            return qList;
        }
    }
}
