/// <summary>
/// A Sample for a Wavelet Machine.
/// </summary>
using System;
using System.Text;
using System.Collections.Generic;

namespace Wavelet_Tracker {
    public class EnvelopeSample : Sample {

		// PLAAAASE update numPoints if you update this array's size!!!
		public long[] PAHDSRO_Times;
		// PLAAAASE also update numPoints if you update this array's size!!!
		public float[] PAHDSRO_Values;
		/// <summary>
		/// Sizes both arrays in the constructor and bounds every loop. readDataFromNode reassigns
		/// it from the node and reallocates both arrays to match.
		/// </summary>
		public int numPoints = 7;

		public EnvelopeSample() : base() {
			sampleName = "[EMPTY]";
			sampleType = "PAHDSRO";
			sampleDesc = "Advanced ADSR Envelope";
			PAHDSRO_Times = new long[numPoints];
			PAHDSRO_Values = new float[numPoints];
		}

		public override Sample newInstance() {
			return new EnvelopeSample();
		}

		/// <summary>
		/// Initialise a sample with a definition loaded from a CompositionNode.
		/// </summary>
		/// <param name="sampleDef"></param>
		/// <returns></returns>
		public override Sample newInstance(CompositionNode sampleDef) {
			EnvelopeSample newSamp = new EnvelopeSample();
			newSamp.readInfo(sampleDef);
			return newSamp;
		}

		/// <summary>
		/// Return an array of SoundEvents that represent this sample.
		/// </summary>
		/// <param name="startTime"></param>
		/// <param name="endTime"></param>
		/// <returns></returns>
		public override unsafe List<SoundEvent> getSampleEvents(long startTime, long endTime) {
			
			List<SoundEvent> retList = new List<SoundEvent>();
			PCMEvent pe = new PCMEvent(startTime, endTime, 1, 10000);

			if (pe.bufferLength > 0) {
				// Integer division. Example: a span of 1000 over 300 samples steps by 3, so the
				// last sample reads time startTime+897. If the span is shorter than bufferLength
				// the step is 0 and every sample reads the startTime value.
				long timeStep = (endTime - startTime) / pe.bufferLength;
				long time = startTime;

				for (int i=0; i<pe.bufferLength; i++) {
					// Go through the envelope points and stop when we reach a point where the next envelope pointis AFTER this position
					bool pastLastPoint = true;
					// Starts at 1 so j-1 is always valid. Points are taken in array order, and the
					// first point later than time picks the segment. A time before the first point
					// extrapolates along the first segment, because delta goes negative.
					for (int j=1; j<numPoints; j++) {
                        if (time < PAHDSRO_Times[j]) {
							// We need to interpolate between point [j-1] and point [j]
							long lowerTime = PAHDSRO_Times[j-1];
							long upperTime = PAHDSRO_Times[j];
							float lowerValue = PAHDSRO_Values[j-1];
							float upperValue = PAHDSRO_Values[j];
							float deltaValue = upperValue - lowerValue;
							float delta = (float)(time - lowerTime) / (float)(upperTime - lowerTime);
							pe.data[0][i] = lowerValue + (deltaValue * delta);
							pastLastPoint = false;
							// Pushing j to numPoints ends the search at the first matching
							// segment.
							j = numPoints;
						}
					}

					// At or after the last point's time the envelope holds the last value.
					if (pastLastPoint) pe.data[0][i] = PAHDSRO_Values[numPoints - 1];

					time += timeStep;
				}
			}

			retList.Add(pe);
			return retList;
		}

