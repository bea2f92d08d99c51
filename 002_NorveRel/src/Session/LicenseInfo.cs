/*
 * Turns license text into a set of named string properties and back again. Text is decoded first
 * if it is in the encoded form, then read as INI, and each section/key pair becomes a property
 * named "Section_Key". EnumLicenseInfo lists the names that are accepted and packs each one's
 * value type into its low byte. Typed readers (LicenseType, GetLicenseCount, IsLicenseExpired)
 * parse those strings back. CreateLicense fills every property and signs through the base class,
 * and Clone rebuilds a copy from the exported text.
 */
using Qualara.Common;
using Qualara.IO;
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.IO;

namespace NorveRel.Session
{
    public class LicenseInfo : LicenseInfoBase, ICloneable
    {
        public const string DEFAULT_LICENSE_FILE_NAME = "garvanor.lic"; 

        /// <summary>
        /// Date-only format string
        /// </summary>
        public static readonly string DATE_ONLY_FORMAT_STRING = "yyyy-MM-dd";
        /// <summary>
        /// Date-time format string
        /// </summary>
        public static readonly string DATE_TIME_FORMAT_STRING = "yyyy-MM-dd HH:mm:ss";

        /// <summary>
        /// Returns an empty, unsigned LicenseInfo for null or empty input, never null. The string
        /// is written into a memory stream because IniReader reads from a stream.
        /// </summary>
        private static LicenseInfo Parse(string iniString)
        {
            if(!string.IsNullOrEmpty(iniString))
            {
                //Parse license
                using(MemoryStream stream = new MemoryStream())
                {
                    using(StreamWriter writer = new StreamWriter(stream))
                    {
                        writer.Write(iniString);
                        writer.Flush();
                        // Writing leaves the position at the end of the stream, so without this
                        // rewind the reader would see no data.
                        stream.Position = 0;

                        using(IniReader reader = new IniReader(stream))
                        {
                            Ini license = reader.Read();
                            return ParseIni(license);
                        }
                    }
                }
            }
            else
            {
                return new LicenseInfo();
            }
        }

        /// <summary>
        /// Accepts either the form produced by ExportEncoded or plain INI text. The encoded check
        /// runs first, and any text that fails it is parsed as it is.
        /// </summary>
        public static LicenseInfo ParseLicense(string text)
        {
            if(StringCipher.IsCodeValid(text))
            {
                return Parse(StringCipher.Decode(text));
            }
            else
            {
                return Parse(text);
            }
        }

        /// <summary>
        /// Returns null when the file cannot be opened or read, with the error logged, and also
        /// when the source yields no file. Callers must therefore tell null apart from an empty
        /// license. Only the first file the source yields is read.
        /// </summary>
        public static LicenseInfo ParseLicenseFromFile(string filePath)
        {
            LicenseInfo license = null;
            try 
            {
                using(var src = FileSourceFactory.GetFileSource(filePath))
                {
                    if (src.NextFile())
                    {
                        using(StreamReader reader = new StreamReader(src.CurrentFileStream))
                        {
                        license = LicenseInfo.ParseLicense(reader.ReadToEnd());
                        }
                    }
                }
            }
            catch(Exception ex)
            {
                string msg = string.Format("Error reading license file ({0}): {1}", filePath, ex);
                SessionLogger.LogError(msg);
            }

            return license;
        }

        /// <summary>
        /// Builds each property name as section plus "_" plus key, so key Type in section License
        /// becomes License_Type. The [Key] Signature line becomes Key_Signature, which the base
        /// indexer routes to Signature. A name outside Keys makes the indexer throw, which ends
        /// that section's loop, so later keys in the same section are not stored while other
        /// sections still are.
        /// </summary>
        private static LicenseInfo ParseIni(Ini ini)
        {
            LicenseInfo license = new LicenseInfo();
            foreach(IniSection section in ini.Sections)
            {
                try
                {
                    foreach(Object k in section.Keys)
                    {
                        string key = section.Name + "_" + k?.ToString();
                        license[key] = section[k].ToString();
                    }
                }
                catch(Exception ex)
                {
                    //Skip
                }
            }
            return license;
        }

