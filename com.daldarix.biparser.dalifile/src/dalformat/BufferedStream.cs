/*
 * Lets the parser read a seekable stream through windows of up to 1024 bytes, tracking a current
 * window and an absolute position. When the position leaves the current window, a read or peek
 * moves to the window linked as next, or reads a new one from the stream. Markers capture the
 * window and position for rewinding, copying or skipping. Every read also moves the shared input
 * stream's seek position.
 */
using System;
using com.daldarix.biparser.dalifile.dalelements;

namespace com.daldarix.biparser.dalifile.dalformat {
	//=========================================
	// The Microsoft BufferedStream isn't thread safe, so don't use it...
	public class BufferedStream : IBuffer {
		//======================================
		const int BufferSize = 1024;
		private readonly com.daldarix.bipplatform.IStream inputStream;
		BufferedStreamBuffer current;
		long position;

		//====================================
		public BufferedStream(com.daldarix.bipplatform.IStream inputStream) {
			this.inputStream = inputStream;
			inputStream.Seek(0);
			Initialize();
		}

		//============================================================
		void Initialize() {
			long length = GetLength();
			position = 0;
			current = null;
			// A zero-length window is created so that current is never null, even for an empty
			// stream.
			if (length == 0) {
				var data = new byte[0];
				current = new BufferedStreamBuffer(this, 0, data);
				return;
			}

			NextBuffer(false);
		}

		//=============================================================
		BufferedStreamBuffer NextBuffer(bool peek) {
			// New windows start 1024 bytes after the current window's start; after the window at
			// 1024, the next one reads from 2048. With peek set, the window is returned but
			// current and position stay unchanged.
			long startReadingAt;
			if (current != null) {
				if (current.GetNext() != null) {
					if (peek)
						return current.GetNext();
					current = current.GetNext();
					return current;
				}
				startReadingAt = current.GetStartPosition() + BufferSize;
			}
			else {
				startReadingAt = 0;
			}

			// Past the end, a non-peek read pins the position to the length and no buffer is made.
			if (startReadingAt > GetLength()) {
				if (!peek)
					position = GetLength();
				return null;
			}

			BufferedStreamBuffer nextBuffer = CreateNextBuffer(startReadingAt);
			if (!peek && nextBuffer != null)
				current = nextBuffer;
			return nextBuffer;
		}

		//=================================================================
		BufferedStreamBuffer CreateNextBuffer( long startReadingFrom) {
			long length = GetLength();
			// The tail window is shorter: in a 2500-byte stream, the window at 2048 holds 452
			// bytes.
			long amountToRead = length - startReadingFrom;
			if (amountToRead <= 0)
				return null;

			int toRead = bipplatform.MiscUtils.LongToInt( bipplatform.MiscUtils.Min(amountToRead, BufferSize));
			var buffer = new byte[toRead];
			inputStream.Seek( startReadingFrom);
			inputStream.Read(buffer, 0, toRead);
			return new BufferedStreamBuffer( this, startReadingFrom, buffer, current);
		}

		//=================================================================
		public IMarker GetMarker() {
			return new BufferedStreamMarker(this, current, position);
		}

		//================================================================
		public long GetLength() {
			return inputStream.GetLength();
		}

		//================================================================
		public int GetCurrentByte() {
			return current.GetAbsolute(position);			
		}

		//================================================================
		public bool GetEOF() {
			long length = GetLength();
			return position >= length;
		}

		//================================================================
		public int ReadByte() {
			if (GetEOF())
				return -1;

			if (!current.Contains(position)) {
				BufferedStreamBuffer nb = NextBuffer(false);
				if (nb == null)
					return -1;
			}

			int value = GetCurrentByte();
			AdvancePosition();
			return value;
		}

		//================================================================
		void AdvancePosition() {
			position++;
			// Crossing a window edge loads the next window at once, so GetCurrentByte can read
			// position without checking.
			if (!current.Contains(position))
				NextBuffer(false);
		}

		//================================================================
		public int PeekNextByte() {
			if (GetEOF())
				return -1;
			// Peeking across a window edge fetches the next window without moving current or
			// position.
			long absolute = position+1;
			if (!current.Contains(absolute)) {
				BufferedStreamBuffer nb = NextBuffer(true);
				if (nb == null)
					return -1;
				return nb.GetAbsolute( absolute);
			}

			return current.GetAbsolute(absolute);
		}

		//==================================================================
		public byte[] GetDataToCurrent(IMarker marker) {
			BufferedStreamMarker startmarker = (BufferedStreamMarker) marker;
			long startpos = startmarker.GetAbsolutePosition();
			// Walks the window chain from the marker's window. A window with no requested bytes
			// left gives 0, and the walk moves to the next window. If the chain runs out, the rest
			// is read straight from the stream.
			long lenl = position - startpos;
			int len = bipplatform.MiscUtils.LongToInt( lenl);
			var result = new byte[len];
			int readSoFar = 0;
			int left = len;
			BufferedStreamBuffer currentBuffer = startmarker.GetBuffer();

			while(left > 0) {
				int this_read = currentBuffer.ReadAt(result, startpos + readSoFar, readSoFar, left);
				if (this_read == 0) {
					currentBuffer = currentBuffer.GetNext();
					if (currentBuffer == null) {
						// we hit end of the road with no buffer, just read it all...
						inputStream.Seek(startpos + readSoFar);
						inputStream.Read(result, readSoFar, left);
						left = 0;
					}
				}
				readSoFar += this_read;
				left -= this_read;
			}
			return result;
		}

		//=====================================================
		public void Seek(IMarker mark, int length) {
			BufferedStreamMarker marker = (BufferedStreamMarker) mark;
			long absolute = marker.GetAbsolutePosition() + length;
			var buffer = marker.GetBuffer();
			// Only forward seeks are allowed. The target is searched for in the marker's window
			// and in the windows linked after it.
			if (length < 0)
				throw bipplatform.ErrorUtils.CreateArgError("Cannot seek backwards from a mark");

			while (buffer != null) {
				if (buffer.Contains( absolute)) {
					position = absolute;
					current = buffer;
					return;
				}
				buffer = buffer.GetNext();
			}

			// If no linked window holds the target, a new window is read starting exactly at the
			// target, so windows after it are offset from the 1024 grid.
			BufferedStreamBuffer next = CreateNextBuffer(absolute);
			position = absolute;
			if (next != null)
				current = next;
		}

		//======================================================
		public BinaryBase GetBinary(IMarker marker, int length) {
			BufferedStreamMarker m = (BufferedStreamMarker) marker;
			// The returned binary reads this same input stream later and moves its seek position.
			return new StreamBackedBinary(inputStream, m.GetAbsolutePosition(), length);
		}

		//=====================================================
		public void ReturnTo(BufferedStreamMarker marker) {
			current = marker.GetBuffer();
			position = marker.GetAbsolutePosition();
		}

		//=====================================================
		public void Discard(BufferedStreamMarker marker) {
		}
	}
}
