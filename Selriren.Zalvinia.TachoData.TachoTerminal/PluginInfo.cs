/*
 * Records one plug-in type found by the loader, together with its assembly and file, and creates
 * instances on demand. Instances sort by ordinal comparison of full type name, and CompareTo also
 * accepts a bare Type, so a sorted list of these can be searched by type directly.
 */
using System;
using System.Reflection;

namespace Selriren.Zalvinia.TachoData.TachoTerminal
{
	public class PluginInfo : IComparable
	{
		private readonly Type _type;
		private readonly Assembly _assembly;
		private readonly string _file;

		public PluginInfo(Type typ, Assembly asm, string filename)
		{
			_type = typ;
			_assembly = asm;
			_file = filename;
		}

		public Type PluginType
		{
			get
			{
				return _type;
			}

		}
		public Assembly PluginAssembly
		{
			get
			{
				return _assembly;
			}

		}
		public String PluginFile
		{
			get
			{
				return _file;
			}
		}

		/// <summary>
		/// The type needs a public parameterless constructor, and a new instance is made on every
		/// call.
		/// </summary>
		public Object GetPlugin()
		{
			return Activator.CreateInstance(PluginType);
		}

		#region Члены IComparable

		public int CompareTo(object o)
		{
			var type = o as Type;
			if (type != null)
			{
				return String.Compare(
					PluginType.FullName, type.FullName,
					StringComparison.Ordinal
					);
			}
			return String.Compare(PluginType.FullName, ((PluginInfo)o).PluginType.FullName, StringComparison.Ordinal);
		}

		#endregion

		// this gives us an implicit cast from PluginInfo to Type
		public static implicit operator Type(PluginInfo pi)
		{
			return pi.PluginType;
		}
	}
}
