/*
 * Holds the studies, shown maps and hidden QTL mappings chosen for a map, and saves or loads them
 * as an XML file. Deserialize returns an empty instance when the file does not exist, so callers
 * always get lists they can use.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Xml.Serialization;
using Qualara.Db;

namespace Garvanor
{
    [Serializable]
    public class QtlMapSettings
    {
        public List<SelectedStudy> Studies { get; set; }
        public List<NumId> ShownMaps { get; set; }
        public List<NumId> HiddenQtlMappings { get; set; }

        /// <summary>
        /// Starting with empty lists means a new instance, or one read from a missing file, never
        /// has null collections.
        /// </summary>
        public QtlMapSettings()
        {
            Studies = new List<SelectedStudy>();
            ShownMaps = new List<NumId>();
            HiddenQtlMappings = new List<NumId>();
        }
        /// <summary>
        /// Overwrites any existing file at filePath with the XML form of this instance.
        /// </summary>
        public void Serialize(string filePath)
        {
            if (string.IsNullOrEmpty(filePath))
            {
               throw new ArgumentException("filePath is null or empty");
            }
            using (StreamWriter sw = new StreamWriter(filePath))
            {
                XmlSerializer serializer = new XmlSerializer(typeof(QtlMapSettings));
                serializer.Serialize(sw, this);
                sw.Close();
            }
        }  

        /// <summary>
        /// Throws for a null or empty path. A missing file yields empty settings instead of an
        /// error, while a malformed file fails inside XmlSerializer.
        /// </summary>
        public static QtlMapSettings Deserialize(string filePath)
        {
            if (string.IsNullOrEmpty(filePath))
            {
                throw new ArgumentException("filePath is null or empty.");
            }
            QtlMapSettings settings;
            if (File.Exists(filePath))
            {
                using (FileStream reader = new FileStream(filePath, FileMode.Open, FileAccess.Read))
                {
                    XmlSerializer serializer = new XmlSerializer(typeof(QtlMapSettings));
                    settings = (QtlMapSettings)serializer.Deserialize(reader); 
                }
            }
            else
            {
                return new QtlMapSettings();
            }
            return settings; 
        }
    }

    [Serializable]
    public class SelectedStudy
    {
        /// <summary>
        /// XmlSerializer needs this public parameterless constructor to rebuild instances when
        /// reading.
        /// </summary>
        public SelectedStudy()
        {
        }

        public SelectedStudy(NumId studyId, bool isSelected)
        {
            StudyId = studyId;
            IsSelected = isSelected;
        }

        public NumId StudyId { get; set; }
        public bool IsSelected { get; set; }
    }
}
