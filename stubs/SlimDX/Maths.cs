// Plain stand-in for the SlimDX library's maths and data types (Direct3D 9 is a renderer, not
// rebuilt here): only the members the DXGraphics files call. The maths is real, and DataStream
// reads and writes real memory.
using System;
using System.Drawing;
using System.Runtime.InteropServices;

namespace SlimDX
{
    [StructLayout(LayoutKind.Sequential)]
    public struct Vector3
    {
        public float X, Y, Z;
        public static int SizeInBytes { get { return 12; } }

        public Vector3(float x, float y, float z)
        {
            X = x; Y = y; Z = z;
        }
    }

    [StructLayout(LayoutKind.Sequential)]
    public struct Vector4
    {
        public float X, Y, Z, W;
        public static int SizeInBytes { get { return 16; } }
    }

    /// <summary>Row-vector 4x4 matrix, as Direct3D uses it: a point times A times B applies A first.</summary>
    public struct Matrix
    {
        public float M11, M12, M13, M14, M21, M22, M23, M24, M31, M32, M33, M34, M41, M42, M43, M44;

        public static Matrix Identity
        {
            get { return Scaling(1, 1, 1); }
        }

        public static Matrix Scaling(float x, float y, float z)
        {
            Matrix m = new Matrix();
            m.M11 = x; m.M22 = y; m.M33 = z; m.M44 = 1;
            return m;
        }

        public static Matrix Translation(Vector3 v)
        {
            Matrix m = Identity;
            m.M41 = v.X; m.M42 = v.Y; m.M43 = v.Z;
            return m;
        }

        public static Matrix RotationZ(float angle)
        {
            Matrix m = Identity;
            m.M11 = m.M22 = (float)Math.Cos(angle);
            m.M12 = (float)Math.Sin(angle);
            m.M21 = -m.M12;
            return m;
        }

        public static Matrix OrthoOffCenterLH(float left, float right, float bottom, float top, float znear, float zfar)
        {
            Matrix m = Identity;
            m.M11 = 2 / (right - left);
            m.M22 = 2 / (top - bottom);
            m.M33 = 1 / (zfar - znear);
            m.M41 = (left + right) / (left - right);
            m.M42 = (top + bottom) / (bottom - top);
            m.M43 = znear / (znear - zfar);
            return m;
        }

        public static Matrix operator *(Matrix a, Matrix b)
        {
            Matrix r;
            r.M11 = a.M11 * b.M11 + a.M12 * b.M21 + a.M13 * b.M31 + a.M14 * b.M41;
            r.M12 = a.M11 * b.M12 + a.M12 * b.M22 + a.M13 * b.M32 + a.M14 * b.M42;
            r.M13 = a.M11 * b.M13 + a.M12 * b.M23 + a.M13 * b.M33 + a.M14 * b.M43;
            r.M14 = a.M11 * b.M14 + a.M12 * b.M24 + a.M13 * b.M34 + a.M14 * b.M44;
            r.M21 = a.M21 * b.M11 + a.M22 * b.M21 + a.M23 * b.M31 + a.M24 * b.M41;
            r.M22 = a.M21 * b.M12 + a.M22 * b.M22 + a.M23 * b.M32 + a.M24 * b.M42;
            r.M23 = a.M21 * b.M13 + a.M22 * b.M23 + a.M23 * b.M33 + a.M24 * b.M43;
            r.M24 = a.M21 * b.M14 + a.M22 * b.M24 + a.M23 * b.M34 + a.M24 * b.M44;
            r.M31 = a.M31 * b.M11 + a.M32 * b.M21 + a.M33 * b.M31 + a.M34 * b.M41;
            r.M32 = a.M31 * b.M12 + a.M32 * b.M22 + a.M33 * b.M32 + a.M34 * b.M42;
            r.M33 = a.M31 * b.M13 + a.M32 * b.M23 + a.M33 * b.M33 + a.M34 * b.M43;
            r.M34 = a.M31 * b.M14 + a.M32 * b.M24 + a.M33 * b.M34 + a.M34 * b.M44;
            r.M41 = a.M41 * b.M11 + a.M42 * b.M21 + a.M43 * b.M31 + a.M44 * b.M41;
            r.M42 = a.M41 * b.M12 + a.M42 * b.M22 + a.M43 * b.M32 + a.M44 * b.M42;
            r.M43 = a.M41 * b.M13 + a.M42 * b.M23 + a.M43 * b.M33 + a.M44 * b.M43;
            r.M44 = a.M41 * b.M14 + a.M42 * b.M24 + a.M43 * b.M34 + a.M44 * b.M44;
            return r;
        }
    }

    public struct Color4
    {
        public float Alpha, Red, Green, Blue;

        public Color4(Color color)
        {
            Alpha = color.A / 255f; Red = color.R / 255f; Green = color.G / 255f; Blue = color.B / 255f;
        }
    }

    public struct Result
    {
        /// <summary>
        /// Only the code is kept here; SlimDX's Result also gives a name and description.
        /// </summary>
        public int Code;

        public Result(int code)
        {
            Code = code;
        }

        public static bool operator ==(Result a, Result b) { return a.Code == b.Code; }
        public static bool operator !=(Result a, Result b) { return a.Code != b.Code; }
        public override bool Equals(object obj) { return obj is Result && ((Result)obj).Code == Code; }
        public override int GetHashCode() { return Code; }
    }

    public static class ResultCode
    {
        public static Result Success { get { return new Result(0); } }
        public static Result DeviceNotReset { get { return new Result(unchecked((int)0x88760869)); } }
    }

    /// <summary>A window on locked memory; writes go to the memory and move the position on.</summary>
    public class DataStream
    {
        /// <summary>
        /// Unlike SlimDX's DataStream, which is a System.IO.Stream, this one has no Read or Seek,
        /// and its position only moves forward through WriteRange.
        /// </summary>
        private readonly long length;
        private long position;

        public IntPtr DataPointer { get; private set; }

        public DataStream(IntPtr data, long length)
        {
            DataPointer = data;
            this.length = length;
        }

        public unsafe void WriteRange<T>(T[] data) where T : struct
        {
            long bytes = (long)Marshal.SizeOf(typeof(T)) * data.Length;
            if (position + bytes > length)
            {
                throw new System.IO.EndOfStreamException();
            }
            GCHandle handle = GCHandle.Alloc(data, GCHandleType.Pinned);
            try
            {
                Buffer.MemoryCopy(handle.AddrOfPinnedObject().ToPointer(), (byte*)DataPointer.ToPointer() + position, length - position, bytes);
            }
            finally
            {
                handle.Free();
            }
            position += bytes;
        }
    }

    public class DataRectangle
    {
        public int Pitch { get; private set; }
        public DataStream Data { get; private set; }

        public DataRectangle(int pitch, DataStream data)
        {
            Pitch = pitch;
            Data = data;
        }
    }
}