        /// <summary>
        /// Reads License_Type straight from Properties and parses it case-insensitively, so "demo"
        /// gives Demo. A missing, empty or unrecognised value yields Invalid. Enum.TryParse also
        /// accepts numeric text, so "2" gives Permanent.
        /// </summary>
        public EnumLicenseType LicenseType
        {
            get
            {
                if(Properties.ContainsKey(LicenseTypeKey))
                {
                    try
                    {
                        string skey = Properties[LicenseTypeKey];
                        if (string.IsNullOrEmpty(skey))
                            return EnumLicenseType.Invalid;

                        EnumLicenseType key;
                        if(!Enum.TryParse(skey, true, out key))
                        {
                            key = EnumLicenseType.Invalid;
                        }
                        return key;
                    }
                    catch(Exception ex)
                    {
                        //Skip
                    }
                }
                return EnumLicenseType.Invalid;
            }
        }

        /// <summary>
        /// Gives the member name "License_Type", the same name ParseIni builds from section
        /// License, key Type.
        /// </summary>
        public static string LicenseTypeKey 
        { 
            get
            {
                return LicenseInfo.EnumLicenseInfo.License_Type.ToString();
            } 
        }

        /// <summary>
        /// CreateLicense stores these member names as text, and LicenseType parses them back.
        /// </summary>
        public enum EnumLicenseType
        {
            Invalid = 0,
            Concurrent = 1,
            Permanent = 2,
            Demo = 3,
            Shared = 4
        }

        /// <summary>
        /// Enumeration of license keys. These will be used to validate the license and 
        /// are used for the license hash. The ordering of the keys will be used for the 
        /// license toString method and calculation of the license hash.
        /// Note: do not change the order of the keys, you will invalidate all previously generated 
        /// license files.
        /// Any new keys should be added at the end of the list, and must be marked as non-required.
        /// </summary>
        [Flags]
        public enum EnumLicenseInfo
        {
            //General
            General_CompanyName = 0x0100 | 0x0002,
            General_Domain = 0x0200 | 0x0002,
            General_URL = 0x0300 | 0x0002,
            General_Email = 0x0400 | 0x0008,
            General_Phone = 0x0500 | 0x0002,
            General_Contact = 0x0600 | 0x0002,
            //License
            License_Type = 0x0700 | 0x0002,
            /// <summary>
            /// Each key sets its ordinal in the high byte and its value type in the low byte. For
            /// example, License_Count is 0x0801, so masking with Mask_Type gives Type_Integer
            /// (0x0001).
            /// </summary>
            License_Count = 0x0800 | 0x0001,
            License_IssueDate = 0x0900 | 0x0004,
            License_Expiration = 0x0a00 | 0x0004,

            //Value mask: license value types
            Type_Integer = 0x0001,
            Type_String = 0x0002,
            Type_Date = 0x0004,
            Type_Email = 0x0008,

            //Masks
            Mask_Value = 0xff00,
            /// <summary>
            /// Each mask sets bits in only one byte, so neither one passes the Keys filter.
            /// </summary>
            Mask_Type = 0x00ff,

            Invalid = 0x0,
        }

        /// <summary>
        /// Returns null for a value that lacks either the ordinal byte or the type byte. Otherwise
        /// it looks the value up by member name through the base string indexer. The setter skips
        /// that check, but the base setter still throws for names that are not in Keys.
        /// </summary>
        public string this[EnumLicenseInfo key]
        {
            get
            {
                if((key & EnumLicenseInfo.Mask_Type) == 0 || (key & EnumLicenseInfo.Mask_Value) == 0)
                {
                    return null;
                }
                return this[key.ToString()];
            }
            protected set
            {
                var s = key.ToString();
                this[s] = value;
            }
        }

        /// <summary>
        /// Enum.GetValues returns members in ascending numeric order, so the keys come out by
        /// ordinal, from General_CompanyName (0x0102) to License_Expiration (0x0a04). FlattenData
        /// and Export both follow this order, so it fixes the signed text.
        /// </summary>
        public override IEnumerable<string> Keys
        {
            get 
            {
                foreach(EnumLicenseInfo k in Enum.GetValues(typeof(EnumLicenseInfo)))
                {
                    //Filter out type definitions
                    if((k & EnumLicenseInfo.Mask_Value) != 0 && (k & EnumLicenseInfo.Mask_Type) != 0)
                    {
                        yield return k.ToString();
                    }
                }
            }
        }

