/*
 * Cuts a byte array into equal-width elements, wraps each in a RunLengthByteChunk, and lets the
 * base Pack group them, comparing chunks with object.Equals. Decode flattens the fragments back
 * into one array. Encode requires the length to divide evenly by BytesPerElement. Decode writes
 * chunks in fragment order, repeating each fragment's chunk sequence as a block.
 */
using System;
using System.Collections.Generic;

namespace Daldarix.Common.Base.Compression
{
	/// <summary>
	/// Run-length encoding class specialized for use with byte arrays.
	/// </summary>
	public class RunLengthByteEncoder : RunLengthEncoder<RunLengthByteChunk>
    {
        // fields
        private int bytesPerElement;

        // properties
        public int BytesPerElement
        {
            get { return bytesPerElement; }
            set { bytesPerElement = value; }
        }

        // constructors
        public RunLengthByteEncoder(int minRun, int maxRun, int bytesPerElement)
			: base(minRun, maxRun) {
            this.bytesPerElement = bytesPerElement;
        }

        // methods
        public List<RunLengthFragment<RunLengthByteChunk>> Encode(byte[] data)
        {
            // For example, 10 bytes with 4 bytes per element throws, while 12 bytes make 3
            // elements.
            if (data.Length % bytesPerElement != 0)
            {
                throw new ApplicationException("Data must have length that is multiple of bytesPerElement");
            }

            List<RunLengthByteChunk> chunks = new List<RunLengthByteChunk>();
            // The same buffer is refilled for every element and passed to each new chunk.
            byte[] currentChunk = new byte[bytesPerElement];

            int dataIndex = 0;
            while (dataIndex < data.Length)
            {
                for (int i = 0; i < bytesPerElement; i++)
                {
                    currentChunk[i] = data[dataIndex + i];
                }
                chunks.Add(new RunLengthByteChunk(currentChunk));

                dataIndex += bytesPerElement;
            }

            return Pack(chunks);
        }

		public byte[] Decode(List<RunLengthFragment<RunLengthByteChunk>> fragments)
        {
            // A first pass sizes the output so it is allocated once: a fragment holding two 2-byte
            // chunks with RepetitionCount 3 adds 12 bytes.
            int totalLength = 0;
            foreach (RunLengthFragment<RunLengthByteChunk> fragment in fragments)
            {
                foreach (RunLengthByteChunk chunk in fragment.Objects)
                {
                    totalLength += chunk.Data.Length * fragment.RepetitionCount;
                }
            }
            byte[] outputArray = new byte[totalLength];

            int outputArrayIndex = 0;
            foreach (RunLengthFragment<RunLengthByteChunk> fragment in fragments)
            {
                // Repetitions form the outer loop, so chunks A, B repeated twice yield A, B, A, B.
                for (int r = 0; r < fragment.RepetitionCount; r++)
                {
                    foreach (RunLengthByteChunk chunk in fragment.Objects)
                    {
                        chunk.Data.CopyTo(outputArray, outputArrayIndex);
                        outputArrayIndex += chunk.Data.Length;
                    }
                }
            }

            return outputArray;
        }
	}
}
