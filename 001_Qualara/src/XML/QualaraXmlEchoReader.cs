/*
 * Runs a QualaraXmlReader whose events an EchoCallback prints to the console, reading from a path,
 * a file or a text reader.
 */
using System.IO;
namespace Qualara.XML
{
    public class QualaraXmlEchoReader : QualaraXmlReader {

        public QualaraXmlEchoReader(string path)
            : base(path, new EchoCallback()) {
        }

        public QualaraXmlEchoReader(FileInfo fi)
            : base(fi, new EchoCallback()) {
        }

        public QualaraXmlEchoReader(TextReader text)
            : base(text, new EchoCallback()) {
        }

    }
}
