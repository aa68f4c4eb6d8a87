/*
 * Accepts TCP connections on one configured port and routes their data to device plug-ins. A
 * background thread wraps each client in a TcpReceiver and adds it to _receivers. The first batch
 * from a receiver picks the device through TerminalManager.GetDevice, and that device may swap in
 * its own receiver. A one-minute timer evicts receivers idle for over five minutes, and SendData
 * routes outgoing bytes by DeviceId. All these threads share _receivers, guarded by locking it.
 */
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Diagnostics;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;

namespace Selriren.Zalvinia.TachoData.TachoTerminal
{
	class TcpTerminal : Terminal
	{
		/// <summary>
		/// Accepts 0 through 65535, so 70000 throws. It must be set before Start, because the
		/// listener thread reads it when it binds.
		/// </summary>
		public int Port
		{
			set
			{
				if (0 > value || value > ushort.MaxValue)
					throw new ArgumentOutOfRangeException("value", "Неверное значение сетевого порта сервера.");
				_port = value;
			}
			get { return _port; }
		}

		private readonly List<ITcpReceiver> _receivers = new List<ITcpReceiver>();
		private readonly TraceSwitch _tsTerm = new TraceSwitch("Terminal", "Terminal");


		public TcpTerminal(TerminalManager terminalManager)
			: base(terminalManager)
		{
		}

		public override void Dispose()
		{
			Stop();
		}

		protected override void Initialize()
		{
		}

		protected override void OnData(EventArgs args)
		{
			throw new Exception("The method or operation is not implemented.");
		}

		private Thread _listenerThread;
		private int _port;
		private TcpListener _server;
		private Timer _collectTimer;
		private IPAddress _translatorAddress;
		private TcpClient _translatorClient;
		private int _translatorPort;

		public override void Start()
		{
			_listenerThread = new Thread(ListenerThread) {Name = "TCP Listener Thread", IsBackground = true};
			_listenerThread.Start();
			_collectTimer = new Timer(OnCollect);
			_collectTimer.Change(TimeSpan.FromSeconds(0), TimeSpan.FromMinutes(1));

			var translatorIP = ConfigurationManager.AppSettings["TranslatorIP"];
			if (string.IsNullOrEmpty(translatorIP))
				return;

			// The setting is read as address:port; a value without a colon makes parts[1] throw
			// out of Start.
			var parts = translatorIP.Split(':');
			_translatorClient = new TcpClient();
			_translatorAddress = IPAddress.Parse(parts[0]);
			_translatorPort = int.Parse(parts[1]);
			if (_translatorAddress != null) _translatorClient.Connect(_translatorAddress, _translatorPort);
		}

		private void OnCollect(object state)
		{
			// Stopping the timer first keeps a slow pass from overlapping the next tick; the last
			// line restarts it a minute after this pass finishes.
			_collectTimer.Change(-1, -1);
			lock (_receivers)
			{
				var now = DateTime.Now;
				var maxLifeTime = TimeSpan.FromMinutes(5);

				// Stale receivers are gathered into a list before removal because _receivers
				// cannot change while it is enumerated. A receiver last heard from six minutes ago
				// exceeds the five-minute limit and is dropped; CloseClient comes first because
				// Dispose leaves the socket open.
				var receivers = _receivers.AsParallel().Where(receiver => now - receiver.LastReceiveTime > maxLifeTime).ToList();
				foreach (var receiver in receivers)
				{
					_receivers.Remove(receiver);
					receiver.CloseClient();
					receiver.Dispose();
				}
			}
			GC.Collect();
			GC.WaitForPendingFinalizers();
			_collectTimer.Change(TimeSpan.FromMinutes(1), TimeSpan.FromMinutes(1));
		}

		public override void Stop()
		{
			_server.Stop();
			_listenerThread.Abort();
			_listenerThread.Join();
			_collectTimer.Change(-1, -1);
			lock (_receivers)
			{
				foreach (var receiver in _receivers)
				{
					// Unsubscribing before closing keeps the close-time flush of leftover bytes
					// from reaching receiver_OnData.
					receiver.OnData -= receiver_OnData;
					receiver.CloseClient();
					receiver.Dispose();
				}
				_receivers.Clear();
			}
			if (_translatorClient != null) _translatorClient.Close();
		}

