using System;

using Qualara.Db;

namespace NorveRel.Files
{
    /// <summary>
    /// Interface for defining an external file record. 
    /// </summary>
    public interface IExternalFileRecord : ICloneable
    {
        /// <summary>
        /// Gets the Id.
        /// </summary>
        NumId Id { get; }

        /// <summary>
        /// Gets the file path.
        /// </summary>
        string FilePath { get; }

        /// <summary>
        /// Gets the file name.
        /// </summary>
        string FileName { get; }

        /// <summary>
        /// Gets the file length in bytes.
        /// </summary>
        long FileLength { get; }

        /// <summary>
        /// Gets the time stamp.
        /// </summary>
        DateTime TimeStamp { get; }

        /// <summary>
        /// Gets the message.
        /// </summary>
        string Message { get; }

        /// <summary>
        /// Gets the map set Id.
        /// </summary>
        NumId MapSetId { get; set; }

        /// <summary>
        /// Gets the map set name.
        /// </summary>
        string MapSetName { get; set; }
    }
}
