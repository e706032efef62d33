/*
 * Turns an IPv4 address string into the name of its country by walking a database file that is
 * loaded into memory once. The constructor reads the whole file, and every lookup after that only
 * reads that byte array, so lookups keep no state between calls. A lookup follows one record per
 * address bit until it reaches a leaf record. It then maps the leaf's id into the fixed name
 * table, whose first entry is also the answer when no leaf is found.
 */
using System.IO;
using System.Net;

namespace DrasaNia
{
    /// <summary>
    /// Country of an IPv4 address from a legacy GeoIP country database (GeoIP.dat): a binary tree
    /// of nodes with two 3-byte little-endian records, walked from the highest bit of the address.
    /// A record at or above COUNTRY_BEGIN is a leaf holding COUNTRY_BEGIN + the country's id.
    /// </summary>
    public class drasaNiaCountryLookup
    {
        /// <summary>
        /// Subtracting this from a leaf record gives the index into countryName, so a record of
        /// COUNTRY_BEGIN + 3 names Andorra.
        /// </summary>
        private const int COUNTRY_BEGIN = 16776960;
        /// <summary>
        /// Bytes per record; a node holds two records, so node n starts at byte n * 6.
        /// </summary>
        private const int RECORD_LENGTH = 3;
        /// <summary>
        /// Holds the whole file; it is filled by the constructor and only read afterwards.
        /// </summary>
        private byte[] myDatabase;

        /// <summary>
        /// Indexed by the country id that a leaf record gives; entry 0 is also returned when the
        /// walk finds no leaf.
        /// </summary>
        private static readonly string[] countryName = {
            "N/A", "Asia/Pacific Region", "Europe", "Andorra", "United Arab Emirates", "Afghanistan",
            "Antigua and Barbuda", "Anguilla", "Albania", "Armenia", "Curacao", "Angola", "Antarctica",
            "Argentina", "American Samoa", "Austria", "Australia", "Aruba", "Azerbaijan",
            "Bosnia and Herzegovina", "Barbados", "Bangladesh", "Belgium", "Burkina Faso", "Bulgaria",
            "Bahrain", "Burundi", "Benin", "Bermuda", "Brunei Darussalam", "Bolivia", "Brazil", "Bahamas",
            "Bhutan", "Bouvet Island", "Botswana", "Belarus", "Belize", "Canada", "Cocos (Keeling) Islands",
            "Congo, The Democratic Republic of the", "Central African Republic", "Congo", "Switzerland",
            "Cote D'Ivoire", "Cook Islands", "Chile", "Cameroon", "China", "Colombia", "Costa Rica", "Cuba",
            "Cape Verde", "Christmas Island", "Cyprus", "Czech Republic", "Germany", "Djibouti", "Denmark",
            "Dominica", "Dominican Republic", "Algeria", "Ecuador", "Estonia", "Egypt", "Western Sahara",
            "Eritrea", "Spain", "Ethiopia", "Finland", "Fiji", "Falkland Islands (Malvinas)",
            "Micronesia, Federated States of", "Faroe Islands", "France", "Sint Maarten (Dutch part)",
            "Gabon", "United Kingdom", "Grenada", "Georgia", "French Guiana", "Ghana", "Gibraltar",
            "Greenland", "Gambia", "Guinea", "Guadeloupe", "Equatorial Guinea", "Greece",
            "South Georgia and the South Sandwich Islands", "Guatemala", "Guam", "Guinea-Bissau", "Guyana",
            "Hong Kong", "Heard Island and McDonald Islands", "Honduras", "Croatia", "Haiti", "Hungary",
            "Indonesia", "Ireland", "Israel", "India", "British Indian Ocean Territory", "Iraq",
            "Iran, Islamic Republic of", "Iceland", "Italy", "Jamaica", "Jordan", "Japan", "Kenya",
            "Kyrgyzstan", "Cambodia", "Kiribati", "Comoros", "Saint Kitts and Nevis",
            "Korea, Democratic People's Republic of", "Korea, Republic of", "Kuwait", "Cayman Islands",
            "Kazakhstan", "Lao People's Democratic Republic", "Lebanon", "Saint Lucia", "Liechtenstein",
            "Sri Lanka", "Liberia", "Lesotho", "Lithuania", "Luxembourg", "Latvia", "Libya", "Morocco",
            "Monaco", "Moldova, Republic of", "Madagascar", "Marshall Islands", "Macedonia", "Mali",
            "Myanmar", "Mongolia", "Macau", "Northern Mariana Islands", "Martinique", "Mauritania",
            "Montserrat", "Malta", "Mauritius", "Maldives", "Malawi", "Mexico", "Malaysia", "Mozambique",
            "Namibia", "New Caledonia", "Niger", "Norfolk Island", "Nigeria", "Nicaragua", "Netherlands",
            "Norway", "Nepal", "Nauru", "Niue", "New Zealand", "Oman", "Panama", "Peru", "French Polynesia",
            "Papua New Guinea", "Philippines", "Pakistan", "Poland", "Saint Pierre and Miquelon",
            "Pitcairn Islands", "Puerto Rico", "Palestinian Territory", "Portugal", "Palau", "Paraguay",
            "Qatar", "Reunion", "Romania", "Russian Federation", "Rwanda", "Saudi Arabia", "Solomon Islands",
            "Seychelles", "Sudan", "Sweden", "Singapore", "Saint Helena", "Slovenia",
            "Svalbard and Jan Mayen", "Slovakia", "Sierra Leone", "San Marino", "Senegal", "Somalia",
            "Suriname", "Sao Tome and Principe", "El Salvador", "Syrian Arab Republic", "Swaziland",
            "Turks and Caicos Islands", "Chad", "French Southern Territories", "Togo", "Thailand",
            "Tajikistan", "Tokelau", "Turkmenistan", "Tunisia", "Tonga", "Timor-Leste", "Turkey",
            "Trinidad and Tobago", "Tuvalu", "Taiwan", "Tanzania, United Republic of", "Ukraine", "Uganda",
            "United States Minor Outlying Islands", "United States", "Uruguay", "Uzbekistan",
            "Holy See (Vatican City State)", "Saint Vincent and the Grenadines", "Venezuela",
            "Virgin Islands, British", "Virgin Islands, U.S.", "Vietnam", "Vanuatu", "Wallis and Futuna",
            "Samoa", "Yemen", "Mayotte", "Serbia", "South Africa", "Zambia", "Montenegro", "Zimbabwe",
            "Anonymous Proxy", "Satellite Provider", "Other", "Aland Islands", "Guernsey", "Isle of Man",
            "Jersey", "Saint Barthelemy", "Saint Martin", "Bonaire, Saint Eustatius and Saba", "South Sudan",
            "Other"
        };

