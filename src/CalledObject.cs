namespace EldeRen.Builder
{
	/// <summary>
	/// One source to compile and the class name the call factory knows it by.
	/// </summary>
	public class CalledObject
	{
		private string sourceName;
		private string className;

		public CalledObject(string sourceName, string className)
		{
			this.sourceName = sourceName;
			this.className = className;
		}
		public string SourceName
		{
			get
			{
				return sourceName;
			}
		}
		public string ClassName
		{
			get
			{
				return className;
			}
		}
	}
}
