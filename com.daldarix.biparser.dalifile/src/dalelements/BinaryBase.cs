/*
 * Abstract base for a binary payload attached to an element. Subclasses supply the bytes and write
 * them either to a file path or to an open stream writer. The base keeps a given filename and an
 * owning parent element, which callers set.
 */
namespace com.daldarix.biparser.dalifile.dalelements {
	public abstract class BinaryBase {
		string givenFilename;
		Element parent;

		//=================================================
		protected BinaryBase() {
		}

		//=================================================
		public abstract void WriteBuffer(string fp);
		public abstract void WriteBuffer(bipplatform.BipStreamWriter writer);

		//=================================================
		public abstract byte [] GetBuffer();

		//=================================================
		public abstract int GetBufferSize();

		//=================================================
		public virtual void SetGivenFilename(string value) {
			// The value is stored as given, with no check or normalization.
			givenFilename = value;
		}
		
		//=================================================
		public virtual string GetGivenFilename() {
			return givenFilename;
		}

		//=================================================
		public virtual void SetParent(Element value) {
			parent = value;
		}

		//=================================================
		public virtual Element GetParent() {
			return parent;
		}
	}
}
