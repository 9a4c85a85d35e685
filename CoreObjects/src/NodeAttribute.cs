/*
 * Holds one name and value pair of a composition node; its text form is name=value, with %NULL%
 * standing in for a null value.
 */
namespace Wavelet_Tracker
{
	/// <summary>
	/// Attributes inside CompositionNodes
	/// </summary>
	public class NodeAttribute
    {
		public string name;
		public object data;

		public NodeAttribute(string name, object data) {
			this.name = name;
			this.data = data;
		}

		public override string ToString()
        {
            if (data == null) return name + "=%NULL%";
			return name+"="+data.ToString();
		}
	}
}
