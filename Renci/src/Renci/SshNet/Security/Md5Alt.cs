/*
 * Computes a 16-byte MD5 digest over bytes fed in one or more pieces. Accumulate streams input
 * into 64-byte blocks: it tops up a partly filled internal block, compresses whole blocks straight
 * from the caller's array, and keeps any tail for later. FinalizeHash pads the message, appends
 * its bit length, and reads the result out of the four state words. md5_func is the only code that
 * changes those words. Calculate and ComputeHash do the whole job on a fresh instance, so the
 * state of the instance they are called on is not touched.
 */
using System;

namespace Renci.SshNet.Security
{
    public class  Md5Alt
    {
        private const int Md5S11 = 7;
        private const int Md5S12 = 12;
        private const int Md5S13 = 17;
        private const int Md5S14 = 22;
        private const int Md5S21 = 5;
        private const int Md5S22 = 9;
        private const int Md5S23 = 14;
        private const int Md5S24 = 20;
        private const int Md5S31 = 4;
        private const int Md5S32 = 11;
        private const int Md5S33 = 16;
        private const int Md5S34 = 23;
        private const int Md5S41 = 6;
        private const int Md5S42 = 10;
        private const int Md5S43 = 15;
        private const int Md5S44 = 21;
        /// <summary>
        /// Holds the bytes of a block not yet compressed. Only the first _position bytes are
        /// meaningful.
        /// </summary>
        private readonly byte[] _buffer = new byte[64];

        /// <summary>
        /// The number of bytes waiting in _buffer. Between calls it stays in 0..63, because
        /// reaching 64 triggers a compression and a reset to 0.
        /// </summary>
        private int _position;

        /// <summary>
        /// _a to _d are the chaining state. Each compressed block adds into them, and FinalizeHash
        /// serializes them as the digest.
        /// </summary>
        private uint _a;

        private uint _b;

        private uint _c;

        private uint _d;

        /// <summary>
        /// The message length in bits, not bytes. Accumulate adds length × 8 on every call.
        /// </summary>
        private ulong _count;

        public  Md5Alt ()
        {
            Reset();
        }

        /// <summary>
        /// Restores the starting state so the instance can hash a new message. The constructor
        /// calls it, and it is also needed after FinalizeHash before reuse, since finalizing has
        /// already pushed padding into the state.
        /// </summary>
        public void Reset ()
        {
            this._a = 0x67452301u;
            this._b = 0xEFCDAB89u;
            this._c = 0x98BADCFEu;
            this._d = 0x10325476u;
            this._count = 0uL;
            Array.Clear(this._buffer, 0, this._buffer.Length);
            this._position = 0;
        }

        public void Accumulate (byte[] buffer, int offset, int length)
        {
            // Counting happens before any bytes are consumed, so it covers the whole call. For
            // example, length 3 adds 24. Convert.ToUInt64 throws an OverflowException on a
            // negative length.
            _count += Convert.ToUInt64(length) << 3;
            // First completes a partial block left by an earlier call. If the input runs out
            // first, length reaches 0, so neither the block loop nor the tail copy runs and
            // _position keeps the new fill level.
            if (_position != 0)
            {
                int remaining = 0x40 - _position;
                for (; remaining > 0 && length > 0; --remaining, --length)
                {
                    _buffer[_position] = buffer[offset];
                    ++_position;
                    ++offset;
                    if (_position == 0x40)
                    {
                        _position = 0;
                        md5_func(_buffer, 0);
                    }
                }
            }
            // Whole 64-byte blocks are compressed in place from the caller's array, without
            // copying them to _buffer. After the top-up above, _position is 0 whenever bytes
            // remain, which is why this order is valid.
            int blockCount = length >> 6;
            for (int i = 0; i < blockCount; i++)
            {
                md5_func(buffer, offset);
                offset += 0x40;
                length -= 0x40;
            }
            // Fewer than 64 bytes are left here. They are kept at the start of _buffer, where the
            // next call's top-up or FinalizeHash will find them.
            if (length > 0)
            {
                Array.Copy(buffer, offset, _buffer, 0, length);
                _position = length;
            }
        }