		private void ListenerThread()
		{
			_server = new TcpListener(new IPEndPoint(IPAddress.Any, Port));
			_server.Start();
			Trace.WriteLineIf(TsTerm.TraceInfo, DateTime.Now + " TCP Terminal launched.");
			while (_listenerThread.IsAlive)
			{
				try
				{
					var client = _server.AcceptTcpClient();
					// The receiver starts reading in its constructor, before the subscription
					// below; TcpReceiver waits up to a second for a subscriber.
					var receiver = new TcpReceiver(client);
					Trace.WriteLine("AcceptTcpClient(): address - " + client.Client);
					receiver.OnData += receiver_OnData;

					lock (_receivers)
					{
						_receivers.Add(receiver);
					}
				}
				catch (ObjectDisposedException)
				{
					// Stop() has closed the listener: leave the loop instead of spinning until the
					// abort lands, which crashes Mono.
					break;
				}
				catch (ThreadAbortException)
				{
					Trace.WriteLineIf(TsTerm.TraceInfo, "Listening thread has closed", TsTerm.DisplayName);
					break;
				}
				catch (Exception ex)
				{
					Trace.WriteLineIf(TsTerm.TraceError, GetType() + ".ListenerThread(): " + ex.Message);
				}
			}
		}

		/// <summary>
		/// Runs on a pool thread for each batch, and the receive callback waits for it before
		/// reading again.
		/// </summary>
		private void receiver_OnData(object sender, EventArgs e)
		{
			var receiver = sender as ITcpReceiver;
			var args = e as TcpOnDataEventArgs;

			if (receiver == null || args == null)
			{
				Trace.WriteLineIf(_tsTerm.TraceError, "receiver_OnData unknown error!");
				return;
			}

			try
			{
				// A device is chosen only on the first batch; later batches reuse receiver.Device.
				var device = receiver.Device;
				if (device == null)
				{
					device = TerminalManager.GetDevice(args.Data);

					if (device == null)
					{
						Trace.WriteLine(Encoding.ASCII.GetString(args.Data));
						Trace.WriteLineIf(_tsTerm.TraceWarning, "Unknown packet from: " + receiver);
						// Unrecognised data gets an ASCII error reply and the connection is
						// closed. The receiver stays in _receivers until the idle check removes it
						// about five minutes later.
						var ret = Encoding.ASCII.GetBytes("Error! Can't recognize this.");
						receiver.Send(ret, ret.Length);
						receiver.CloseClient();
						receiver.Dispose();
						return;
					}
					receiver.Device = device;
                    // get out receiver
                    var rdevice = device as IReceiverDevice;
                    if (rdevice != null)
                    {
                        // The device sees the first batch, the current receiver and this
                        // terminal's Protocol, and may return a replacement for the connection.
                        var newReceiver = rdevice.GetReceiver(args.Data, receiver, Protocol) as ITcpReceiver;
                        if (newReceiver != null)
                        {
                            receiver.OnData -= receiver_OnData;

                            lock (_receivers)
                            {
                                _receivers.Remove(receiver);
                                _receivers.Add(newReceiver);
                            }

                            // Disposing tells the old receiver's callback, which is waiting on
                            // this handler, not to start another read.
                            receiver.Dispose();

                            newReceiver.OnData += receiver_OnData;
                            receiver = newReceiver;
                        }
                    }
				}

				// обработка
				var messages = device.OnData(new ReceiveDataEventArgs(args.Data, Protocol, receiver.Tag));
				if (messages != null)
				{
					foreach (var message in messages)
					{
						TerminalManager.FillDeviceInfo(message.DeviceInfo);

						// A negative id means the controller is unknown and leaves the receiver's
						// id as it was; ids 5 then -1 leave DeviceId at 5.
						if (message.DeviceInfo.DeviceId >= 0)
							receiver.DeviceId = message.DeviceInfo.DeviceId;

						message.DeviceInfo.EndPoint = args.Address;

						if (message.DeviceInfo.DeviceId < 0)
						{
							Trace.WriteLineIf(_tsTerm.TraceWarning, "Контроллер " + message.DeviceInfo + " не найден в БД");
						}
						
					}
				}
			}
			catch (Exception exception)
			{
				Trace.WriteLineIf(_tsTerm.TraceError, GetType() + ".receiver_OnData: " + exception.Message + exception.StackTrace);
			}
		}

		/// <summary>
		/// Scans from newest to oldest, so when two receivers carry the same id the most recently
		/// added one gets the data. Negative ids never match.
		/// </summary>
		public override bool SendData(int id, byte[] data)
		{
			lock (_receivers)
			{
				for (int i = _receivers.Count - 1; i >= 0; i--)
				{
					var receiver = _receivers[i];
					if (receiver.DeviceId == id && id >= 0)
					{
						return receiver.Send(data, data.Length);
					}
				}
			}

			return false;
		}

	}
}
