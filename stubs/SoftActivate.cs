// Stand-in for the SoftActivate licensing SDK, a commercial library that no registry here serves.
// The licence check stays in force: without the vendor's library no key can be verified, so
// IsKeyValid always answers false. The hardware id is computed from this machine.
using System.Security.Cryptography;

namespace SoftActivate.Licensing
{
    public enum LicenseKeyEncoding { Base32X, Base64X, CustomCharset }

    public enum LicenseKeyFieldType { Integer, String, Raw }

    /// <summary>
    /// The layout of a licence key: groups, sizes, data and validation fields.
    /// </summary>
    public class LicenseTemplate
    {
        public int NumberOfGroups { get; set; }
        public int CharactersPerGroup { get; set; }
        public LicenseKeyEncoding Encoding { get; set; }
        public string GroupSeparator { get; set; }
        public int DataSize { get; set; }
        public int SignatureSize { get; set; }
        public int ValidationDataSize { get; set; }
        public string PublicKeyCertificate { get; private set; }
        public Dictionary<string, (LicenseKeyFieldType Type, int Size, int Offset)> DataFields { get; } = new();
        public Dictionary<string, (LicenseKeyFieldType Type, int Size, int Offset)> ValidationFields { get; } = new();

        public void SetPublicKeyCertificate(string certificate) => PublicKeyCertificate = certificate;

        public void AddDataField(string name, LicenseKeyFieldType type, int size, int offset) => DataFields[name] = (type, size, offset);

        public void AddValidationField(string name, LicenseKeyFieldType type, int size, int offset) => ValidationFields[name] = (type, size, offset);
    }

    public class KeyValidator
    {
        private readonly LicenseTemplate template;
        private readonly Dictionary<string, string> validationData = new();
        private string key;

        public KeyValidator(LicenseTemplate template)
        {
            this.template = template;
        }

        public void SetKey(string key) => this.key = key;

        public void SetValidationData(string field, string value) => validationData[field] = value;

        /// <summary>
        /// Verifying the key's signature needs the vendor's library, so no key is valid here.
        /// </summary>
        public bool IsKeyValid() => false;
    }

    public class KeyHelper
    {
        /// <summary>
        /// An id of this machine: a hash of its name, user domain, processor count and operating
        /// system, the same on every call.
        /// </summary>
        public static string GetCurrentHardwareId()
        {
            string text = string.Join("|", Environment.MachineName, Environment.UserDomainName, Environment.ProcessorCount, Environment.OSVersion.Platform);
            using var sha = SHA256.Create();
            byte[] hash = sha.ComputeHash(System.Text.Encoding.UTF8.GetBytes(text));
            return Convert.ToBase64String(hash, 0, 18);
        }

        public static bool MatchCurrentHardwareId(string hardwareId) => hardwareId == GetCurrentHardwareId();
    }
}
