// Stand-in for the Windows Runtime streams (Windows.Storage.Streams) and the AsBuffer extension that
// the ink code uses; the Windows Runtime is not available here. They work over memory.
using System;
using System.IO;
using System.Threading.Tasks;
using Windows.Storage.Streams;

namespace Windows.Storage.Streams
{
  public interface IBuffer
  {
  }

  public interface IInputStream : IDisposable
  {
  }

  public interface IOutputStream : IDisposable
  {
    Task<uint> WriteAsync(IBuffer buffer);

    Task<bool> FlushAsync();
  }

  internal sealed class ArrayBuffer : IBuffer
  {
    internal ArrayBuffer(byte[] bytes, int offset, int count)
    {
      Bytes = bytes;
      Offset = offset;
      Count = count;
    }

    internal byte[] Bytes { get; }

    internal int Offset { get; }

    internal int Count { get; }
  }

  internal sealed class InputStream : IInputStream
  {
    internal InputStream(Stream data)
    {
      Data = data;
    }

    internal Stream Data { get; }

    public void Dispose()
    {
      Data.Dispose();
    }
  }

  public sealed class InMemoryRandomAccessStream : IOutputStream
  {
    private readonly MemoryStream _data = new MemoryStream();

    public ulong Size => (ulong)_data.Length;

    /// <summary>
    /// Reads what the stream holds now, from the given position on.
    /// </summary>
    public IInputStream GetInputStreamAt(ulong position)
    {
      return new InputStream(new MemoryStream(_data.ToArray()) { Position = (long)position });
    }

    public Task<uint> WriteAsync(IBuffer buffer)
    {
      var bytes = (ArrayBuffer)buffer;
      _data.Write(bytes.Bytes, bytes.Offset, bytes.Count);
      return Task.FromResult((uint)bytes.Count);
    }

    public Task<bool> FlushAsync()
    {
      return Task.FromResult(true);
    }

    public void Dispose()
    {
      _data.Dispose();
    }
  }

  public sealed class DataReader : IDisposable
  {
    private readonly Stream _input;
    private readonly MemoryStream _loaded = new MemoryStream();

    public DataReader(IInputStream inputStream)
    {
      _input = ((InputStream)inputStream).Data;
    }

    /// <summary>
    /// Reads up to count more bytes from the input for the Read calls; returns how many came.
    /// </summary>
    public Task<uint> LoadAsync(uint count)
    {
      var bytes = new byte[count];
      int read = 0, last;
      while (read < count && (last = _input.Read(bytes, read, (int)count - read)) > 0)
      {
        read += last;
      }

      long position = _loaded.Position;
      _loaded.Seek(0, SeekOrigin.End);
      _loaded.Write(bytes, 0, read);
      _loaded.Position = position;
      return Task.FromResult((uint)read);
    }

    public void ReadBytes(byte[] value)
    {
      if (_loaded.Length - _loaded.Position < value.Length)
      {
        throw new InvalidOperationException("Fewer bytes are loaded than asked for.");
      }

      _loaded.Read(value, 0, value.Length);
    }

    public void Dispose()
    {
      // Unlike the Windows Runtime DataReader, which closes its input stream on disposal, this
      // stub leaves it open.
      _loaded.Dispose();
    }
  }
}

namespace System.Runtime.InteropServices.WindowsRuntime
{
  public static class WindowsRuntimeBufferExtensions
  {
    public static IBuffer AsBuffer(this byte[] source, int offset, int length)
    {
      return new ArrayBuffer(source, offset, length);
    }
  }
}