        public byte[] FinalizeHash ()
        {
            // The length is captured before padding because the Accumulate calls below also add to
            // _count. The appended length must count only the message bytes.
            ulong bitCount = _count;
            // Picks how many bytes make the buffered count reach 56 modulo 64, always at least
            // one. For example, _position 10 needs 46 bytes to reach 56, then the 8 length bytes
            // finish one block. _position 60 needs 60 bytes to reach 120, which is a full block
            // plus 56, then the length finishes a second block.
            int paddingLength = (_position < 56) ? (56 - _position) : (120 - _position);
            byte[] padding = new byte[paddingLength];
            // The padding is a single 0x80 byte followed by zeros. It runs through the normal
            // Accumulate path, so block boundaries are handled there.
            padding[0] = 128;
            Accumulate(padding, 0, paddingLength);
            Accumulate(BitConverter.GetBytes(bitCount), 0, 8);
            byte[] hash = new byte[16];
            // Like the input words, the state words are emitted in the machine's byte order, as
            // BitConverter produces them.
            Array.Copy(BitConverter.GetBytes(_a), 0, hash, 0, 4);
            Array.Copy(BitConverter.GetBytes(_b), 0, hash, 4, 4);
            Array.Copy(BitConverter.GetBytes(_c), 0, hash, 8, 4);
            Array.Copy(BitConverter.GetBytes(_d), 0, hash, 12, 4);
            return hash;
        }

        /// <summary>
        /// Computes hash of specified buffer.
        /// </summary>
        /// <param name="buffer">The buffer.</param>
        /// <returns>
        /// Hash value.
        /// </returns>
        public byte[] Calculate(byte[] buffer)
        {
            var md5 = new Md5Alt();
            md5.Accumulate(buffer, 0, buffer.Length);

            return md5.FinalizeHash();
        }

        /// <summary>
        /// Computes the hash.
        /// </summary>
        /// <param name="buffer">Buffer.</param>
        /// <returns></returns>
        public byte[] ComputeHash(byte[] buffer)
        {
            var md5 = new Md5Alt();
            md5.Accumulate(buffer, 0, buffer.Length);

            return md5.FinalizeHash();
        }

        /// <summary>
        /// Rotates x left by n bits. The callers only pass shift amounts between 4 and 23, so
        /// neither shift is 0 or 32.
        /// </summary>
        private static uint md5_rol (uint x, int n)
        {
            return (x << n) | (x >> (32 - n));
        }
        private static uint md5_f (uint x, uint y, uint z)
        {
            return (x & y) | (~x & z);
        }
        private static uint md5_g (uint x, uint y, uint z)
        {
            // Uses z to choose between x and y, the mirror of md5_f, which uses x to choose
            // between y and z.
            return (x & z) | (y & ~z);
        }
        private static uint md5_h (uint x, uint y, uint z)
        {
            return x ^ y ^ z;
        }
        private static uint md5_i (uint x, uint y, uint z)
        {
            // XOR with 0xFFFFFFFF is a bitwise NOT, so this is y ^ (x | ~z).
            return y ^ (x | (0xFFFFFFFF ^ z));
        }

        /// <summary>
        /// Each of the four step helpers adds the mixing function of the other three words, one
        /// message word and a constant. It then rotates by s and adds b. All arithmetic wraps
        /// modulo 2^32.
        /// </summary>
        private static uint md5_ff(uint a, uint b, uint c, uint d, uint m, int s, uint t)
        {
            a += md5_f(b, c, d) + m + t;
            a = md5_rol(a, s);
            a += b;
            return a;
        }

        private static uint md5_gg(uint a, uint b, uint c, uint d, uint m, int s, uint t)
        {
            a += md5_g(b, c, d) + m + t;
            a = md5_rol(a, s);
            a += b;
            return a;
        }

        private static uint md5_hh(uint a, uint b, uint c, uint d, uint m, int s, uint t)
        {
            a += md5_h(b, c, d) + m + t;
            a = md5_rol(a, s);
            a += b;
            return a;
        }

