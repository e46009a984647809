using System;
using SoftActivate.Licensing;
using NLog;

namespace telmeren.Ikelo.Tools 
{
    /// <summary>
    /// Class used to validate a license key, based on the key itself and on external elements,
    /// such as hardware id and expiration date.
    /// </summary>
    public class LicenseChecker
    {
        /// <summary>
        /// Ikelo Configuration
        /// </summary>
        private ConfigFile config;

        /// <summary>
        /// License Template
        /// </summary>
        private static readonly LicenseTemplate template;
        
        public static LicenseTemplate KeyTemplate
        {
            get { return template; }
        }

        static LicenseChecker()
        {
	        /* initialize the template with the data fields, validation data fields and license verification */

            #region Key Template

            template = new LicenseTemplate();
	        KeyTemplate.NumberOfGroups = 5;
	        // A key is 5 groups of 4 characters, joined by dashes: 20 characters plus 4
	        // separators.
	        KeyTemplate.CharactersPerGroup = 4; // 5*4 => size of license key
	        KeyTemplate.Encoding = LicenseKeyEncoding.CustomCharset;
	        KeyTemplate.GroupSeparator = "-";

	        KeyTemplate.DataSize = 16;
            KeyTemplate.SignatureSize = 84;
            KeyTemplate.ValidationDataSize = 312;
	        KeyTemplate.SetPublicKeyCertificate ("AKUVCgAIGTQAXcujAnmSALdvbjHf7Mep8Thu2c+aVu7FRwA=");

            // Field offsets and sizes must match the template that generated the keys, or valid
            // keys are rejected.
            KeyTemplate.AddDataField("SoftwareID", LicenseKeyFieldType.Integer, 4, 0);
            KeyTemplate.AddDataField("IkeloID", LicenseKeyFieldType.Integer, 8, 4);
            KeyTemplate.AddDataField("EnabledFeatures", LicenseKeyFieldType.Integer, 4, 14);
           
            // Expire date and hardware id are not stored in the key; they must be given at
            // validation with exactly the same text.
            KeyTemplate.AddValidationField("ExpireDate", LicenseKeyFieldType.String, 80, 0);
            KeyTemplate.AddValidationField("HardwareID", LicenseKeyFieldType.String, 240, 80);

            #endregion
        }

        public LicenseChecker(ConfigFile config)
        {
            this.config = config;
        }

        /// <summary>
        /// Checks if the Ikelo is valid
        /// </summary>
        /// <returns>Ikelo is valid or not</returns>
        public bool IsValid()
        {
            KeyValidator validator = new KeyValidator(KeyTemplate);

            KeyHelper kh = new KeyHelper();
            // the key to be validated
            validator.SetKey(config.LicenseKey);

            // the validation data (fields)
            validator.SetValidationData("ExpireDate", config.LicenseExpireDate.ToString("dd-MM-yyyy"));
            validator.SetValidationData("HardwareID", config.HardwareID);
            return validator.IsKeyValid();
        }

        /// <summary>
        /// Checks if the Ikelo hardware is valid
        /// </summary>
        /// <returns>Hardware is valid or not</returns>
        public bool IsHardwareValid()
        {
            return KeyHelper.MatchCurrentHardwareId(config.HardwareID);
        }


        public string getHardwareID()
        {
            return KeyHelper.GetCurrentHardwareId();
        }

        /// <summary>
        /// Returns true when today is earlier than the last recorded start, meaning the system
        /// clock has moved back.
        /// </summary>
        public bool StartUpTimeCheck(ConfigFile config)
        {
            bool result = false;

            if (DateTime.Today < config.LastStartUpDate)
            {
                result = true;
            }
            else
            {
                // The date is stored only when time has moved forward, so a clock set back cannot
                // overwrite the later date.
                config.LastStartUpDate = DateTime.Today;
                config.Save();
            }

            return result;
        }
    }
}