        /// <summary>
        /// Parses the exact member name and returns only its type byte, so "License_IssueDate"
        /// gives Type_Date. A null or unknown name throws inside the try and returns Invalid.
        /// </summary>
        public EnumLicenseInfo GetKeyType(string skey)
        {
            try
            {
                EnumLicenseInfo key = (EnumLicenseInfo)Enum.Parse(typeof(EnumLicenseInfo), skey);
                return key & EnumLicenseInfo.Mask_Type;
            }
            catch(Exception e)
            {
                return EnumLicenseInfo.Invalid;
            }
        }

        /// <summary>
        /// Permanent licenses report int.MaxValue - 1 whatever License_Count holds. For other
        /// types, the count is parsed with hex allowed and the out value is returned.
        /// </summary>
        public int GetLicenseCount()
        {
            if(this.LicenseType == EnumLicenseType.Permanent)
            {
               return int.MaxValue - 1; 
            }
            int i = 0;
            QualaraUtil.TryParseInt(this[EnumLicenseInfo.License_Count], out i, hexSupport: true);
            return i;
        }

        public override string ToString()
        {
            return Export(includeSignature: true);
        }

        /// <summary>
        /// The copy is rebuilt from the exported INI text, including the signature, so it gets the
        /// same properties and Signature and compares Equal to this license.
        /// </summary>
        public object Clone()
        {
            return Parse(Export(includeSignature: true));
        }

        public static string DateToString(DateTime dt)
        {
            return dt.ToString(DATE_ONLY_FORMAT_STRING);
        }

        /// <summary>
        /// Throws on null. An empty or unparseable string gives DateTime.MinValue.
        /// DateTime.TryParse uses the current culture, and any time of day is dropped.
        /// </summary>
        public static DateTime StringToDate(string str)
        {
            if (str == null) { throw new ArgumentNullException("str"); }

            if (str.Equals(string.Empty))
            {
                return DateTime.MinValue;
            }

            DateTime dt;
            if(!DateTime.TryParse(str, out dt))
            {
                dt = DateTime.MinValue;
            }
            return dt.Date;
        }

        /// <summary>
        /// Compares the current UTC time with midnight at the start of the expiration date, so the
        /// license is already expired on that day itself. An empty or unparseable expiration maps
        /// to MinValue and counts as expired. A missing one reaches StringToDate as null and
        /// throws.
        /// </summary>
        public static bool IsLicenseExpired(LicenseInfo license, IClock clock)
        {
            return clock.UtcNow.CompareTo(StringToDate(license[EnumLicenseInfo.License_Expiration])) >= 0;
        }

        public static LicenseInfo CreateLicense(
            string companyName, string domain, string url,
            string contactEmail, string phoneNumber, string contactName, 
            LicenseInfo.EnumLicenseType licenseType, int licenseCount,
            DateTime issueDate, DateTime expirationDate)
        {
            var license = new LicenseInfo()
            {
                [LicenseInfo.EnumLicenseInfo.General_CompanyName] = companyName,
                [LicenseInfo.EnumLicenseInfo.General_Domain] = domain,
                [LicenseInfo.EnumLicenseInfo.General_URL] = url,
                [LicenseInfo.EnumLicenseInfo.General_Email] = contactEmail,
                [LicenseInfo.EnumLicenseInfo.General_Phone] = phoneNumber,
                [LicenseInfo.EnumLicenseInfo.General_Contact] = contactName,
                [LicenseInfo.EnumLicenseInfo.License_Type] = licenseType.ToString(),
                [LicenseInfo.EnumLicenseInfo.License_Count] = licenseCount.ToString(),
                [LicenseInfo.EnumLicenseInfo.License_IssueDate] = issueDate.ToString(DATE_ONLY_FORMAT_STRING),
                [LicenseInfo.EnumLicenseInfo.License_Expiration] = expirationDate.ToString(DATE_ONLY_FORMAT_STRING),
            };
            // Sign signs only when it gets the same argument it builds internally. With any other
            // value the license stays unsigned and IsValid returns false.
            license.Sign("AK" + 100);
            return license;
        }
    }
}