        public drasaNiaCountryLookup(string fileName)
        {
            // Reads the entire file at once, and a missing or unreadable file makes the
            // constructor throw.
            myDatabase = File.ReadAllBytes(fileName);
        }

        /// <summary>
        /// Returns the country's name, or "N/A" where the database does not know the address.
        /// </summary>
        public string lookupCountryName(string ip)
        {
            // IPAddress.Parse throws FormatException for a string that is not an address.
            byte[] address = IPAddress.Parse(ip).GetAddressBytes();
            uint ipnum = (uint)(address[0] << 24 | address[1] << 16 | address[2] << 8 | address[3]);
            // The walk starts at node 0, the root.
            int offset = 0;
            // One step per address bit, highest first, so there are at most 32 node reads.
            for (int depth = 31; depth >= 0; depth--)
            {
                // The right record follows the left one when the bit is set.
                int position = offset * 2 * RECORD_LENGTH + (((ipnum >> depth) & 1) == 1 ? RECORD_LENGTH : 0);
                // The three bytes are read little-endian: 05 00 00 gives 5, the next node, whose
                // left record then sits at 5 * 2 * 3 = 30 and whose right record sits at 33.
                offset = myDatabase[position] | myDatabase[position + 1] << 8 | myDatabase[position + 2] << 16;
                // A value at or above the threshold ends the walk, and any smaller value is taken
                // as the next node's index.
                if (offset >= COUNTRY_BEGIN)
                {
                    // An id past the end of countryName throws IndexOutOfRangeException.
                    return countryName[offset - COUNTRY_BEGIN];
                }
            }
            // Reached only if all 32 steps pass without a leaf record.
            return countryName[0];
        }
    }
}
