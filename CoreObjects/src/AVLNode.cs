using System;
namespace Wavelet_Tracker {
	/// <summary>
	/// Node for use in the AVLDictionary
	/// </summary>
	public class AVLNode {
		public Object data;
		public long index;
		public AVLNode left;
		public AVLNode right;
		public byte balance;

		// linked list to store data in this node
		public AVLNode down;

		/// <summary>
		/// Constructor for given data and key.
		/// </summary>
		public AVLNode(Object obj, long key) {
			data = obj;
			index = key;
			// A new node is a leaf, so both sides are even.
			balance = AVLDictionary.EQUAL;
		}

		public string ToString(bool isHead) {
			string prepend = "  ";
			if (isHead) prepend = "*";
			return prepend + index + ", " + data.ToString() + "\n";
		}

		public void addData(AVLNode moreData) {
			// The newest element goes first. After adding b then c at one key, the chain reads
			// node, c, b.
			if (down != null) {
				AVLNode oldDown = down;
				down = moreData;
				moreData.down = oldDown;
			} else {
				down = moreData;
			}
		}
	}
}
