/*
 * Wraps one accepted TcpClient and turns its byte stream into batches. The constructor starts an
 * asynchronous read at once. Each callback appends to a shared StateObject and keeps reading while
 * the socket reports more bytes waiting, then raises OnData with everything gathered. It waits on
 * each handler before reading on, and stops reading on if Dispose has been called. When the peer
 * closes, leftover bytes are flushed without waiting and reading stops.
 */
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Diagnostics;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;

namespace Selriren.Zalvinia.TachoData.TachoTerminal
{
	public class TcpReceiver : ITcpReceiver
	{
		/// <summary>
		/// The counter is shared across instances and post-incremented, so the first receiver gets
		/// id 0 and the next gets 1.
		/// </summary>
		protected static int GlobalReceiverId;
		protected int ReceiverId;

		protected bool disposed;
		protected TcpClient m_client;
		private readonly ManualResetEvent _receiveDone = new ManualResetEvent(false);
		/// <summary>
		/// Starts at construction time, so a client that never sends is still evicted by the
		/// terminal's idle check once it is old enough.
		/// </summary>
		protected DateTime lastReceiveTime = DateTime.Now;
		protected long receive_counter;
		private readonly TraceSwitch _tsTerm = new TraceSwitch("Terminal", "TCP");
		private DateTime _inBitrateStart = DateTime.MinValue;
		private DateTime _outBitrateStart = DateTime.MinValue;
		private int _totalBytesReceived;

		/// <summary>
		/// Holds the read state for one connection: Buffer is reused for every read, while Data
		/// keeps bytes across reads until a batch is raised.
		/// </summary>
		protected class StateObject
		{
			public const int BufferSize = 2048;
			public Socket WorkSocket = null;
			public byte[] Buffer = new byte[BufferSize];
			public List<byte> Data = new List<byte>();
			public StringBuilder Sb = new StringBuilder();
		}

		public TcpReceiver(TcpClient client)
		{
			ReceiverId = GlobalReceiverId++;
			m_client = client;

			var state = new StateObject { WorkSocket = m_client.Client };

			// Without a socket no read is started, so this receiver never raises OnData.
			if (m_client.Client == null)
				return;

			m_client.Client.BeginReceive(state.Buffer, 0, StateObject.BufferSize, SocketFlags.None, ReceiveDataCallback, state);

			Trace.WriteLineIf(_tsTerm.TraceVerbose, GetType() + " Created. Client: " + m_client.Client.RemoteEndPoint);
		}

		public void CloseClient()
		{
			m_client.Close();
		}

		/// <summary>
		/// Only marks the receiver; the socket stays open, which is why callers also call
		/// CloseClient. The receive callback checks the flag before starting another read.
		/// </summary>
		public virtual void Dispose()
		{
			disposed = true;
			var timeStart = DateTime.Now;
			Trace.WriteLineIf(_tsTerm.TraceVerbose, GetType() + ".Dispose: " + (DateTime.Now - timeStart).TotalMilliseconds +" Id: "+ReceiverId);
		}

		public virtual event EventHandler OnData;

		protected virtual void ReceiveDataCallback(IAsyncResult ar)
		{
			try
			{
				var state = ar.AsyncState as StateObject;
				if (state == null) return;
				var client = state.WorkSocket;

				int read = client.EndReceive(ar);

				if (read > 0)
				{
					byte[] bytes = new byte[read];
					Array.Copy(state.Buffer, 0, bytes, 0, read);
					state.Data.AddRange(bytes);
					// Bytes still queued mean the message may be split, so reading continues
					// before dispatch. For example, if 3000 bytes are waiting, a 2048-byte read
					// leaves 952 available and a second read follows, so handlers get one
					// 3000-byte array.
					if (client.Available > 0)
					{
						m_client.Client.BeginReceive(state.Buffer, 0, StateObject.BufferSize, SocketFlags.None, ReceiveDataCallback, state);
					}
					else
					{
						// The terminal subscribes just after the constructor has started receiving,
						// so the first bytes can arrive before it has.
						SpinWait.SpinUntil(() => OnData != null, 1000);
						// If nobody subscribed within the wait, Data is not cleared and these
						// bytes are put in front of the next batch.
						if (OnData != null)
						{
							var tcpEvArgs = new TcpOnDataEventArgs
							{
								Address = m_client.Client.RemoteEndPoint as IPEndPoint,
								Data = state.Data.ToArray()
							};
							state.Data.Clear();
							var invocationList = OnData.GetInvocationList();
							// Each handler is waited for: one may hand the connection to a device's own
							// receiver and dispose this one, which must then stop receiving.
							foreach (var msgHandler in invocationList)
							{
								((EventHandler) msgHandler).BeginInvoke(this, tcpEvArgs, OnDataAsyncCallback, msgHandler).AsyncWaitHandle.WaitOne();
							}
							receive_counter++;
						}
						// Updated even when no handler ran, so the idle check counts from the last
						// bytes received.
						lastReceiveTime = DateTime.Now;
						_receiveDone.Set();
						// Once disposed, this receiver starts no new read and leaves the socket to
						// whoever now owns it.
						if (!disposed)
							m_client.Client.BeginReceive(state.Buffer, 0, StateObject.BufferSize, SocketFlags.None, ReceiveDataCallback, state);
					}
				}
				else
				{
					// Only two or more leftover bytes are raised when the peer closes; a single
					// byte is dropped.
					if (state.Data.Count > 1)
				    {
                        if (OnData != null)
                        {
                            var tcpEvArgs = new TcpOnDataEventArgs
                            {
                                Address = m_client.Client.RemoteEndPoint as IPEndPoint,
                                Data = state.Data.ToArray()
                            };
                            state.Data.Clear();
                            var invocationList = OnData.GetInvocationList();
                            // Handlers are started without waiting and no further read is begun,
                            // so receiving ends here.
                            foreach (var msgHandler in invocationList)
                            {
                                ((EventHandler) msgHandler).BeginInvoke(this, tcpEvArgs, OnDataAsyncCallback, msgHandler);
                            }
                            receive_counter++;
                        }
						    lastReceiveTime = DateTime.Now;
				    }

					_receiveDone.Set();
				}
			}
			catch (Exception ex)
			{
				// Any failure, such as reading from a closed socket, ends the read chain because
				// no new read is started.
				Trace.WriteLineIf(_tsTerm.TraceError,GetType() + " " + ex);
			}
		}