		/// <summary>
		/// Write the data to the composition node.
		/// </summary>
		override protected void writeDataToNodeImpl() {

			// Each point takes 12 bytes: the 4-byte float value, then the 8-byte long time, in
			// BitConverter's machine byte order. Example: 7 points give 84 bytes, then 168
			// characters.
			byte[] pointBytes = new byte[numPoints * (4 + 8)];

			for (int i=0; i<numPoints; i++) {
				byte[] converted = BitConverter.GetBytes(PAHDSRO_Values[i]);
				pointBytes[i*12    ] = converted[0];
				pointBytes[i*12 + 1] = converted[1];
				pointBytes[i*12 + 2] = converted[2];
				pointBytes[i*12 + 3] = converted[3];

				converted = BitConverter.GetBytes(PAHDSRO_Times[i]);
				pointBytes[i*12 + 4] = converted[0];
				pointBytes[i*12 + 5] = converted[1];
				pointBytes[i*12 + 6] = converted[2];
				pointBytes[i*12 + 7] = converted[3];
				pointBytes[i*12 + 8] = converted[4];
				pointBytes[i*12 + 9] = converted[5];
				pointBytes[i*12 + 10] = converted[6];
				pointBytes[i*12 + 11] = converted[7];
			}

			StringBuilder stringBuild = new StringBuilder();

			for (int i=0; i<pointBytes.Length; i++) {
				byte b = pointBytes[i];
				// Each byte becomes two letters from 'A' to 'P', high nibble first. Example: 0x3F
				// is written as "DP".
				byte high = (byte)(b / 16);
				byte low = (byte)(b % 16);
				stringBuild.Append((char)(high + 'A'));
				stringBuild.Append((char)(low + 'A'));
			}

			sampleNode.setAttribute("Data", stringBuild.ToString());
			// Written so the reader knows how many 12-byte groups to decode.
			sampleNode.setAttribute("Points", numPoints);
		}

		/// <summary>
		/// Reads the data from the composition node.
		/// </summary>
		override protected void readDataFromNode() {
			// Defaults to 7 when the attribute is missing or not an int. The catch also writes
			// that default back to the node.
			numPoints = 7;

			try {
				numPoints = (int)sampleNode.getAttribute("Points");
			} catch (Exception) {
				sampleNode.setAttribute("Points", 7);
			}

			char[] dataChars = ((string)sampleNode.getAttribute("Data")).ToCharArray();

			// Each point needs 24 characters (12 bytes times 2 letters). Characters beyond
			// numPoints*24 are ignored, and counts below 1 are rejected.
			if (numPoints < 1 || numPoints > dataChars.Length / 24) {
				throw new FormatException("Envelope data does not match its point count.");
			}

			PAHDSRO_Times = new long[numPoints];
			PAHDSRO_Values = new float[numPoints];

			for (int j=0; j<numPoints * 12; j+=12) {
				byte[] pointBytes = new byte[12];
				for (int i=0; i<12; i++) {
					char highChar = dataChars[(j+i) * 2];
					char lowChar = dataChars[(j+i) * 2 + 1];

					int high = highChar - 'A';
					int low = lowChar - 'A';
					// Inverse of the letter encoding in writeDataToNodeImpl: 'A' maps to 0 and 'P'
					// to 15.
					pointBytes[i] = (byte)((high * 16) + low);
				}
				Single val = BitConverter.ToSingle(pointBytes, 0);
				long time = BitConverter.ToInt64(pointBytes, 4);
				PAHDSRO_Times[j / 12] = time;
				PAHDSRO_Values[j / 12] = val;
			}

			// The envelope's length is the last point's time.
			sampleTime = PAHDSRO_Times[numPoints-1];
		}

		/// <summary>
		/// We CANNOT parse a file, so just return false.
		/// </summary>
		/// <param name="fileName"></param>
		/// <returns></returns>
		public override bool canParseFile(string fileName) {
			return false;
		}

		/// <summary>
		/// We CANNOT parse files, so NEVER call this method!!!
		/// </summary>
		/// <param name="fileName"></param>
		public override void loadFile(string fileName) {
		}

		public override void newSample(object[] args) {
			for (int i=0; i<numPoints; i++) {
				// Needs numPoints of at least 2 and arrays already that size. With 7 points the
				// times are 0, 166666666 and so on up to 999999996, after integer division. The
				// values fall 1, 0.833 … 0, and then the first value is forced to 0.
				PAHDSRO_Times[i] = i * (1000000000L / (numPoints - 1));
				PAHDSRO_Values[i] = (float)(1.0 - (i * (1.0 / (numPoints - 1))));
			}
			PAHDSRO_Values[0] = 0.0f;
			sampleTime = PAHDSRO_Times[numPoints - 1];
		}
	}
}