        private static uint md5_ii(uint a, uint b, uint c, uint d, uint m, int s, uint t)
        {
            a += md5_i(b, c, d) + m + t;
            a = md5_rol(a, s);
            a += b;
            return a;
        }

        /// <summary>
        /// Compresses one 64-byte block that starts at offset, reading from either _buffer or the
        /// caller's array. It works on local copies of the state and adds them back into the fields
        /// only at the end.
        /// </summary>
        private void md5_func(byte[] buffer, int offset)
        {
            uint a = this._a;
            uint b = this._b;
            uint c = this._c;
            uint d = this._d;
            // Words are read in the machine's byte order.
            uint x0 = BitConverter.ToUInt32(buffer, offset + 0);
            uint x1 = BitConverter.ToUInt32(buffer, offset + 4);
            uint x2 = BitConverter.ToUInt32(buffer, offset + 8);
            uint x3 = BitConverter.ToUInt32(buffer, offset + 12);
            uint x4 = BitConverter.ToUInt32(buffer, offset + 16);
            uint x5 = BitConverter.ToUInt32(buffer, offset + 20);
            uint x6 = BitConverter.ToUInt32(buffer, offset + 24);
            uint x7 = BitConverter.ToUInt32(buffer, offset + 28);
            uint x8 = BitConverter.ToUInt32(buffer, offset + 32);
            uint x9 = BitConverter.ToUInt32(buffer, offset + 36);
            uint x10 = BitConverter.ToUInt32(buffer, offset + 40);
            uint x11 = BitConverter.ToUInt32(buffer, offset + 44);
            uint x12 = BitConverter.ToUInt32(buffer, offset + 48);
            uint x13 = BitConverter.ToUInt32(buffer, offset + 52);
            uint x14 = BitConverter.ToUInt32(buffer, offset + 56);
            uint x15 = BitConverter.ToUInt32(buffer, offset + 60);
            // Four rounds of 16 steps follow. Each step updates one word and passes the words in
            // rotated order, so each word is updated once every four steps. Each round reads the
            // 16 message words in its own fixed order.
            a = md5_ff(a, b, c, d, x0, Md5S11, 0xd76aa478);
            d = md5_ff(d, a, b, c, x1, Md5S12, 0xe8c7b756);
            c = md5_ff(c, d, a, b, x2, Md5S13, 0x242070db);
            b = md5_ff(b, c, d, a, x3, Md5S14, 0xc1bdceee);
            a = md5_ff(a, b, c, d, x4, Md5S11, 0xf57c0faf);
            d = md5_ff(d, a, b, c, x5, Md5S12, 0x4787c62a);
            c = md5_ff(c, d, a, b, x6, Md5S13, 0xa8304613);
            b = md5_ff(b, c, d, a, x7, Md5S14, 0xfd469501);
            a = md5_ff(a, b, c, d, x8, Md5S11, 0x698098d8);
            d = md5_ff(d, a, b, c, x9, Md5S12, 0x8b44f7af);
            c = md5_ff(c, d, a, b, x10, Md5S13, 0xffff5bb1);
            b = md5_ff(b, c, d, a, x11, Md5S14, 0x895cd7be);
            a = md5_ff(a, b, c, d, x12, Md5S11, 0x6b901122);
            d = md5_ff(d, a, b, c, x13, Md5S12, 0xfd987193);
            c = md5_ff(c, d, a, b, x14, Md5S13, 0xa679438e);
            b = md5_ff(b, c, d, a, x15, Md5S14, 0x49b40821);
            a = md5_gg(a, b, c, d, x1, Md5S21, 0xf61e2562);
            d = md5_gg(d, a, b, c, x6, Md5S22, 0xc040b340);
            c = md5_gg(c, d, a, b, x11, Md5S23, 0x265e5a51);
            b = md5_gg(b, c, d, a, x0, Md5S24, 0xe9b6c7aa);
            a = md5_gg(a, b, c, d, x5, Md5S21, 0xd62f105d);
            d = md5_gg(d, a, b, c, x10, Md5S22, 0x02441453);
            c = md5_gg(c, d, a, b, x15, Md5S23, 0xd8a1e681);
            b = md5_gg(b, c, d, a, x4, Md5S24, 0xe7d3fbc8);
            a = md5_gg(a, b, c, d, x9, Md5S21, 0x21e1cde6);
            d = md5_gg(d, a, b, c, x14, Md5S22, 0xc33707d6);
            c = md5_gg(c, d, a, b, x3, Md5S23, 0xf4d50d87);
            b = md5_gg(b, c, d, a, x8, Md5S24, 0x455a14ed);
            a = md5_gg(a, b, c, d, x13, Md5S21, 0xa9e3e905);
            d = md5_gg(d, a, b, c, x2, Md5S22, 0xfcefa3f8);
            c = md5_gg(c, d, a, b, x7, Md5S23, 0x676f02d9);
            b = md5_gg(b, c, d, a, x12, Md5S24, 0x8d2a4c8a);
            a = md5_hh(a, b, c, d, x5, Md5S31, 0xfffa3942);
            d = md5_hh(d, a, b, c, x8, Md5S32, 0x8771f681);
            c = md5_hh(c, d, a, b, x11, Md5S33, 0x6d9d6122);
            b = md5_hh(b, c, d, a, x14, Md5S34, 0xfde5380c);
            a = md5_hh(a, b, c, d, x1, Md5S31, 0xa4beea44);
            d = md5_hh(d, a, b, c, x4, Md5S32, 0x4bdecfa9);
            c = md5_hh(c, d, a, b, x7, Md5S33, 0xf6bb4b60);
            b = md5_hh(b, c, d, a, x10, Md5S34, 0xbebfbc70);
            a = md5_hh(a, b, c, d, x13, Md5S31, 0x289b7ec6);
            d = md5_hh(d, a, b, c, x0, Md5S32, 0xeaa127fa);
            c = md5_hh(c, d, a, b, x3, Md5S33, 0xd4ef3085);
            b = md5_hh(b, c, d, a, x6, Md5S34, 0x04881d05);
            a = md5_hh(a, b, c, d, x9, Md5S31, 0xd9d4d039);
            d = md5_hh(d, a, b, c, x12, Md5S32, 0xe6db99e5);
            c = md5_hh(c, d, a, b, x15, Md5S33, 0x1fa27cf8);
            b = md5_hh(b, c, d, a, x2, Md5S34, 0xc4ac5665);
            a = md5_ii(a, b, c, d, x0, Md5S41, 0xf4292244);
            d = md5_ii(d, a, b, c, x7, Md5S42, 0x432aff97);
            c = md5_ii(c, d, a, b, x14, Md5S43, 0xab9423a7);
            b = md5_ii(b, c, d, a, x5, Md5S44, 0xfc93a039);
            a = md5_ii(a, b, c, d, x12, Md5S41, 0x655b59c3);
            d = md5_ii(d, a, b, c, x3, Md5S42, 0x8f0ccc92);
            c = md5_ii(c, d, a, b, x10, Md5S43, 0xffeff47d);
            b = md5_ii(b, c, d, a, x1, Md5S44, 0x85845dd1);
            a = md5_ii(a, b, c, d, x8, Md5S41, 0x6fa87e4f);
            d = md5_ii(d, a, b, c, x15, Md5S42, 0xfe2ce6e0);
            c = md5_ii(c, d, a, b, x6, Md5S43, 0xa3014314);
            b = md5_ii(b, c, d, a, x13, Md5S44, 0x4e0811a1);
            a = md5_ii(a, b, c, d, x4, Md5S41, 0xf7537e82);
            d = md5_ii(d, a, b, c, x11, Md5S42, 0xbd3af235);
            c = md5_ii(c, d, a, b, x2, Md5S43, 0x2ad7d2bb);
            b = md5_ii(b, c, d, a, x9, Md5S44, 0xeb86d391);
            // Adding the results to the incoming state, rather than replacing it, links each block
            // to all earlier ones.
            this._a += a;
            this._b += b;
            this._c += c;
            this._d += d;
        }
    }
}
