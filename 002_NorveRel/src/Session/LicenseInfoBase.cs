/*
 * Holds license properties in a string dictionary and keeps the signature apart from them. The
 * string indexer sends the name Key_Signature to Signature and admits only names listed by the
 * subclass's Keys. FlattenData joins the values that are set, in Keys order, into the text that
 * Sign, IsValid and GetHashString all use. Export writes the same values as INI, splitting each
 * name at its underscore, and appends the signature under [Key] Signature so that parsing restores
 * it. Equality and hashing depend only on Signature.
 */
using Qualara.Common;
using Qualara.Config;
using Qualara.IO;
using Qualara.Session;
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Text;

namespace NorveRel.Session
{
    public abstract class LicenseInfoBase : LicenseInfoRoot
    {
        #region CONSTANTS

        /// <summary>
        /// Equals SIGNATURE_SECTION + "_" + SIGNATURE_KEY, which is the name ParseIni builds from
        /// the signature line that Export writes.
        /// </summary>
        protected const string SIGNATURE_FULL_KEY = "Key_Signature";
        protected const string SIGNATURE_SECTION = "Key";
        protected const string SIGNATURE_KEY = "Signature";

        #endregion

        #region PROPERTIES

        /// <summary>
        /// The keys a license may hold
        /// </summary>
        public abstract IEnumerable<string> Keys { get; }

        /// <summary>
        /// License signature
        /// </summary>
        public string Signature
        {
            get;
            private set;
        }

        /// <summary>
        /// Indexer to this.Signature and this.Properties
        /// </summary>
        public string this[string key]
        {
            // Returns null both for names outside Keys and for listed names that have not been
            // set. A null key throws at key.Equals.
            get 
            { 
                if(key.Equals(SIGNATURE_FULL_KEY))
                {
                    return this.Signature;
                }
                else
                {
                    if(this.Keys.Any(s => s.Equals(key)))
                    {
                        if(this.Properties.ContainsKey(key))
                        {
                            return this.Properties[key];
                        }
                    }
                    return null;
                }
            }
            // Throws ArgumentException for any name that is not in Keys. Assigning Key_Signature
            // replaces Signature without any check.
            protected set
            {
                if(key.Equals(SIGNATURE_FULL_KEY))
                {
                    this.Signature = value;
                }
                else
                {
                    if(!this.Keys.Any(s => s.Equals(key))) { throw new ArgumentException("Invalid key"); }

                    this.Properties[key] = value;
                }
            }
        }

        #endregion

        #region FIELDS

        /// <summary>
        /// Property container
        /// </summary>
        protected readonly IDictionary<string, string> Properties = new Dictionary<string, string>();

        #endregion

        #region METHODS

        /// <summary>
        /// Checks if the license has a valid signature
        /// </summary>
        public bool IsValid()
        {
            // An unsigned license is invalid. Otherwise the token is recomputed from the current
            // data and compared with the stored signature, so any property change after signing
            // makes this false.
            if(string.IsNullOrEmpty(this.Signature))
            {
                return false;
            }
            string s = ApiSignature.CreateToken(this.FlattenData(), nonce0);
            return s != null && s.Equals(this.Signature);
        }

        /// <summary>
        /// Returns a string hash based on the license data defined in FlattenData()
        /// </summary>
        public string GetHashString()
        {
            // Unsigned licenses hash to an empty string. Signed ones hash the same flattened text
            // that was signed.
            if(string.IsNullOrEmpty(this.Signature))
            {
                return string.Empty;
            }
            else
            {
                return this.FlattenData().GetMD5();
            }
        }

        private string nonce0 = "<license-signing-nonce>";

        /// <summary>
        /// Protected method to sign the license, not available validation of the license will fail
        /// </summary>
        protected void Sign(string nonce)
        {
            // Any other argument returns silently and leaves Signature as it was. The token is
            // computed exactly as IsValid computes it, so a license validates right after signing.
            string n = "AK"+100;
            if(!nonce.Equals(n))
            {
                return;
            }

            string s = ApiSignature.CreateToken(this.FlattenData(), nonce0);
            this.Signature = s;
        }

        protected virtual string FlattenData()
        {
            // Appends name and value pairs with no separator. For example, Type Demo and count 5
            // give "License_TypeDemoLicense_Count5". Unset keys are skipped. An empty value
            // becomes "==" so that an empty key changes the text differently from an absent one.
            // Reordering Keys would change this text and no longer match existing signatures.
            StringBuilder sb = new StringBuilder();
            foreach(string key in this.Keys)
            {
                if(!key.Equals(SIGNATURE_FULL_KEY))
                {
                    string val = this[key];
                    if(val != null)
                    {
                        if(string.IsNullOrEmpty(val))
                            val = "==";
                        sb.Append(key + val);
                    }
                }
            }
            return sb.ToString();
        }

        public string ExportEncoded(bool includeSignature = true)
        {
            return StringCipher.Encode(Export(includeSignature));
        }

        public string Export(bool includeSignature = true)
        {
            Ini ini = new Ini();
            foreach(var key in this.Keys)
            {
                string v = this[key];
                if(v != null)
                {
                    // Splits the name at its underscores and uses only the first two parts.
                    // "License_Count" becomes section License, key Count. A name with no
                    // underscore goes into the section with the empty name.
                    var parts = key.Split('_');
                    string section = parts.Length > 1 ? parts[0] : string.Empty;
                    string sKey = parts.Length > 1 ? parts[1] : parts[0];
                    ini.AddProperty(section, sKey, v);
                }
            }
            if(includeSignature && !string.IsNullOrEmpty(this.Signature))
            {
                ini.AddProperty(SIGNATURE_SECTION, SIGNATURE_KEY, this.Signature);
            }
            return ini.ToString();
        }

        public override bool Equals(object obj)
        {
            if(obj == null) return false;

            LicenseInfoBase other = obj as LicenseInfoBase;
            if(other == null) return false;

            // Two unsigned licenses (both Signature null) compare equal whatever properties they
            // hold.
            return object.Equals(this.Signature, other.Signature);
        }

        public override int GetHashCode()
        {
            return this.Signature == null ? 0 : this.Signature.GetHashCode();
        }

        #endregion //METHODS
    }
}
