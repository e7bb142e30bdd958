using System.Collections;
using System.Collections.Specialized;

namespace EldeRen.Builder
{
	/// <summary>
	/// The sources of one assembly, keyed by object name and enumerated in the order added.
	/// </summary>
	public class CalledObjectCollection : IEnumerable
	{
		private OrderedDictionary calledObjects = new OrderedDictionary();

		public CalledObject this[string key]
		{
			get
			{
				return (CalledObject)calledObjects[key];
			}
			set
			{
				calledObjects[key] = value;
			}
		}

		public IEnumerator GetEnumerator()
		{
			return calledObjects.Values.GetEnumerator();
		}
	}
}
