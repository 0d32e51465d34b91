/*
 * Sequential binary reads and writes. A reader must call the reads in the same order and types the
 * writer used.
 */
namespace Galmeria.DataStream
{
    public interface IDataStream : IDisposable
    {
        #region Properties

        long Position { get; }

        long Length { get; }

        #endregion

        #region Methods

        void WriteBoolean(bool value);

        void WriteInt32(int value);

        void WriteGuid(Guid value);

        void WriteString(string value);

        bool ReadBoolean();

        int ReadInt32();

        Guid ReadGuid();

        string ReadString();

        void Flush();

        #endregion
    }
}
