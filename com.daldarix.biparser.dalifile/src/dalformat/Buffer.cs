/*
 * Reads an in-memory byte array through one cursor. It hands out markers that record a cursor
 * position, so a parser can rewind, copy the bytes read since the marker, jump ahead, or wrap a
 * region as a binary.
 */
namespace com.daldarix.biparser.dalifile.dalformat {
	public class Buffer : IBuffer {
		byte[] data;
		int ptr;

		//===================================================
		public IMarker GetMarker() {
			return new ByteBufferMarker(this, ptr);
		}

		//======================================================
		public long GetLength() {
			return data.Length;
		}

		//===================================================
		public Buffer(byte[] data) {
			this.data = data;
			ptr = 0;
		}

		//===================================================
		public int GetCurrentByte() {
			// No bounds check is made here; with the cursor at or past the end, the array index
			// throws.
			return GetData( ptr);
		}

		//===================================================
		public bool GetEOF() {
			return ptr >= data.Length;
		}

		//===================================================
		int GetData(int absolute) {
			int value = data[absolute];
			return value & 0xff;
		}

		//===================================================
		public int ReadByte() {
			int value = GetCurrentByte();
			ptr++;
			return value;
		}

		//===================================================
		public int PeekNextByte() {
			int offset = 1;
			// Returns 0 when no byte follows the cursor, for example with 4 bytes and the cursor
			// at 3.
			if (offset + ptr >= data.Length)
				return 0;
			return GetData( ptr + 1);
		}

		//===================================================
		public void ReturnTo(ByteBufferMarker marker) {
			ptr = marker.GetPosition();
		}

		//===================================================
		public byte[] GetDataToCurrent(IMarker marker) {
			ByteBufferMarker m = (ByteBufferMarker) marker;
			int start = m.GetPosition();
			// The copy runs from the marker's position up to but not including the cursor; a
			// marker at 2 with the cursor at 5 gives 3 bytes.
			int len = ptr - start;
			var result = new byte[len];
			for(int i = 0; i < len; ++i)
				result[i] = data[start + i];
			return result;
		}

		//===========================================================
		public void Seek(IMarker mark, int length) {
			ByteBufferMarker m = (ByteBufferMarker) mark;
			int pos = m.GetPosition();
			// The target is counted from the marker, not from the current cursor.
			ptr = pos + length;
			if (ptr >= data.Length)
				bipplatform.ErrorUtils.CreateAppError( "Seek past end of buffer");
		}

		//===========================================================
		public dalelements.BinaryBase GetBinary(IMarker marker, int length) {
			ByteBufferMarker m = (ByteBufferMarker) marker;
			int pos = m.GetPosition();
			// Binary is handed the whole array together with the start and length, not a sliced
			// region.
			return new dalelements.Binary(data, pos, length);
		}
	}
}