		/// <summary>
		/// AsyncState carries the handler delegate, and EndInvoke rethrows any exception the
		/// handler raised so that it is logged here.
		/// </summary>
		protected void OnDataAsyncCallback(IAsyncResult result)
		{
			try
			{
				if (result.AsyncState is EventHandler)
					((EventHandler)result.AsyncState).EndInvoke(result);
			}
			catch (Exception ex)
			{
				Trace.WriteLine(GetType()+".OnData_AsyncCallback: " + ex.Message);
			}
		}

		/// <summary>
		/// Returns true without writing when the SendConfirmation app setting is exactly "false";
		/// any other value, or none, lets the write go ahead. A stream that cannot be written is
		/// skipped and still reported as sent, while false means the client was disconnected or the
		/// write threw.
		/// </summary>
		public virtual bool Send(byte[] data, int length)
		{
			var send = ConfigurationManager.AppSettings["SendConfirmation"];
			if (!string.IsNullOrEmpty(send))
			{
				if (send == "false")
				{
					return true;
				}
			}

			if (!m_client.Connected)
				return false;
			try
			{
				var write = m_client.GetStream();

				if (write.CanWrite)
					write.Write(data, 0, length);
			}
			catch (Exception ex)
			{
				Trace.WriteLine(GetType() + ": Send(...) " + ex.Message);
				return false;
			}
			return true;
		}

		public DateTime LastReceiveTime
		{
			get { return lastReceiveTime; }
		}

		public IPEndPoint EndPoint
		{
			get { return m_client.Client.RemoteEndPoint as IPEndPoint; }
		}

		public TcpClient Client
		{
			get { return m_client; }
		}

		public long ReceiveCounter
		{
			get { return receive_counter; }
		}

		public object Tag { get; set; }

		public string Imei { get; set; }

		public IDevice Device { get; set; }

		public bool Disposed
		{
			get { return disposed; }
		}

		public int DeviceId { get; set; }

		private int _totalBytesSent = 0;

		/// <summary>
		/// Compiled in only when the DEBUG_ symbol is defined. Each call adds 20 to the byte count;
		/// for example, two 100-byte calls two seconds apart total 240, logged as 240 × 8 / 2 = 960
		/// bits per second.
		/// </summary>
		[Conditional("DEBUG_")]
		protected void CalcInBitrate(int bytesReceived)
		{
			if (_inBitrateStart == DateTime.MinValue)
			{
				_inBitrateStart = DateTime.Now;
			}
			_totalBytesReceived += bytesReceived + 20;

			var deltaTime = (DateTime.Now - _inBitrateStart).TotalSeconds;
			if (deltaTime > 0)
			{
				Trace.WriteLine(GetType()+" Input bitrate: " + ((double)_totalBytesReceived * 8) / deltaTime + " bits per second");
			}

		}

		[Conditional("DEBUG_")]
		protected void CalcOutBitrate(int bytesSent)
		{
			if (_outBitrateStart == DateTime.MinValue)
			{
				_outBitrateStart = DateTime.Now;
			}
			_totalBytesSent += bytesSent + 20;

			var deltaTime = (DateTime.Now - _outBitrateStart).TotalSeconds;
			if (deltaTime > 0)
			{
				Trace.WriteLine(GetType()+" Output bitrate: " + ((double)_totalBytesSent * 8) / deltaTime + " bits per second");
			}
		}

	}
}
