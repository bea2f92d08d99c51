/*
 * Reads stored DNA sequences from S3 objects laid out like a sequence folder. The constructor
 * splits the config into a bucket and a root key once. Each read then builds the object key from
 * the sequence id, opens the object, and decodes it with DnaDecoder, disposing of the stream
 * afterward.
 */
using System;
using System.Collections.Generic;
using System.IO;
using EvtaTo.IO;
using NorveRel.Sequence;
using Qualara.Common;
using Qualara.Db;
using Qualara.IO.Compression;

namespace EvtaTo.Dao.S3
{
    /// <summary>
    /// Reads sequences from an S3 bucket that holds them as a sequence folder does
    /// (<see cref="FileSequenceDao"/>): the storage config is "s3://bucket/root", and sequence id
    /// is the encoded object root/(id mod 1000, three digits)/id.dn1. The credentials and page size
    /// are those of <see cref="AmazonS3FileSourceLoader"/>.
    /// </summary>
    public class AmazonS3SequenceDao : ISequenceDao
    {
        private const int SUBDIRECTORIES_NUMBER = 1000;

        private readonly AmazonS3Dao s3Dao;
        private readonly string rootKey;

        public AmazonS3SequenceDao(string config)
        {
            Config = config ?? throw new ArgumentNullException(nameof(config));
            var path = config.StartsWith("s3://", StringComparison.InvariantCultureIgnoreCase) ? config.Substring(5) : config;
            var slash = path.IndexOf('/');
            var credentials = AmazonS3FileSourceLoader.DefaultCredentials;
            s3Dao = credentials == null
                ? new AmazonS3Dao()
                : new AmazonS3Dao(credentials.GetAwsCredentials(), credentials.DefaultRegion);
            s3Dao.BucketName = slash < 0 ? path : path.Substring(0, slash);
            s3Dao.CachePageSize = AmazonS3FileSourceLoader.CachePageSize;
            rootKey = slash < 0 ? string.Empty : path.Substring(slash + 1).Trim('/');
        }

        public string Config { get; }

        public bool IsAvailable => !string.IsNullOrEmpty(s3Dao.BucketName);

        /// <summary>
        /// Only reports availability; no connection is reopened.
        /// </summary>
        public bool Reconnect() => IsAvailable;

        public ICollection<KeyValuePair<Interval, string>> GetDirectSequenceFragments(NumId genomeDnaId, ICollection<Interval> intervals)
        {
            var result = new List<KeyValuePair<Interval, string>>();
            // One object read serves every interval, and the intervals are decoded in input order,
            // so the result lists them as given.
            using (var stream = s3Dao.ReadObject(ObjectKey(genomeDnaId)))
            {
                var decoder = new DnaDecoder(stream);
                foreach (var interval in intervals)
                    result.Add(new KeyValuePair<Interval, string>(interval, decoder.Read(interval.Start, interval.Length)));
            }
            return result;
        }

        public int GetSequenceLength(NumId genomeDnaId)
        {
            using (var stream = s3Dao.ReadObject(ObjectKey(genomeDnaId)))
                return (int) new DnaDecoder(stream).Length;
        }

        private string ObjectKey(NumId genomeDnaId)
        {
            var id = genomeDnaId.Value;
            // The id modulo 1000, padded to three digits, picks the folder: id 12345 gives
            // "345/12345" and id 7 gives "007/7", each followed by the FileSequenceDao extension.
            var key = $"{id % SUBDIRECTORIES_NUMBER:D3}/{id}{FileSequenceDao.FILE_EXT_V1}";
            return rootKey.Length == 0 ? key : rootKey + "/" + key;
        }
    }
}
