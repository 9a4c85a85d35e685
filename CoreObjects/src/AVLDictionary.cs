using System;
using System.Collections;

namespace Wavelet_Tracker {
	/// <summary>
	/// A dictionary based on self-balancing binary trees, based on Adelson-Velskii and Landis designs.
	/// Provides fast access to random elements.
	/// </summary>
	public class AVLDictionary {

		/// <summary>
		/// Balance of a node: LEFT means its left subtree is one taller, RIGHT the right one, EQUAL
		/// both even. Insert moves it by ++ and --, so the order 0, 1, 2 matters.
		/// </summary>
		public const byte LEFT = 0;
		public const byte EQUAL = 1;
		public const byte RIGHT = 2;

		private AVLNode head;
		// hold the last removed element for functions which need to return it
		private AVLNode last;
		/// <summary>
		/// Counts tree nodes, one per key; elements added to an existing key's down list are not
		/// counted.
		/// </summary>
		private int size;

		/// <summary>
		/// Returns list of all nodes with index &lt; key. If remove is true, removes them
		/// from the structure and the resters to a new tree head.
		/// </summary>
		public ArrayList getEventsBefore(long key, bool remove) {
			ArrayList list = new ArrayList();
			// Filled only when remove is true. The kept nodes are inserted afresh, so it comes out
			// balanced, and then it replaces this tree.
			AVLDictionary remainder = new AVLDictionary();
			getEventsRecursive(key, remove, head, list, remainder);
			if (remove) {
				head = remainder.head;
				size = remainder.size;
			}
			return list;
			
		}
		private void getEventsRecursive(long key, bool remove, AVLNode currNode, ArrayList list, AVLDictionary remainder) {
			if (currNode == null) return;
			// The node is below key, so its whole left subtree is too and is taken wholesale. Only
			// the right subtree can straddle key.
			if (currNode.index < key) {
				list.Add(currNode);
				for (AVLNode downNode = currNode.down; downNode != null; downNode = downNode.down) {
					list.Add(downNode);
				}
				dumpRecursive(currNode.left, list);
				getEventsRecursive(key, remove, currNode.right, list, remainder);
			} else {
				// The node and its whole right subtree are at or above key and are kept. Only the
				// left subtree can still hold smaller keys.
				if (remove) {
					// A new node is made with the same data, key and down chain; the down chain
					// nodes themselves are shared.
					remainder.insert(currNode.data, currNode.index, currNode.down);
					copyAllRec(currNode.right, remainder);
				}
				getEventsRecursive(key, remove, currNode.left, list, remainder);
			}
		}
		private void copyAllRec(AVLNode currNode, AVLDictionary target) {
			if (currNode == null) return;
			target.insert(currNode.data, currNode.index, currNode.down);
			copyAllRec(currNode.left, target);
			copyAllRec(currNode.right, target);
		}
		/// <summary>
		/// Returns list of all nodes in this dictionary
		/// </summary>
		public ArrayList dump(bool clear) {
			ArrayList list = new ArrayList();
			// Pre-order: each node, then its down chain, then its subtrees, so the list is not in
			// key order.
			dumpRecursive(head, list);
			if (clear) {
				head = null;
				size = 0;
			}
			return list;
		}
		private void dumpRecursive(AVLNode currNode, ArrayList list) {
			if (currNode == null) return;
			list.Add(currNode);
			for (AVLNode downNode = currNode.down; downNode != null; downNode = downNode.down) {
				list.Add(downNode);
			}
			dumpRecursive(currNode.left, list);
			dumpRecursive(currNode.right, list);
		}
		/// <summary>
		/// Inits tree and dictonary
		/// </summary>
		public AVLDictionary() {
			head = null;
			size = 0;
		}
		/// <summary>
		/// Inserts element at key in ordered dictionary or tree. If key already exists, the new element is added
		/// to the node's down list.
		/// pre: comparison
		/// post: dictionary -> [balanced tree]
		/// </summary>
		public bool insert(Object obj, long key) {
			return insert(obj, key, null);
		}
		/// <summary>
		/// Inserts element at key in ordered dictionar or tree. If key already exists, the new element gets put in the 
		/// data node's down list, which points to the most recently inserted object at that index.
		/// pre: comparison
		/// post: dictionary -> [balanced tree]
		/// </summary>
		private bool insert(Object obj, long key, AVLNode downNode) {
			// Null elements are refused, which lets find and remove use null to mean "no such
			// key".
			if (obj == null) {
				return false;
			} else {
				last = new AVLNode(obj, key);
				last.down = downNode;
				if (head == null) {
					head = last;
					size = 1;
					return true;
				}
				// since insertAt can overshadow an inserted element with a removed element, we need to check to make sure
				// we are returning what is intended
				insertAt(head, null, key);
				// last is null only when the key already existed and the element went into that
				// node's down list. Size is then unchanged and the result is false.
				if (last != null) {
					size++;
					return true;
				}
				return false;
			}
		}
		private bool insertAt(AVLNode node, AVLNode parent, long key) {
			long nodeKey = node.index;
			// addData puts the new node at the front of the down chain.
			if (key == nodeKey) { // found the node, add the data to it
				node.addData(last);
				last = null;
				return false;
			} else if (key > nodeKey) { // go right
				AVLNode right = node.right;
				if (right == null) { // empty node; dock it here
					node.right = last;
					// EQUAL (1) becomes RIGHT (2) and the subtree grew. LEFT (0) becomes EQUAL (1)
					// and its height is unchanged.
					node.balance++;
					if (node.balance == RIGHT) { // special case; the subtree grew, parents may need rebalancing
						return true;
					} else {
						return false;
					}
				} else { // recursive descent
					if (insertAt(right, node, key)) {
						return growRight(node, parent);
					} else {
						return false;
					}
				}
			} else { // go left
				AVLNode left = node.left;
				if (left == null) { // empty node; dock it here
					node.left = last;
					// EQUAL (1) becomes LEFT (0) and the subtree grew. RIGHT (2) becomes EQUAL (1)
					// and its height is unchanged.
					node.balance--;
					if (node.balance == LEFT) { // special case; the subtree grew, parents may need rebalancing
						return true;
					} else {
						return false;
					}
				} else { // recursive descent
					if (insertAt(left, node, key)) {
						return growLeft(node, parent);
					} else {
						return false;
					}
				}
			}
		}
		/// <summary>
		/// Called when node's right subtree grew by one. Returns true only if node's own subtree
		/// grew, so the caller must rebalance in turn.
		/// </summary>
		private bool growRight(AVLNode node, AVLNode parent) {
			byte balance = node.balance;
			if (balance == LEFT) { // parent node can still adjust, don't rebalance yet
				node.balance = EQUAL;
				return false;
			} else if (balance == EQUAL) { // one child longer; needs rebalancing
				node.balance = RIGHT;
				return true;
			}
			// Node was already right-heavy and is now two out, so it must rotate. The child is
			// non-null because that side just grew.
			AVLNode child = node.right; // parent node should have an attached right node
			byte childBal; // to hold the child's adjusted balance
			// RRC special case
			if (child.balance == RIGHT) { 
				child.balance = node.balance = EQUAL;
				leftRotate(node, parent);
				return false;
			}
			// Child leans the other way: a double rotation lifts the grandchild to the top. Node
			// and child get the grandchild's far subtrees, so their new balances follow from its
			// old lean.
			childBal = EQUAL;
			if (child.left != null) {
				childBal = child.left.balance;
				child.left.balance = EQUAL; // adjust child's balance to 0
			} // defaults to RC case if no left child
			if (childBal == EQUAL) { // LL Case
				node.balance = EQUAL;
				child.balance = EQUAL;
			} else if (childBal == RIGHT) { // LR Case
				node.balance = LEFT;
				child.balance = EQUAL;
			} else { // RC Case
				node.balance = EQUAL;
				child.balance = RIGHT;
			}
			// The order matters. The inner rotation must first put the grandchild at node.right,
			// because leftRotate lifts node.right.
			rightRotate(child, node);
			leftRotate(node, parent);
			// After any rotation the subtree is back to its height before the insert, so nothing
			// above changes.
			return false;
		}
		/// <summary>
		/// Mirror of growRight for a left subtree that grew by one.
		/// </summary>
		private bool growLeft(AVLNode node, AVLNode parent) {
			byte balance = node.balance;
			if (balance == RIGHT) { // parent node can still adjust, don't rebalance yet
				node.balance = EQUAL;
				return false;
			} else if (balance == EQUAL) { // one child longer; needs rebalancing
				node.balance = LEFT;
				return true;
			}
			AVLNode child = node.left; // parent node should have an attached left node
			byte childBal; // to hold the child's adjusted balance
			// LLC special case
			if (child.balance == LEFT) { 
				child.balance = node.balance = EQUAL;
				rightRotate(node, parent);
				return false;
			}
			childBal = EQUAL;
			if (child.right != null) {
				childBal = child.right.balance;
				child.right.balance = EQUAL; // adjust child's balance to 0
			} // defaults to LC case if no right child
			if (childBal == EQUAL) { // RR Case
				node.balance = EQUAL;
				child.balance = EQUAL;
			} else if (childBal == LEFT) { // RL Case
				node.balance = RIGHT;
				child.balance = EQUAL;
			} else { // LC Case
				node.balance = EQUAL;
				child.balance = LEFT;
			}
			// The inner rotation puts the grandchild at node.left before rightRotate lifts it.
			leftRotate(child, node);
			rightRotate(node, parent);
			return false;
		}
		/// <summary>
		/// Removes an element at key if it exists
		/// pre: comparison
		/// post: dictionary -> [balanced tree]
		/// </summary>
		public Object remove(long key) {
			// Cleared so a key that is not found gives null and leaves size alone.
			last = null;
			removeAt(head, null, key);
			if (last != null) {
				Object ret = last.data;
				size--;
				return ret;
			} else {
				return null;
			}

		}
		/// <summary>
		/// Removes an element at key if it exists
		/// pre: comparison
		/// post: dictionary -> [balanced tree]
		/// </summary>
		private bool removeAt(AVLNode node, AVLNode parent, long key) {
			if (node == null) return false;
			long nodeKey = node.index;
			if (key < nodeKey) { // go left
				if (node.left == null) return false;
				if (removeAt(node.left, node, key)) {
					return shrinkLeft(node, parent);
				}
				return false;
			} else if (key > nodeKey) { // go right 
				if (node.right == null) return false;
				if (removeAt(node.right, node, key)) {
					return shrinkRight(node, parent);
				}
				return false;
			} else { // found our node to remove
				// if the node has a left child, find the highest node in the left child tree to remove
				// and swap that one with this one, taking into account the left tree will need to shrink
				if (node.left != null) {
					// findHighest detaches the in-order predecessor into last and reports whether
					// the left subtree got shorter.
					bool shrink = findHighest(node.left, node);
					Object oldObj = node.data;
					AVLNode oldDown = node.down;
					// Node keeps its place and balance but takes the predecessor's key and
					// elements. last takes the removed elements back to remove.
					node.data = last.data;
					node.index = last.index;
					node.down = last.down;
					last.data = oldObj;
					last.down = oldDown;
					if (shrink) {
						return shrinkLeft(node, parent);
					}
					return false;
					// otherwise are there right subtrees? If so find the lowest node in that tree to swap
				} else if (node.right != null) {
					bool shrink = findLowest(node.right, node);
					Object oldObj = node.data;
					AVLNode oldDown = node.down;
					node.data = last.data;
					node.index = last.index;
					node.down = last.down;
					last.data = oldObj;
					last.down = oldDown;
					if (shrink) {
						return shrinkRight(node, parent);
					}
					return false;
				// Neither? It's a terminal node
				} else {
					// The head was the only node: the tree is now empty, and there are no
					// ancestors to rebalance.
					if (parent == null) { // no parent? it's head
						last = head;
						head = null;
						return false;
					} else if (parent.left == node) { // left child? set the terminal node to null
						last = parent.left;
						parent.left = null;
						// True because parent's subtree on that side is now shorter.
						return true;
					} else { // right child? set the terminal node to null
						last = parent.right;
						parent.right = null;
						return true;
					}
				}
			}
		}
		/// <summary>
		/// Removes and returns the lowest element in the dictionary.
		/// </summary>
		public Object pop() {
			if (head == null) {
				return null;
			}
			last = null;
			// The result is dropped at the root: a shorter tree needs no further work.
			findLowest(head, null); // put the lowest node in last
			if (last != null) {
				size--;
				// Only the lowest key's first element is returned; its down chain is dropped with
				// the node.
				return last.data;
			} else {
				return null;
			}
		}
		/// <summary>
		/// Removes and returns the highest element in the dictionary.
		/// </summary>
		public Object top() {
			if (head == null) {
				return null;
			}
			last = null;
			findHighest(head, null); // put the highest node in last
			if (last != null) {
				Object ret = last.data;
				size--;
				return ret;
			} else {
				return null;
			}
		}
		/// <summary>
		/// Used when a node in the tree is removed and the tree needs to modify its structure
		/// and adjust its balance. Based on the AVL algorithm for tree rebalancing.
		/// </summary>
		/// <returns> true if there is more to tree modification (in the recursive descent when unwinding the algorithm)
		/// or false if it is the end.</returns>
		private bool shrinkLeft(AVLNode node, AVLNode parent) {
			byte balance = node.balance;
			if (balance == EQUAL) { // balanced since right sub is longer than left one
				node.balance = RIGHT;
				return false;
			} else if (balance == LEFT) { // now we have to do work
				node.balance = EQUAL;
				return true;
			} else if (balance == RIGHT) {
				// Right was already taller, so it is now two out. The child exists because that
				// side is the taller one.
				AVLNode child = node.right;
				balance = child.balance;
				// since the child here is guaranteed not null, we can just switch on the balance
				if (balance == RIGHT) { // do the special LLC case
					child.balance = node.balance = EQUAL;
					leftRotate(node, parent);
					return true;
				} else if (balance == EQUAL) { // easy case for 3 grandchildren left
					node.balance = RIGHT;
					child.balance = LEFT;
					leftRotate(node, parent);
					return false;
				} else if (balance == LEFT) { // harder case for only 2 grandchildren left
					AVLNode grandChild = child.left;
					// The grandchild becomes the top. Its old lean decides which of node and child
					// gets the shorter subtree.
					balance = grandChild.balance;
					if (balance == LEFT) {
						node.balance = EQUAL;
						child.balance = RIGHT;
					} else if (balance == RIGHT) {
						node.balance = LEFT;
						child.balance = EQUAL;
					} else {
						node.balance = EQUAL;
						child.balance = EQUAL;
					}
					// adjust grandchild balance to EQUAL
					grandChild.balance = EQUAL;
					rightRotate(child, node);
					leftRotate(node, parent);
					return true;
				}
			}
			// should never be reached
			return false;
		}
		/// <summary>
		/// Used when a node in the tree is removed and the tree needs to modify its structure
		/// and adjust its balance. Based on the AVL algorithm for tree rebalancing.
		/// </summary>
		/// <returns> true if there is more to tree modification (in the recursive descent when unwinding the algorithm)
		/// or false if it is the end.</returns>
		private bool shrinkRight(AVLNode node, AVLNode parent) {
			byte balance = node.balance;
			if (balance == EQUAL) { // balanced since left sub is longer than right one
				node.balance = LEFT;
				return false;
			} else if (balance == RIGHT) { // now we have to do work
				node.balance = EQUAL;
				return true;
			} else if (balance == LEFT) {
				AVLNode child = node.left;
				balance = child.balance;
				// since the child here is guaranteed not null, we can just switch on the balance
				if (balance == LEFT) { // do the special RRC case
					child.balance = node.balance = EQUAL;
					rightRotate(node, parent);
					return true;
				} else if (balance == EQUAL) { // easy case for 3 grandchildren left
					node.balance = LEFT;
					child.balance = RIGHT;
					rightRotate(node, parent);
					return false;
				} else if (balance == RIGHT) { // harder case for only 2 grandchildren left
					AVLNode grandChild = child.right;
					balance = grandChild.balance;
					if (balance == RIGHT) {
						node.balance = EQUAL;
						child.balance = LEFT;
					} else if (balance == LEFT) {
						node.balance = RIGHT;
						child.balance = EQUAL;
					} else {
						node.balance = EQUAL;
						child.balance = EQUAL;
					}
					// adjust grandchild balance to EQUAL
					grandChild.balance = EQUAL;
					leftRotate(child, node);
					rightRotate(node, parent);
					return true;
				}
			}

			// should never be reached
			return false;
		}
		/// <summary>
		/// Finds the lowest node in a subtree (used by remove)
		/// </summary>
		private bool findLowest(AVLNode node, AVLNode parent) {
			// Detaches the leftmost node into last, splicing its right subtree into its place.
			// Returns true because that side always gets shorter.
			if (node.left == null) { // termination
				if (parent == null) {
					last = head;
					// Node is the head here and has no left child, so its right subtree becomes
					// the whole tree.
					head = head.right; // isolate this node
					return true;
				} else {
					if (parent.left == node) {
						parent.left = node.right;
					} else {
						parent.right = node.right;
					}
					last = node;
					return true;
				}
			} else {
				if (findLowest(node.left, node)) {
					return shrinkLeft(node, parent);
				}
				return false;
			}
		}
		/// <summary>
		/// Finds the highest node in a subtree (used by remove)
		/// </summary>
		private bool findHighest(AVLNode node, AVLNode parent) {
			// Detaches the rightmost node into last, splicing its left subtree into its place.
			// Returns true because that side always gets shorter.
			if (node.right == null) { // termination
				if (parent == null) {
					last = head;
					head = head.left; // isolate this node
					return true;
				} else {
					if (parent.left == node) {
						parent.left = node.left;
					} else {
						parent.right = node.left;
					}
					last = node;
					return true;
				}
			} else {
				if (findHighest(node.right, node)) {
					return shrinkRight(node, parent);
				}
				return false;
			}
		}

