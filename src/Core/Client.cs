using telmeren.Ikelo.Data;

namespace telmeren.Ikelo.Core
{
    /// <summary>
    /// The person measured: name, birth date, gender, address and contact details.
    /// </summary>
    public class Client
    {
        public string FirstName { get; set; } = "";
        public string LastName { get; set; } = "";
        public DateTime DateBirth { get; set; }
        public Gender Gender { get; set; } = new Gender(Gender.Values.genderMALE);
        public string Street { get; set; } = "";
        public string Number { get; set; } = "";
        public string PostCode { get; set; } = "";
        public string City { get; set; } = "";
        public string Country { get; set; } = "";
        public string Email { get; set; } = "";
        public string Telephone { get; set; } = "";
        public string Remarks { get; set; } = "";
        public bool IsNew { get; set; } = true;
        public bool IsDirty { get; set; }

        /// <summary>
        /// First and last name; "-" when both are empty.
        /// </summary>
        public string Name
        {
            get
            {
                string name = (FirstName + " " + LastName).Trim();
                return name == "" ? "-" : name;
            }
        }

        /// <summary>
        /// Street, number, postcode and city on one line.
        /// </summary>
        public string AddressLine => (Street + " " + Number + " " + PostCode + " " + City).Trim();
    }
}
