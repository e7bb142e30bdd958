using System.Collections;

namespace EldeRen.Builder
{
	/// <summary>
	/// The type, id and name of every main object.
	/// </summary>
	public class MainInfoStore
	{
		private ArrayList mains = new ArrayList();

		public void Add(string objType, string id, string name)
		{
			mains.Add(new string[] { objType, id, name });
		}

		public bool IsMainObjectByTypeId(string objType, string id)
		{
			foreach (string[] main in mains)
			{
				if (main[0] == objType && main[1] == id)
					return true;
			}
			return false;
		}

		/// <summary>
		/// Finds the main whose name, lower-cased and with "." as "\", equals name; null if none.
		/// </summary>
		public string GetMainName(string name)
		{
			foreach (string[] main in mains)
			{
				if (main[2].ToLower().Replace('.', '\\') == name)
					return main[2];
			}
			return null;
		}
	}
}
