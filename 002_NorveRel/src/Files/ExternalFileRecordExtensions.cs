/*
 * Compares two file records by path, length and time stamp, counting a missing other record as
 * different, and holds one file's record, whose Clone is a shallow MemberwiseClone copy.
 */
using System;
using System.IO;
using Qualara.Db;
using Qualara.Db.Factory;
using JetBrains.Annotations;

namespace NorveRel.Files {
   public static class ExternalFileRecordExtensions {
      public static bool FileAttributesDiffer(this IExternalFileRecord record, IExternalFileRecord other) {
         if (other == null) {
            return true;
         }

         // Static Equals counts two null paths as equal. Id, message and map set fields are not
         // compared, so records that differ only there count as alike.
         return !Equals(record.FilePath, other.FilePath) || record.FileLength != other.FileLength || !Equals(record.TimeStamp, other.TimeStamp);
      }
   }

   public class ExternalFileRecord : IExternalFileRecord {
      public NumId Id { get; private set; }
      public string FilePath { get; private set; }

      public string FileName {
         get => Path.GetFileName(FilePath);
      }

      public virtual long FileLength { get; set; }
      public virtual DateTime TimeStamp { get; set; }
      public string Message { get; set; }
      
      public NumId MapSetId { get; set; }

      public string MapSetName { get; set; }
      
      public ExternalFileRecord(NumId id, string filePath) {
         Id = id;
         FilePath = filePath;
      }

      public object Clone() {
         return MemberwiseClone();
      }
   }
}
