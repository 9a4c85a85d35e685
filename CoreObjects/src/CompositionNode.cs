using System;
using System.Collections;
using System.Collections.Generic;

namespace Wavelet_Tracker
{
	//
	// CompositionNode
	//
	// This is the class that gets returned by all queries
	// to our core process. Presently, our composition
	// 'file' is going to be just a list of these.
	//
	public class CompositionNode
	{
		// Two datatypes to store.
		public string name;
		private ArrayList attributes;
		private ArrayList children;
		
		// Constructor - set node name and create our arrayLists.
		public CompositionNode(string nodeName)
		{
			name=nodeName;
			// Never leaves name null or empty, so the name.Equals calls in the child lookups
			// cannot hit a null name.
			if(name==null || name.Length==0) 
				name="[NODE NAME NOT SPECIFIED]";
			children=new ArrayList();
			attributes=new ArrayList();
		}

		// Children management for shortcut-type compositionsource
		public CompositionNode getChild(string childName)
		{
			for(int i=0;i<children.Count;i++)
			{
				CompositionNode cn=(CompositionNode)children[i];
				// addChild does not reject duplicate names, so only the first child with a
				// matching name is returned.
				if(cn.name.Equals(childName))
				{
					return cn;
				}
			}
			return null;
		}

		// If we want to add a child to the list of children,
		// use this method
		public void addChild(CompositionNode child)
		{
			children.Add(child);
		}
		
		// If you just want to list the entire child structure...
		public ArrayList getChildren()
		{
			// Shallow clone: callers can add to or remove from the returned list without touching
			// this node, but the nodes in it are shared.
			return (ArrayList)children.Clone();
		}

		public List<CompositionNode> getChildren(string nameFilter)
		{
			ArrayList allchildren = getChildren();
			List<CompositionNode> results = new List<CompositionNode>();
			foreach (CompositionNode node in allchildren)
			{
				if (node.name.Equals(nameFilter))
					results.Add(node);
			}
			return results;
		}
		public void removeChild(CompositionNode child)
		{
			// Removes only the first occurrence, so a child added twice stays listed once.
			children.Remove(child);
		}
		
		//get an attribute
		//returns null if not found.
		public object getAttribute(string attrName)
		{
			for(int i=0;i<attributes.Count;i++)
			{
				NodeAttribute nat=(NodeAttribute)attributes[i];
				if(nat.name.Equals(attrName))
				{
					return nat.data;
				}
			}
			return null;
		}

		//
		// setAttribute
		// this goes through to edit the attribute 'attrName'
		// if it doesn't exist, then it will be created.
		public void setAttribute(string attrName,object data)
		{
			// Every matching entry is updated, and a new one is added only when none match, so
			// names stay unique when set through here.
			bool foundIt=false;
			for(int i=0;i<attributes.Count;i++)
			{
				NodeAttribute nat=(NodeAttribute)attributes[i];
				if(nat.name.Equals(attrName))
				{
					nat.data=data;
					foundIt=true;
				}
			}
			if(!foundIt)
			{
				NodeAttribute nat=new NodeAttribute(attrName,data);
				attributes.Add(nat);
			}
		}
		
		//get a list of attributes!
		public ArrayList getAttributes()
		{
			// Unlike getChildren, this is the live list, so changes to it change the node.
			return attributes;
		}
		
		//debugging
		public override string ToString()
		{
			string retVal="";
			for(int i=0;i<attributes.Count;i++)
			{
				NodeAttribute nat=(NodeAttribute)attributes[i];
				retVal=retVal+nat.ToString()+"  ";
			}
			return name+": "+retVal;
		}

		//
		// 1.0: methods that copy the node. Note that the attribute data are
		//      copied as *references*.
		//      
		// make a shallow copy of the current node
		public CompositionNode copy()
		{
			CompositionNode newCopy=new CompositionNode(name);
			foreach(NodeAttribute attr in attributes)
			{
				// Children are not copied, and attribute data objects are shared with the
				// original.
				newCopy.setAttribute(attr.name,attr.data);
			}
			return newCopy;
		}
		
		public CompositionNode copyRecursive()
		{
			CompositionNode newCopy=new CompositionNode(name);
			foreach(NodeAttribute attr in attributes)
			{
				newCopy.setAttribute(attr.name,attr.data);
			}
			foreach(CompositionNode child in children)
			{
				// The child graph must not contain cycles, or this recursion never ends.
				newCopy.addChild(child.copyRecursive());
			}
			return newCopy;
		}
	}
}
