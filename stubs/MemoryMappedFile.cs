// Stand-in for the Media Center SDK's MemoryMappedFile sample, on a temp file.
using System;
using System.IO;
using System.Runtime.Serialization.Formatters.Binary;

namespace Microsoft.MediaCenter.Samples.MemoryMappedFile
{
    public class MemoryFile : IDisposable
    {
        FileStream stream;
        public void Create(string name)
        {
            stream = new FileStream(Path.GetTempPath() + name, FileMode.Create, FileAccess.ReadWrite, FileShare.ReadWrite, 1, FileOptions.DeleteOnClose);
        }
        public bool Open(string name)
        {
            if (File.Exists(Path.GetTempPath() + name))
                stream = new FileStream(Path.GetTempPath() + name, FileMode.Open, FileAccess.Read, FileShare.ReadWrite, 1);
            return stream != null;
        }
        public void Write(byte[] bytes)
        {
            stream.Position = 0;
            stream.Write(bytes, 0, bytes.Length);
            stream.SetLength(bytes.Length);
        }
        public byte[] Read()
        {
            byte[] bytes = new byte[stream.Length];
            stream.Position = 0;
            stream.Read(bytes, 0, bytes.Length);
            return bytes.Length == 0 ? null : bytes;
        }
        public void Dispose()
        {
            if (stream != null)
                stream.Close();
        }
    }
}

namespace Microsoft.MediaCenter.Samples.MemoryMappedFile.SharedData
{
    public class Serializer
    {
        public static byte[] ObjToBytes(object obj)
        {
            MemoryStream ms = new MemoryStream();
            new BinaryFormatter().Serialize(ms, obj);
            return ms.ToArray();
        }
        public static object BytesToObj(byte[] bytes)
        {
            return new BinaryFormatter().Deserialize(new MemoryStream(bytes));
        }
    }
}
