namespace TorleNex.FileSource
{
    /// <summary>
    /// One file of a remote FTP directory, as listed by <see cref="FtpBrowseRemoteFileForm"/>.
    /// </summary>
    public class FtpFileItem
    {
        public string Name { get; set; }

        public FtpFileItem()
        {
        }

        public FtpFileItem(string name)
        {
            Name = name;
        }

        public override string ToString() => Name;
    }
}
