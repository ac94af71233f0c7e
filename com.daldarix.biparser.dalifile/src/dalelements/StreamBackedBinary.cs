/*
 * Exposes a byte range of a shared stream as a binary payload, given by an offset and a length,
 * without loading it up front. Every request first seeks the stream to the offset, so nothing else
 * may move the stream during a call. Both write paths copy in 64K chunks and decode only the first
 * chunk; GetBuffer returns the stored bytes undecoded.
 */
using System;
using com.daldarix.bipplatform;

namespace com.daldarix.biparser.dalifile.dalelements {
	public class StreamBackedBinary : BinaryBase {
		// grab stuff in 64K chunks
		const int BufferSize = 64 * 1024;
		IStream stream;
		readonly long offset;
		readonly long length;

		//===============================================================
		public StreamBackedBinary(IStream stream, long offset, long length) {
			this.stream = stream;
			this.offset = offset;
			this.length = length;
		}		

		//===============================================================
		public override void WriteBuffer(string fp) {
			IStream outputStream = StreamProvider.CreateStream(fp);
			try {
				var buffer = new byte[BufferSize];
				long bytesToCopy = length;
				stream.Seek(offset);
				bool first = true;
				while (bytesToCopy > 0) {
					// Each chunk is the smaller of what remains and 64K, so a 70000-byte range
					// copies as 65536 bytes and then 4464.
					int block = MiscUtils.LongToInt(MiscUtils.Min(bytesToCopy, BufferSize));
					stream.Read(buffer, 0, block);
					if (first) {
						first = false;
						Deobfuscate(buffer, block, length);
					}
					outputStream.Write(buffer, 0, block);
					bytesToCopy -= block;
				}
			}
			finally {
				outputStream.Close();
			}
		}

		//==============================================================
		public override byte[] GetBuffer() {
			int intLength = MiscUtils.LongToInt(length);
			// mega perf unfriendly...
			var buffer = new byte[intLength];
			stream.Seek(offset);
			stream.Read(buffer, 0, intLength);
			return buffer;
		}

		//==============================================================
		public override int GetBufferSize() {
			return MiscUtils.LongToInt(length);
		}

		//===============================================================
		void Deobfuscate(byte[] buffer, int block, long length) {
			// The fourth header byte flags the transform. If lowercasing leaves it unchanged, the
			// data is plain. Otherwise the byte is lowercased in place and the payload is decoded.
			char sentinel = (char) buffer[3];
			char lower = Char.ToLower(sentinel);
			// no obfuscation
			if (sentinel == lower)
				return;

			buffer[3] = (byte)lower;

			// The 8-byte header is left out, and at most 8192 payload bytes are decoded. For
			// example, a 65536-byte first chunk has bytes 8 to 8199 decoded.
			length -= 8;						// ignore header for XOR length
			block -= 8;
			if (block > 8192)					// encrypt/obfuscate only first block
				block = 8192;

			// The length's four low bytes are folded by XOR. Each payload byte i is XORed with
			// that value and with key character i mod 16 XOR (i mod 128), so applying the step
			// twice gives back the input.
			var lengthChecksum = MiscUtils.LongToUint(length ^ (length >> 8) ^ (length >> 16) ^ (length >> 24));

			for (uint i = 0; i < block; i++) {
				uint mask = ("KEY_PLACEHOLDER!"[MiscUtils.LongToInt(i & 15)]) ^ (i & 127);
				uint word = buffer[i + 8];
				buffer[i + 8] = (byte)(lengthChecksum ^ (word ^ mask));
			}

		}

		public override void WriteBuffer(bipplatform.BipStreamWriter writer) {
			var buffer = new byte[BufferSize];
			long bytesToCopy = length;
			stream.Seek(offset);
			bool first = true;
			while (bytesToCopy > 0) {
				int block = (int)MiscUtils.Min(bytesToCopy, BufferSize);
				stream.Read(buffer, 0, block);
				if (first) {
					first = false;
					Deobfuscate(buffer, block, length);
				}
				writer.WriteBinary(buffer, 0, block);
				bytesToCopy -= block;
			}		}
	}
}
