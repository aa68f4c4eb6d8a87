using System;
using System.Collections;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Reflection;

namespace Selriren.Zalvinia.TachoData.TachoTerminal
{
	/// <summary>
	/// Collects concrete types implementing or deriving from PluginType, found in *.dll files of
	/// the added directories, or of the current directory when none were added.
	/// </summary>
	public class PluginManager : Component
	{
		#region Поля

		private Container _components;
		private Type _tPluginType;
		private string _sPluginType;
		private readonly Hashtable _htWorkDir = new Hashtable();
		private readonly ArrayList _alPlugin = new ArrayList();

		#endregion
		#region Конструкторы

		public PluginManager(IContainer container)
			: this()
		{
			///
			/// Required for Windows.Forms Class Composition Designer support
			///
			container.Add(this);
			InitializeComponent();

		}
		public PluginManager()
		{
		}
		#endregion	// Конструкторы

		#region Функции Dispose

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose(bool disposing)
		{
			if (disposing && _components != null)
			{
				_components.Dispose();
			}

			base.Dispose(disposing);
		}

		private void InitializeComponent()
		{
			_components = new Container();
		}

		#endregion	// Функции Dispose
		#region Свойства

		/// <summary>
		/// Returns a copy in Hashtable order, not the order directories were added.
		/// </summary>
		public DirectoryInfo[] WorkingDirectory
		{
			get
			{
				var ret = new DirectoryInfo[_htWorkDir.Count];
				_htWorkDir.Values.CopyTo(ret, 0);
				return ret;
			}
		}
		#endregion	// Свойства

		#region Функции

		/// <summary>
		/// Add the directories to specified
		/// </summary>
		/// <param name="name">Фullname for the directory to add</param>
		/// <returns>
		/// true - The added directory
		/// false - The specified directory name does not exist or exists fullname used
		/// </returns>
		public bool AddDirectory(String name)
		{
			// Keys are the name exactly as given, so one directory spelled two ways is added
			// twice.
			if (!Directory.Exists(name) || _htWorkDir.ContainsKey(name))
			{
				return false;
			}

			_htWorkDir[name] = new DirectoryInfo(name);

			return true;
		}

		/// <summary>
		/// Forces the loader to load current directory and search for plugins.
		/// </summary>
		public void Refresh()
		{
			// Setting PluginType already runs this; call it again after AddDirectory to pick up
			// new directories.
			if (PluginType == null)
			{
				throw new NotSupportedException("Plug-in type not specified");
			}

			// reset plugins
			if (_alPlugin.Count != 0)
			{
				_alPlugin.Clear();
			}

			// reload plugins
			if (_htWorkDir.Count != 0)
			{
				foreach (DirectoryInfo di in _htWorkDir.Values)
				{
					LoadPlugins(di);
				}
			}
			else
			{
				LoadPlugins(new DirectoryInfo(Environment.CurrentDirectory));
			}
		}

		/// <summary>
		/// Load plugins from directory di
		/// </summary>
		/// <param name="di">The directory containing plugins</param>
		private void LoadPlugins(DirectoryInfo di)
		{
			FileInfo[] files = di.GetFiles("*.dll");
			foreach (FileInfo fi in files)
			{
				// Any failure, such as a non-assembly file or types that fail to load, skips that
				// whole file and is only traced.
				try
				{
					Assembly asm = Assembly.LoadFile(fi.FullName);
					if (asm == null)
					{
						continue;
					}
					Type[] types = asm.GetTypes();
					if (_tPluginType.IsInterface)
					{
						foreach (Type t in types)
						{
							if (t.IsAbstract)
							{
								continue;
							}
							// Matches by interface name, not identity, so a same-named interface
							// from another assembly also matches.
							if (t.GetInterface(_sPluginType) != null)
							{
								// The list stays sorted by full name; a name already present, even
								// from an earlier file, is not added again.
								var index = _alPlugin.BinarySearch(t);
								if (index < 0)// not already in the list
								{
									// insert into sorted order
									_alPlugin.Insert(~index, new PluginInfo(t, asm, fi.FullName));
								}
							}
						}
					}
					if (_tPluginType.IsClass)
					{
						foreach (Type t in types)
						{
							if (t.IsAbstract)
							{
								continue;
							}
							// False for PluginType itself, so only derived classes are found.
							if (t.IsSubclassOf(_tPluginType))
							{
								var index = _alPlugin.BinarySearch(t);
								if (index < 0)	// not already in the list
								{
									// insert into sorted order
									_alPlugin.Insert(~index, new PluginInfo(t, asm, fi.FullName));
								}
							}
						}
					}
				}
				catch (Exception ex)
				{
					Trace.WriteLine(string.Format("{0}.LoadPlugins(); Plugin: {1}; Exception: {2};", GetType().Name, fi.FullName, ex.Message));
				}
			}
		}

		#endregion	// Функции
		#region Редко используемые свойства

		/// <summary>
		/// Specifies the <i>Type</i> of the plugin to search
		/// </summary>
		public Type PluginType
		{
			get
			{
				return _tPluginType;
			}
			set
			{
				// Null or the current type is ignored and causes no reload.
				if (value == null || value == _tPluginType)
				{
					return;
				}
				if (value != null && !value.IsInterface && !value.IsClass)
				{
					throw new ArgumentOutOfRangeException("value", value, "value must be interface or class");
				}
				// Any new type clears and reloads the list at once.
				_sPluginType = (_tPluginType = value).ToString();
				Refresh();
			}
		}

		/// <summary>
		/// Gets a list of plugins.
		/// </summary>
		public PluginInfo[] Plugins
		{
			get
			{
				return (PluginInfo[])_alPlugin.ToArray(typeof(PluginInfo));
			}
		}
		#endregion	// Редко используемые свойства
		#region Редко используемые индексаторы

		/// <summary>
		/// Index by number
		/// </summary>
		/// <param name="i">The number to index</param>
		/// <returns>The information about the plugin</returns>
		public PluginInfo this[int i]
		{
			get
			{
				return null;
			}
		}
		#endregion	// Редко используемые индексаторы
	}
}
