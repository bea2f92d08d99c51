using System;
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace Qualara.IO
{
    /// <summary>
    /// Writes and reads a versioned binary form of T. Each version registers its own writer and
    /// reader; the stream starts with a header (the tag's ASCII bytes, or "EDL" without a tag,
    /// then the version as a 32-bit integer) so that a reader picks the reader of the version that
    /// wrote it. When version 0 is registered, a stream without the header is read as version 0,
    /// the form written before headers existed (and which is still written without one).
    /// </summary>
    public class EncoderDecoderLight<T>
    {
        private readonly int currentVersion;
        private readonly byte[] magic;
        private readonly IDictionary<int, Registration> versions = new Dictionary<int, Registration>();

        private class Registration
        {
            public Action<Stream, T, int> Encoder;
            public Action<Stream, T, int> Decoder;
            public Func<T, bool> Validator;
        }

        public EncoderDecoderLight(int currentVersion, string tag = null)
        {
            this.currentVersion = currentVersion;
            magic = Encoding.ASCII.GetBytes(string.IsNullOrEmpty(tag) ? "EDL" : tag);
        }

        /// <summary>
        /// Registers how one version is written and read; either may be null when that version is
        /// only read or only written. The validator, when given, checks each decoded instance.
        /// </summary>
        public void Register(int version, Action<Stream, T, int> encoder, Action<Stream, T, int> decoder, Func<T, bool> validator = null)
        {
            versions[version] = new Registration { Encoder = encoder, Decoder = decoder, Validator = validator };
        }

        /// <summary>Writes the header and the instance in the given version; -1 is the current one.</summary>
        public void Encode(Stream stream, T instance, int version = -1)
        {
            if (version < 0)
                version = currentVersion;
            if (!versions.TryGetValue(version, out var registration) || registration.Encoder == null)
                throw new InvalidDataException($"No writer for version {version} of {typeof(T).Name}");
            if (version != 0)
            {
                // Version 0 is the form without a header.
                stream.Write(magic, 0, magic.Length);
                var versionBytes = BitConverter.GetBytes(version);
                stream.Write(versionBytes, 0, versionBytes.Length);
            }
            registration.Encoder(stream, instance, version);
        }

        /// <summary>
        /// Reads an instance into the given object. On a format error it returns false when
        /// lenient, and throws otherwise.
        /// </summary>
        public bool Decode(Stream stream, T instance, bool lenient = false)
        {
            try
            {
                int version = ReadVersion(stream);
                if (!versions.TryGetValue(version, out var registration) || registration.Decoder == null)
                    throw new EncoderDecoderWrongVersionException(version, $"Unknown version {version} of {typeof(T).Name}");
                registration.Decoder(stream, instance, version);
                if (registration.Validator != null && !registration.Validator(instance))
                    throw new EncoderDecoderFormatException($"Invalid {typeof(T).Name} read from version {version}");
                return true;
            }
            catch (Exception ex) when (lenient && (ex is InvalidDataException || ex is EndOfStreamException || ex is IOException))
            {
                return false;
            }
        }

        /// <summary>
        /// Reads the header and checks that its version is known. On a bad header it throws, or
        /// returns false when throwOnError is false.
        /// </summary>
        public bool ValidateHeader(Stream stream, bool throwOnError = true)
        {
            try
            {
                int version = ReadVersion(stream);
                if (!versions.ContainsKey(version))
                    throw new EncoderDecoderWrongVersionException(version, $"Unknown version {version} of {typeof(T).Name}");
                return true;
            }
            catch (Exception) when (!throwOnError)
            {
                return false;
            }
        }

        private int ReadVersion(Stream stream)
        {
            long start = stream.CanSeek ? stream.Position : -1;
            var header = new byte[magic.Length + sizeof(int)];
            int read = 0;
            while (read < header.Length)
            {
                int n = stream.Read(header, read, header.Length - read);
                if (n <= 0)
                    break;
                read += n;
            }
            bool hasMagic = read == header.Length;
            for (int i = 0; hasMagic && i < magic.Length; i++)
                hasMagic = header[i] == magic[i];
            if (hasMagic)
                return BitConverter.ToInt32(header, magic.Length);
            if (versions.ContainsKey(0) && start >= 0)
            {
                // No header: the form written before headers existed.
                stream.Position = start;
                return 0;
            }
            throw new EncoderDecoderFormatException($"The stream does not hold a {typeof(T).Name}");
        }
    }
}