		/// <summary>
		/// Finds an element at a given key in this dictionary
		/// </summary>
		public Object find(long key) {
			// Only the first element at the key is returned, never its down chain.
			AVLNode currNode = head;
			while (currNode != null) {
				if (key > currNode.index) {
					currNode = currNode.right;
				} else if (key < currNode.index){
					currNode = currNode.left;
				} else {
					return currNode.data;
				}
			}
			return null;
		}
		/// <summary>
		/// Gets the earliest node (from pop op) without removing it
		/// </summary>
		public AVLNode peek() {
			if (head == null) {
				return null;
			}
			last = null;
			findLowest(head, null); // put the lowest node in last
			// Undoes the count so the insert below leaves size where it was.
			size--;
			// Reinsertion may reshape the tree. The node returned is the new one made by insert,
			// with the same data, key and down chain.
			insert(last.data, last.index, last.down); // re-insert our peeked node
			return last;
		}
		/// <summary>
		/// Gets the latest node (from top op) without removing it
		/// </summary>
		public AVLNode teek() {
			if (head == null) {
				return null;
			}
			last = null;
			findHighest(head, null); // put the highest node in last
			// Undoes the count so the insert below leaves size where it was.
			size--;
			insert(last.data, last.index, last.down); // re-insert our teeked node
			return last;
		}
		/// <summary>
		/// Needs node.left to be non-null. The left child takes node's place under parent, or
		/// becomes the head. Balances are left to the caller.
		/// </summary>
		private void rightRotate(AVLNode node, AVLNode parent) {
			AVLNode temp = node.left;
			if (parent != null) {
				if (parent.left == node) {
					parent.left = temp;
				} else {
					parent.right = temp;
				}
			} else {
				head = temp;
			}
			node.left = temp.right;
			temp.right = node;
		}
		/// <summary>
		/// Needs node.right to be non-null. The right child takes node's place under parent, or
		/// becomes the head. Balances are left to the caller.
		/// </summary>
		private void leftRotate(AVLNode node, AVLNode parent) {
			AVLNode temp = node.right;
			if (parent != null) {
				if (parent.left == node) {
					parent.left = temp;
				} else {
					parent.right = temp;
				}
			} else {
				head = temp;
			}
			node.right = temp.left;
			temp.left = node;
		}

		/// <summary>
		/// Compares two string values of floating point numbers using &lt;
		/// </summary>
		private bool isLT(string A, string B) {
			// Compares the text under the current culture, not the values: "10" sorts before "9".
			return A.CompareTo(B) < 0;
		}
		/// <summary>
		/// Compares two string values of floating point numbers using &gt;
		/// </summary>
		private bool isGT(string A, string B) {
			return A.CompareTo(B) > 0;
		}
		/// <summary>
		/// Returns the count of nodes in this dictionary 
		/// </summary>
		public int count() {
			// Number of keys, not of elements.
			return size;
		}
		public override string ToString() {
			return ToString(null);
		}
		private string ToString(AVLNode t) {
			string rep = "";
			// A null t marks the top-level call, which prints the header and starts at the head.
			// Recursive calls always pass a node.
			if (t == null) {
				rep = rep + "AVLTree Node Dump: Size - " + size + "\n";
				t = head;
			}
			if (t == null) {
				return rep;
			}
			if (t.left != null) rep += ToString(t.left);
			// Keys come out in order; the head is marked with "*".
			rep += t.ToString(t == head);
			if (t.right != null) rep += ToString(t.right);
			return rep;
		}
	}
}
