/*
 * Where data is stored: database, filesystem, Amazon S3, Redis, or Unknown.
 */
namespace NorveRel.Storage
{
    public enum StorageType
    {
        Unknown,
        Database,
        Filesystem,
        AmazonS3,
        Redis
    }
}
