/*
 * Holders for what endStateLoad records about each called object (its parameter list, factory
 * action and business component flag), plus ObjectParm, one declared parameter.
 */
using System;
using System.Collections;
using EldeRen.Utils;

namespace EldeRen.Builder
{
	public class ObjectCalledInfo
	{
		private ArrayList parms;
		private FactoryAction actionOnCall;
		private bool isBC;
		public ObjectCalledInfo()
		{
		}

		public ArrayList Parms
		{
			set
			{
				parms = value;
			}
			get
			{
				return parms;
			}
		}
		public FactoryAction ActionOnCall
		{
			set
			{
				actionOnCall = value;
			}
			get
			{
				return actionOnCall;
			}
		}

		public bool isBusinessComponent
		{
			set
			{
				isBC = value;
			}
			get
			{
				return isBC;
			}
		}
		
	}

	public class ObjectParm
	{
		private string name;
		private string type;
		private string io;

		public ObjectParm(string name, string type, string IO)
		{
			this.name = name;
			this.type = type;
			this.io = IO;
		}
		public string Name
		{
			get
			{
				return name;
			}
		}
		public string Type
		{
			get
			{
				return type;
			}
		}
		/// <summary>
		/// Holds "out", "ref", or an empty string for by-value parameters, as gxToCsharpIO produces
		/// them.
		/// </summary>
		public string IO
		{
			get
			{
				return io;
			}
		}

	}
}
