// Stand-in for Java.Nio's buffers: the bytes of a camera image's plane.
using System;

namespace Java.Nio
{
    public abstract class Buffer : Java.Lang.Object
    {
        public abstract int Remaining();
    }

    public class ByteBuffer : Buffer
    {
        readonly byte[] bytes;
        int position;

        ByteBuffer(byte[] array)
        {
            bytes = array;
        }

        public static ByteBuffer Wrap(byte[] array) => new ByteBuffer(array);

        public override int Remaining() => bytes.Length - position;

        /// <summary>Copies dst.Length bytes from the buffer's position into dst.</summary>
        public ByteBuffer Get(byte[] dst)
        {
            if (dst.Length > Remaining())
            {
                throw new InvalidOperationException("BufferUnderflowException");
            }
            Array.Copy(bytes, position, dst, 0, dst.Length);
            position += dst.Length;
            return this;
        }
    }
}
