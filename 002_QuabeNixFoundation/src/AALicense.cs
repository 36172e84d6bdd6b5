/*
 * Issues, encodes and checks signed license keys. GenerateLicenseKey signs a dot-joined string of
 * the license fields with a private RSA key. ToString packs the fields into XML, Base64-encodes it
 * and wraps it in marker lines. Parse undoes this through GetXml, rebuilds the same string, and
 * verifies it against the embedded public key and the expected product code. It then sets
 * DaysRemaining and IsExpired, measured from today for trial and beta licenses and from the build
 * date for full ones. Exceptions raised during that check are kept in ParseError instead of being
 * thrown.
 */
using JetBrains.Annotations;
using System;
using System.Xml.Linq;

namespace QuabeNix.Foundation
{
    /// <summary>
    /// Represents an QuabeNix license.
    /// </summary>
    public sealed class AALicense
    {
        /// <summary>
        /// Reference point for every day count: Expires is stored in keys and signed as a whole
        /// number of days after this.
        /// </summary>
        [NotNull] private static readonly DateTime Epoch = new DateTime(2010, 1, 1);
        /// <summary>
        /// Verifies signatures in Parse, so keys pass only if they were signed with the matching
        /// private key given to GenerateLicenseKey.
        /// </summary>
        private static readonly RsaPublicKey RsaKey = new RsaPublicKey(XElement.Parse(@"
<RSAKeyValue>
    <Modulus>uTnM7/F/zfyHRcUc9c2oYuQfTfHNaZPNK7u4LPCZiueh5aS6ivc/5TfP9ijAGpKSbqzNyqW8MHSPExOlG2GObn7FJsXSmUrmcbMws+plGlYCcb7mGhQaHj72PXEy/txp/BF4Z6SThKIhHbxpd9zzS0FPutlMC/EVG6XGpwXGXUk=</Modulus>
    <Exponent>AQAB</Exponent>
</RSAKeyValue>"));

        /// <summary>
        /// Do not call.
        /// </summary>
        private AALicense()
        {
            // These defaults describe an unentered, invalid license, which Parse returns unchanged
            // for empty input.
            Name = Code = Email = Signature = "";
            IsExpired = true;
            // int.MinValue marks that there is no meaningful day count.
            DaysRemaining = int.MinValue;
            LicenseType = AALicenseType.Invalid;
        }

        #region Private Methods
        /// <summary>
        /// Name and Signature are not part of the signed string.
        /// </summary>
        [CanBeNull]
        private static string GetKeyValueForHash(AALicenseType licenceType, [CanBeNull] string productCode, int version, [CanBeNull] string email, int expires, Guid id)
        {
            return Types.Join(".",
                Types.MakeString(Types.MakeInt(licenceType)),
                Types.MakeString(productCode).ToLower(System.Globalization.CultureInfo.InvariantCulture),
                Types.MakeString(version),
                Types.MakeString(email).ToLower(System.Globalization.CultureInfo.InvariantCulture),
                Types.MakeString(expires),
                Types.MakeString(id));
        }

        #endregion
        #region Public Properties
        /// <summary>
        /// The encoded license key.
        /// </summary>
        [CanBeNull]
        public string Code { get; private set; }

        /// <summary>
        /// Number of days until license expires.
        /// </summary>
        public int DaysRemaining { get; private set; }

        /// <summary>
        /// User email address.
        /// </summary>
        [CanBeNull]
        public string Email { get; private set; }

        /// <summary>
        /// Expiration date of the license.
        /// </summary>
        public DateTime Expires { get; private set; }

        /// <summary>
        /// Raw day count read from the key and fed into the signed string; GenerateLicenseKey does
        /// not set it.
        /// </summary>
        private int ExpiresEpoch { get; set; }

        /// <summary>
        /// ID of the license.
        /// </summary>
        public Guid Id { get; private set; }

        /// <summary>
        /// True if the license is a beta license.
        /// </summary>
        public bool IsBeta
        {
            get { return LicenseType == AALicenseType.Beta; }
        }

        public bool IsBetaExpired
        {
            get { return IsBeta && IsExpired; }
        }

        public bool IsBetaUnexpired
        {
            get { return IsBeta && !IsExpired; }
        }

        /// <summary>
        /// True if a license has been entered.
        /// </summary>
        public bool IsEntered { get; private set; }

        /// <summary>
        /// True if the license is expired.
        /// </summary>
        public bool IsExpired { get; private set; }

        /// <summary>
        /// True if the license is a full license.
        /// </summary>
        public bool IsFull
        {
            get { return LicenseType == AALicenseType.Full; }
        }

        public bool IsFullExpired
        {
            get { return IsFull && IsExpired; }
        }

        public bool IsFullUnexpired
        {
            get { return IsFull && !IsExpired; }
        }

        /// <summary>
        /// True if no license has been entered, or the entered license is invalid.
        /// </summary>
        public bool IsInvalid
        {
            get { return !IsValid; }
        }

        /// <summary>
        /// True if the license is a trial license.
        /// </summary>
        public bool IsTrial
        {
            get { return LicenseType == AALicenseType.Trial; }
        }

        public bool IsTrialExpired
        {
            get { return IsTrial && IsExpired; }
        }

        public bool IsTrialUnexpired
        {
            get { return IsTrial && !IsExpired; }
        }

        /// <summary>
        /// True if the license is valid.
        /// </summary>
        public bool IsValid
        {
            get { return LicenseType != AALicenseType.Invalid; }
        }

        /// <summary>
        /// The type of license, trial, beta, or full.
        /// </summary>
        public AALicenseType LicenseType { get; private set; }

        /// <summary>
        /// Name of the user the license was issued to. This is not the user's email address.
        /// </summary>
        [CanBeNull]
        public string Name { get; private set; }

        /// <summary>
        /// Set when Parse catches an exception; the license then keeps whatever state it had
        /// reached.
        /// </summary>
        [CanBeNull]
        public Exception ParseError { get; private set; }

        /// <summary>
        /// RSA PKCS#1 signature of the license.
        /// </summary>
        [CanBeNull]
        public string Signature { get; private set; }

        /// <summary>
        /// A short summary of the license usability.
        /// </summary>
        public string StatusText
        {
            get
            {
                // Order matters: corruption and expiry are reported before any remaining-days
                // message.
                if (!IsEntered)
                    return "No license entered";

                if (!IsValid)
                    return "License is corrupt or invalid";

                if (IsTrialExpired)
                    return "Trial license has expired";

                if (IsBetaExpired)
                    return "Beta license has expired";

                // For a full license, expired means the build date falls after Expires, so the
                // text speaks of updates rather than time.
                if (IsFullExpired)
                    return @"License is not valid for this update (only updates prior to {0})".FormatWith(Expires.ToShortDateString());

                if (IsTrial)
                {
                    if (DaysRemaining == 0)
                        return "Trial license will expire today";
                    return "Trial license will expire in {0}".FormatWith(Formatting.Plural("1 day", "{0} days", DaysRemaining));
                }

                if (IsBeta)
                {
                    if (DaysRemaining == 0)
                        return "Beta license will expire today";
                    return "Beta license will expire in {0}".FormatWith(Formatting.Plural("1 day", "{0} days", DaysRemaining));
                }

                if (IsFull)
                    return "License is valid (updates released before {0} may be applied)".FormatWith(Expires.ToShortDateString());

                // Reached only for a valid type other than trial, beta or full.
                throw new InvalidOperationException("Unknown AALicense state");
            }
        }
        #endregion

        #region Public Methods
        [CanBeNull]
        public static AALicense GenerateLicenseKey(AALicenseType licenseType, [CanBeNull] string productName, [CanBeNull] string productCode, [CanBeNull] string email, DateTime expires, RsaPrivateKey key)
        {
            // An invalid type cannot be issued, so no license is returned.
            if (licenseType == AALicenseType.Invalid)
                return null;

            // Truncating to midnight makes TotalDays whole, so the integer that is signed matches
            // the one ToString writes.
            expires = expires.Date;

            // A fresh ID for each call makes two otherwise identical keys carry different
            // signatures.
            var id = Guid.NewGuid();
            var expiresInt = Types.MakeInt((expires - Epoch).TotalDays);
            var keyValueForHash = GetKeyValueForHash(licenseType, productCode, 1, email, expiresInt, id);
            var sig = RsaEncryption.GetSignature(keyValueForHash, key);

            // IsEntered, IsExpired and DaysRemaining keep the constructor defaults here; only
            // Parse computes them.
            return new AALicense
            {
                Name = productName,
                Code = productCode,
                Email = email,
                Expires = expires,
                Id = id,
                Signature = sig,
                LicenseType = licenseType
            };
        }

        [Obsolete, CanBeNull]
        public static string GetStatusText([CanBeNull] AALicense license)
        {
            if (license == null)
                return "No license entered";

            return license.StatusText;
        }

        [CanBeNull]
        public static XElement GetXml([CanBeNull] string key)
        {
            // Removing spaces first turns ToString's "--- START LICENSE ---" into
            // "---STARTLICENSE---", which is why the markers are matched without spaces.
            key = Types.MakeString(key)
                .Replace("\r", "")
                .Replace("\n", "")
                .Replace("\t", "")
                .Replace(" ", "")
                .Replace("---STARTLICENSE---", "")
                .Replace("---ENDLICENSE---", "");
            // Raw XML is tried first; if that fails, the text is treated as Base64 of UTF-8 XML,
            // the form ToString produces.
            var xml = Types.ToXElement(key);

            if (xml == null)
                xml = Types.ToXElement(Types.Utf8Decode(Types.MakeString(key).Base64Decode()));

            return xml;
        }

        [NotNull]
        public static AALicense Parse([CanBeNull] string key, [CanBeNull] string productCode, DateTime? buildDate = null)
        {
            var result = new AALicense();
            key = Types.MakeString(key).Trim();

            // Empty or whitespace-only input leaves IsEntered false, so StatusText reports that no
            // license was entered.
            if (Types.IsEmpty(key))
                return result;

            result.IsEntered = true;

            try
            {
                var xmlObj = GetXml(key);

                // With no XML the fields keep their defaults and still go through the signature
                // check below.
                if (xmlObj != null)
                {
                    result.Name = xmlObj.GetElementValue("Name");
                    result.Code = xmlObj.GetElementValue("Code");
                    result.Email = xmlObj.GetElementValue("E-Mail");
                    result.ExpiresEpoch = Types.MakeInt(xmlObj.GetElementValue("Expires"));
                    result.Expires = Epoch.AddDays(result.ExpiresEpoch);
                    result.Signature = xmlObj.GetElementValue("Signature");
                    result.Id = Types.MakeGuid(xmlObj.GetElementValue("ID"));
                    // Invalid is passed as the fallback for type numbers that do not map to the
                    // enum.
                    result.LicenseType = Types.MakeInt(xmlObj.GetElementValue("Type")).ToEnum(AALicenseType.Invalid);
                }

                var keyValueForHash = GetKeyValueForHash(result.LicenseType, result.Code, 1, result.Email, result.ExpiresEpoch, result.Id);

                // The product code is compared ignoring case, matching the lowercasing in the
                // signed string. Either failure resets the license to the constructor's invalid
                // state.
                if (!RsaEncryption.VerifySignature(keyValueForHash, result.Signature, RsaKey) || !productCode.Equals(Types.MakeString(result.Code), StringComparison.OrdinalIgnoreCase))
                {
                    result.LicenseType = AALicenseType.Invalid;
                    result.IsExpired = true;
                    result.DaysRemaining = int.MinValue;
                }

                // After a failed check the type is Invalid, so neither date branch runs. Example:
                // Expires three days after today gives 3, not expired; yesterday gives -1,
                // expired.
                if (result.IsTrial || result.IsBeta)
                {
                    result.DaysRemaining = (int)(result.Expires - DateTime.Today).TotalDays;
                    result.IsExpired = result.DaysRemaining < 0;
                }

                if (result.IsFull)
                {
                    // Full licenses are measured against the build date, not today. Example: a
                    // build five days after Expires gives -5 and counts as expired.
                    result.DaysRemaining = (int)(result.Expires - Types.MakeDateTime(buildDate)).TotalDays;
                    result.IsExpired = result.DaysRemaining < 0;
                }
            }

            catch (Exception ex)
            {
                result.ParseError = ex;
            }

            return result;
        }

        [CanBeNull]
        public override string ToString()
        {
            // Element names must match those Parse reads; Expires is written as the day count
            // since Epoch.
            var xml = new XElement("License",
                new XElement("Name", Name),
                new XElement("Code", Code),
                new XElement("Type", Types.MakeInt(LicenseType)),
                new XElement("ID", Id),
                new XElement("E-Mail", Email),
                new XElement("Expires", (Expires - Epoch).TotalDays),
                new XElement("Signature", Signature));

            var encoded = Types.Utf8Encode(xml.ToString()).Base64Encode();
            var sb = new System.Text.StringBuilder();

            sb.Append("--- START LICENSE ---");
            // Splits the Base64 text into lines of at most 40 characters; for example, 90
            // characters become lines of 40, 40 and 10.
            for (; encoded.Length > 0; encoded = encoded.Substring(Math.Min(encoded.Length, 40)))
            {
                sb.Append("\r\n");
                sb.Append(encoded.Substring(0, Math.Min(encoded.Length, 40)));
            }
            sb.Append("\r\n--- END LICENSE ---");

            return sb.ToString();
        }
        #endregion
    }
}
