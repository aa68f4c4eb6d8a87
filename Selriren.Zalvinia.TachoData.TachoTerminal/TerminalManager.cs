/*
 * Builds the device list and the terminals at construction. Device plug-ins are loaded from
 * Devices folders and given this manager; terminals named in configuration are created, then all
 * started. Terminals call GetDevice to pick the plug-in for unrecognised bytes. Dispose stops and
 * disposes each terminal before clearing both lists.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Configuration;
using System.Diagnostics;
using System.Linq;
using Selriren.Base.Server;

namespace Selriren.Zalvinia.TachoData.TachoTerminal
{
	public class TerminalManager : IDisposable
	{
		private readonly TraceSwitch _tsTerm = new TraceSwitch("TerminalManager", "TerminalManager");

		private readonly List<Terminal> _terminals = new List<Terminal>();

		private readonly PluginManager _devicePluginManager = new PluginManager();


		/// <summary>
		/// Joined without a separator, so this path depends on ApplicationBase ending in one.
		/// AddDirectory ignores either path if its folder does not exist.
		/// </summary>
		private readonly string _applicationBaseDevicePath = AppDomain.CurrentDomain.SetupInformation.ApplicationBase + "Devices";
		private readonly string _currentDirectoryDevicePath = Environment.CurrentDirectory + "\\Devices";

		private readonly List<IDevice> _devices = new List<IDevice>();

		public TerminalManager(Service tachoDataService)
		{
			Server = tachoDataService;
			LoadDevices();
			LoadTerminals();
		}

		public Service Server
		{
			get; private set;
		}

		public void Dispose()
		{
			Dispose(true);
			GC.SuppressFinalize(this);
		}

		private void Dispose(bool disposing)
		{
			if (disposing)
			{
				foreach (var terminal in _terminals)
				{
					terminal.Stop();
					terminal.Dispose();
				}
			}
			_terminals.Clear();
			_devices.Clear();
		}

		private void LoadDevices()
		{
			try
			{
				_devices.Clear();
				_devicePluginManager.AddDirectory(_applicationBaseDevicePath);
				_devicePluginManager.AddDirectory(_currentDirectoryDevicePath);
				// Setting PluginType triggers the directory scan, so it must follow AddDirectory.
				// Setting the same type again is ignored and would not rescan.
				_devicePluginManager.PluginType = typeof(IDevice);

				var infos = _devicePluginManager.Plugins;
				Trace.WriteLineIf(_tsTerm.TraceInfo, "LoadDevices: arPluginInfo.Length = " + infos.Length);
				// Plug-ins come in ordinal order of full type name, which is also the order
				// GetDevice tries them. A constructor that throws ends the loop, so later plug-ins
				// are not loaded.
				foreach (var device in infos.Select(info => (IDevice) info.GetPlugin()))
				{
					device.Manager = this;
					_devices.Add(device);
					Trace.WriteLineIf(_tsTerm.TraceInfo, "Loaded device " + device.GetType());
				}
			}
			catch (Exception ex)
			{
				Trace.WriteLineIf(_tsTerm.TraceError, "LoadDevices(): " + ex.Message);
			}
		}

		private void LoadTerminals()
		{
			try
			{
				var terminalsConfig = ConfigurationManager.AppSettings["Terminals"];
				if (string.IsNullOrWhiteSpace(terminalsConfig))
				{
					return;
				}
				var enabledTerminals = new List<string>();
				// Names are matched exactly, without trimming: "A, B" enables "A" and " B", so a
				// section named B stays off.
				enabledTerminals.AddRange(terminalsConfig.Split(','));


				var terminals = (Hashtable)ConfigurationManager.GetSection("Terminals");
				foreach (DictionaryEntry item in terminals)
				{
					var hash = item.Value as Hashtable;
					if (hash == null || hash.Count == 0)
					{
						continue;
					}

					var type = hash["type"] as string;
					switch (type)
					{
						case "TCPTerminal":
							{
								if (enabledTerminals.Contains(item.Key as string))
								{
									var port = hash["port"] as string;
									if (!string.IsNullOrEmpty(port))
									{
										// A non-numeric or out-of-range port throws into the catch
										// below, and then no terminal is started at all.
										var terminal = new TcpTerminal(this)
										{
											Name = item.Key as string,
											Port = int.Parse(port),
											Protocol = hash["protocol"] as string
										};
										_terminals.Add(terminal);
									}
								}
							}
							break;
						default:
							Trace.WriteLineIf(_tsTerm.TraceWarning, "Terminal type: " + hash["type"] + " is not supported");
							break;
					}

				}

				foreach (var terminal in _terminals)
				{
					terminal.Start();
				}

			}
			catch (Exception ex)
			{
				Trace.WriteLineIf(_tsTerm.TraceError, "Loading terminals... " + ex.Message);
			}
		}

		public IDevice GetDevice(Byte[] data)
		{
			// Returns the first device whose SupportData accepts the bytes, or null.
			return _devices.FirstOrDefault(device => device.SupportData(data));
		}

		public void FillDeviceInfo(IDeviceInfo info)
		{
		}
	}
}
