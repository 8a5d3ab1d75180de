/*
 * Holds one contact of a user company: email, two phone numbers, a postal address split into
 * parts, and an active flag. It also builds display text from them. Address joins the non-empty
 * address parts with comma separators through AddAddressValue. DisplayName combines an inactive
 * marker, the company name, the contact name, the email and that address.
 */
using System;

namespace MyAdminApiLib.Seldavio.MyAdmin.MyAdminApi.ObjectModel {
    public class ApiUserContact : IApiEntity {
        private ApiUserCompany userCompany;
        private string contactName;
        private string contactEmail;
        private string telephone1;
        private string telephone2;
        private string street1;
        private string street2;
        private string city;
        private string state;
        private string country;
        private string zipCode;
        private bool active;

        public ApiUserContact() {
        }

        /// <summary>
        /// Sets the backing fields directly, so no logic runs on the way in. userCompany may be
        /// null, which later makes DisplayName empty.
        /// </summary>
        public ApiUserContact(int id, ApiUserCompany userCompany, String contactName, String contactEmail, String telephone1, String telephone2,
            String street1, String street2, String city, String state, String country, String zipCode, bool active)
        {
            this.Id = id;
            this.userCompany = userCompany;
            this.contactName = contactName;
            this.contactEmail = contactEmail;
            this.telephone1 = telephone1;
            this.telephone2 = telephone2;
            this.street1 = street1;
            this.street2 = street2;
            this.city = city;
            this.state = state;
            this.country = country;
            this.zipCode = zipCode;
            this.active = active;
        }

        public int Id { get; set; }

        public ApiUserCompany UserCompany
        {
            get { return userCompany; }
            set { userCompany = value; }
        }

        public string ContactName
        {
            get { return contactName; }
            set { contactName = value; }
        }

        public string ContactEmail
        {
            get { return contactEmail; }
            set { contactEmail = value; }
        }

        public string Telephone1
        {
            get { return telephone1; }
            set { telephone1 = value; }
        }

        public string Telephone2
        {
            get { return telephone2; }
            set { telephone2 = value; }
        }

        public string Street1
        {
            get { return street1; }
            set { street1 = value; }
        }

        public string Street2
        {
            get { return street2; }
            set { street2 = value; }
        }

        public string City
        {
            get { return city; }
            set { city = value; }
        }

        public string State
        {
            get { return state; }
            set { state = value; }
        }

        public string Country
        {
            get { return country; }
            set { country = value; }
        }

        public string ZipCode
        {
            get { return zipCode; }
            set { zipCode = value; }
        }

        public bool Active
        {
            get { return active; }
            set { active = value; }
        }

        /// <summary>
        /// Appends toAdd to fullVal, adding a separator only when both are non-empty; a null or
        /// empty toAdd returns fullVal unchanged. forBox picks a CRLF line break instead of a comma
        /// and space, though Address passes false every time. Example: fullVal "1 Main St" and
        /// toAdd "Springfield" give "1 Main St, Springfield"; fullVal "" with the same toAdd gives
        /// just "Springfield".
        /// </summary>
        private static string AddAddressValue(string fullVal, string toAdd, bool forBox)
        {
            if (String.IsNullOrEmpty(toAdd))
            {
                return fullVal;
            }

            if (!String.IsNullOrEmpty(fullVal))
            {
                fullVal += forBox ? "\r\n" : ", ";
            }

            fullVal += toAdd;
            return fullVal;
        }

        /// <summary>
        /// Empty for an active contact, so DisplayName then starts with the company name; an
        /// inactive contact gets the marker followed by a space.
        /// </summary>
        private string ActivePrefix
        {
            get { 
                return Active ? "" : "[INACTIVE] ";
            }
        }
        public String DisplayName
        {
            get {

                // Without a company there is no name to show, so the whole text is empty even when
                // the other fields are set.
                if (userCompany == null)
                {
                    return "";
                }

                // Example: an inactive contact with company Name "Co", ContactName "Jo",
                // ContactEmail "e" and Address "X, Y" gives "[INACTIVE] Co: Jo (e) @ X, Y". A null
                // name or email becomes an empty spot, since interpolation turns null into an
                // empty string.
                return $"{ActivePrefix}{userCompany.Name}: {ContactName} ({ContactEmail}) @ {Address}";
            }

            // The setter only writes the value to the console and stores nothing; a later read
            // still builds the text from the fields.
            set
            {
                Console.WriteLine(value);
            }
        }

        public String Address
        {
            get
            {
                // Parts are added in the order street, street, city, state, country, zip. With
                // every part empty the result is an empty string, and the setter below, like
                // DisplayName's, stores nothing.
                string fullVal = "";

                fullVal = ApiUserContact.AddAddressValue(fullVal, Street1, false);
                fullVal = ApiUserContact.AddAddressValue(fullVal, Street2, false);
                fullVal = ApiUserContact.AddAddressValue(fullVal, City, false);
                fullVal = ApiUserContact.AddAddressValue(fullVal, State, false);
                fullVal = ApiUserContact.AddAddressValue(fullVal, Country, false);
                fullVal = ApiUserContact.AddAddressValue(fullVal, ZipCode, false);

                return fullVal;
            }

            set
            {
                Console.WriteLine(value);
            }
        }
    }

}
