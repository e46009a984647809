/*
 * Wraps the gender enum in a value whose display text comes from the application's resources. That
 * lets one value be shown, matched back from display text, listed for selection, and compared by
 * its enum member alone.
 */
using System;
using System.Collections.Generic;

namespace telmeren.Ikelo.Data
{
    public class Gender : LocalisableValue, IEquatable<Gender>, IEqualityComparer<Gender>
    {
        #region Enums
        /// <summary>
        /// Numbered in declaration order, so genderMALE is 0, genderFEMALE 1 and genderALL 2;
        /// DataFile stores these numbers.
        /// </summary>
        public enum Values { genderMALE, genderFEMALE, genderALL };
        #endregion

        #region Properties
        public Gender.Values Value { get; set; }
        #endregion

        #region Constructors

        public Gender() : base(typeof(Properties.Resources))
        {
            Value = Values.genderMALE;
        }
        public Gender(Gender.Values value): this()
        {
            Value = value;
        }
        #endregion

        #region ToString()
        public override string ToString()
        {
            // Passes the member name, for example genderFEMALE, as the key to rm.GetObject and
            // returns that object's text.
            return rm.GetObject(Value.ToString()).ToString();
        }
        #endregion

        #region Parse()
        /// <summary>
        /// Compares txt exactly, case included, with each value's display text. Text that matches
        /// nothing returns genderALL, the same result as matching genderALL's own text.
        /// </summary>
        public static Gender.Values Parse(string txt)
        {
            foreach (object o in Enum.GetValues(typeof(Values)))
            {
                if (new Gender((Values)o).ToString() == txt)
                    return (Values)o;
            }
            return Values.genderALL;
        }
        #endregion

        #region getValues()
        /// <summary>
        /// Includes genderALL, so the list always has three entries.
        /// </summary>
        public static List<Gender> getValues()
        {
            List<Gender> genders = new List<Gender>();
            foreach (object o in Enum.GetValues(typeof(Values)))
            {
                genders.Add(new Gender((Values)o));
            }
            return genders;
        }
        #endregion

        #region Equals()
        /// <summary>
        /// Equality depends only on Value, so two instances holding the same member are equal.
        /// </summary>
        public bool Equals(Gender other)
        {
            return this.Value.Equals(other.Value);
        }
        #endregion

        #region IEqualityComparer<Gender> Members

        #region Equals()
        public bool Equals(Gender x, Gender y)
        {
            return x.Value.Equals(y.Value);
        }
        #endregion

        #region GetHashCode()
        public int GetHashCode(Gender obj)
        {
            // A null Gender hashes to 0; any other instance uses the hash of its enum value.
            return obj == null ? 0 : obj.Value.GetHashCode();
        }
        #endregion
        #endregion
    }
}
