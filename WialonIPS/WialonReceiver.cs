/*
 * Collects the bytes of one TCP connection and hands them to OnData subscribers as whole bursts
 * rather than per socket read. Each read appends to the socket state's Data list and restarts a
 * one-shot 15 s timer. When the timer fires with no further reads, or the peer closes with a
 * zero-byte read, the bytes are copied out, the list is cleared and each handler is invoked
 * asynchronously. Both paths lock on the instance, so delivery and clearing never overlap.
 */
using Selriren.Zalvinia.TachoData.TachoTerminal;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Net;
using System.Net.Sockets;
using System.Threading;

namespace WialonIPS
{
    class WialonReceiver : TcpReceiver
    {
        private Timer _timer;
        /// <summary>
        /// Refers to the same list as the socket state's Data and is set on each read, so the timer
        /// delivers and clears exactly the list that later reads append to.
        /// </summary>
        private List<byte> _data;

        /// <summary>
        /// These hold card-transfer progress that WialonDevice reads and writes across messages on
        /// this connection.
        /// </summary>
        public List<byte> FileData = new List<byte>();
        public int FileBlockCount { get; set; }
        public string CardNumber { get; set; }

        public WialonReceiver(TcpClient client) : base(client)
        {
            Initialization();
            // WialonDevice.OnData handles an event only when its Tag is a WialonReceiver.
            Tag = this;
        }


        private void Initialization()
        {
            lastReceiveTime = DateTime.Now;
            // The timer is created disabled (-1, -1) and armed only after a read has set _data, so
            // the callback never sees _data null.
            _timer = new Timer(OnTimerCallback, null, -1, -1);
        }

        private void OnTimerCallback(object state)
        {
            lock (this)
            {
                // A single buffered byte isn't delivered; it stays in the list and is sent in
                // front of the next burst.
                if (_data.Count > 1)
                {
                    Trace.WriteLine("(Timer) Total packet size = " + _data.Count);
                    if (OnData != null)
                    {
                        // ToArray gives the handlers their own copy, so clearing the list right
                        // after doesn't change what they receive.
                        var args = new TcpOnDataEventArgs { Address = m_client.Client.RemoteEndPoint as IPEndPoint, Data = _data.ToArray() };
                        _data.Clear();
                        foreach (var d in OnData.GetInvocationList())
                        {
                            ((EventHandler)d).BeginInvoke(this, args, OnDataAsyncCallback, d);
                        }
                        receive_counter++;
                    }
                    lastReceiveTime = DateTime.Now;
                }
            }
        }

        public override event EventHandler OnData;

        #region Receiver's methods

        /// <summary>
        /// Entrance recieve a data
        /// </summary>
        /// <param name="ar">Context</param>
        protected override void ReceiveDataCallback(IAsyncResult ar)
        {
            try
            {
                // Retrieve the state object and the list socket from the asynchronous state object.
                var state = (StateObject)ar.AsyncState;
                var handler = state.WorkSocket;

                // Avoid the disconnected as whole system.
                if (!handler.Connected)
                    return;

                lock (this)
                {
                    // Read data from the remote device.
                    var bytesRead = handler.EndReceive(ar);
                    if (bytesRead > 0)
                    {                        
                        Trace.WriteLine($"Bytes read = {bytesRead}");

                        // There  might be more data, so store the data received so far.
                        var buffer = new byte[bytesRead];
                        Array.Copy(state.Buffer, buffer, bytesRead);
                        state.Data.AddRange(buffer);

                        lastReceiveTime = DateTime.Now;


                        // Continue receiving.
                        handler.BeginReceive(state.Buffer, 0, StateObject.BufferSize, SocketFlags.None, ReceiveDataCallback, state);

                        _data = state.Data;
                        // Each chunk pushes delivery back, so a burst goes out only after 15 s
                        // without new bytes.
                        _timer.Change(15000, -1);
                    }
                    else
                    {
                        // Zero bytes means the peer closed, so the pending timer is cancelled,
                        // whatever is buffered is delivered now, and no new receive is started.
                        _timer.Change(-1, -1);

                        if (state.Data.Count > 1)
                        {
                            Trace.WriteLine("Total packet size = " + state.Data.Count);

                            if (OnData != null)
                            {
                                var args = new TcpOnDataEventArgs { Address = m_client.Client.RemoteEndPoint as IPEndPoint, Data = state.Data.ToArray() };
                                state.Data.Clear();

                                foreach (var d in OnData.GetInvocationList())
                                {
                                    ((EventHandler)d).BeginInvoke(this, args, OnDataAsyncCallback, d);
                                }
                                receive_counter++;
                            }
                            lastReceiveTime = DateTime.Now;
                        }                      
                    }
                }
            }
            catch (Exception ex)
            {
                Trace.WriteLine($"{DateTime.Now} ReceiveData_Callback: {ex.Message}", "SelrirenPCReceiver");
            }
        }
        #endregion

        public override void Dispose()
        {
            base.Dispose();
            if (_timer != null)
            {
                _timer.Dispose();
            }
        }
    }
}
