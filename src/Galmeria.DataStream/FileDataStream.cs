/*
 * Reads and writes booleans, 32-bit integers, Guids and strings in binary on one file. A
 * BinaryReader and a BinaryWriter share the same FileStream and so the same position. Each value
 * can be read back only by the matching read call, in the order it was written.
 */
using Prisarix.Scaffolding;

namespace Galmeria.DataStream
{
    public sealed class FileDataStream : IDataStream
    {
        #region Fields

        private readonly FileStream _stream;
        private readonly BinaryReader _reader;
        private readonly BinaryWriter _writer;

        #endregion

        #region Constructors

        public FileDataStream(string path, bool readOnly)
        {
            Guard.ThrowIf.Argument.IsNull(path);
            if (readOnly)
            {
                _stream = new FileStream(path, FileMode.Open, FileAccess.Read);
            }
            else
            {
                // GetFullPath gives a bare name such as data a parent folder. GetDirectoryName of
                // the bare name alone is empty, which CreateDirectory rejects.
                Directory.CreateDirectory(Path.GetDirectoryName(Path.GetFullPath(path))!);
                // OpenOrCreate keeps existing content, so an existing file is reopened rather than
                // emptied.
                _stream = new FileStream(path, FileMode.OpenOrCreate, FileAccess.ReadWrite);
            }

            _reader = new BinaryReader(_stream);
            _writer = new BinaryWriter(_stream);
        }

        #endregion

        #region Properties

        public long Position => _stream.Position;

        public long Length => _stream.Length;

        #endregion

        #region Methods

        public void WriteBoolean(bool value)
        {
            _writer.Write(value);
        }

        public void WriteInt32(int value)
        {
            _writer.Write(value);
        }

        public void WriteGuid(Guid value)
        {
            // ToByteArray gives 16 bytes in the order that new Guid(span) in ReadGuid expects.
            _writer.Write(value.ToByteArray());
        }

        public void WriteString(string value)
        {
            Guard.ThrowIf.Argument.IsNull(value);
            _writer.Write(value);
        }

        public bool ReadBoolean()
        {
            return _reader.ReadBoolean();
        }

        public int ReadInt32()
        {
            return _reader.ReadInt32();
        }

        public Guid ReadGuid()
        {
            Span<byte> bytes = stackalloc byte[16];
            // ReadExactly throws EndOfStreamException when fewer than 16 bytes remain.
            _stream.ReadExactly(bytes);
            return new Guid(bytes);
        }

        public string ReadString()
        {
            return _reader.ReadString();
        }

        public void Flush()
        {
            _stream.Flush(true);
        }

        public void Dispose()
        {
            _stream.Dispose();
        }

        #endregion
    }
}
