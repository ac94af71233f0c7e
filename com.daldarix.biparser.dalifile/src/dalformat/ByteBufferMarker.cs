/*
 * Records a fixed position in a Buffer. Return moves that buffer's cursor back to the position,
 * Discard does nothing, and the readable name shows the position, such as "Position: 12".
 */
namespace com.daldarix.biparser.dalifile.dalformat {
	public class ByteBufferMarker : IMarker {
		private readonly Buffer owner;
		private readonly int position;

		//===================================================
		public ByteBufferMarker(Buffer owner, int position) {
			this.owner = owner;
			this.position = position;
		}

		//===================================================
		public int GetPosition() {
			return position;
		}

		//===================================================
		public void Return() {
			owner.ReturnTo(this);
		}

		//===================================================
		public void Discard() {
		}
		
		//===================================================
		public string GetHumanReadableName() {
			return bipplatform.StringUtils.Format("Position: {0}", position);
		}
	}
}
