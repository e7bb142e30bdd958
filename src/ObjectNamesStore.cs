using System.Collections;

namespace EldeRen.Builder
{
	/// <summary>
	/// The names of every object that has a state file.
	/// </summary>
	public class ObjectNamesStore : IEnumerable
	{
		private ArrayList names = new ArrayList();

		public void Add(string name)
		{
			names.Add(name);
		}

		public IEnumerator GetEnumerator()
		{
			return names.GetEnumerator();
		}
	}
}
