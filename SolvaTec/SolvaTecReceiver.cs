/*
 * Receives a tachograph terminal's TCP stream and hands the raw bytes to event subscribers. The
 * file also holds a CRC-8 helper and a holder for per-transfer tacho fields. Each completed read
 * is appended to the state's accumulated data and is also handed out on its own. When the terminal
 * closes its side, the accumulated bytes go out as one block and the list is emptied. The next
 * read is armed only after a read that returned bytes.
 */
using Selriren.Zalvinia.TachoData.TachoTerminal;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Net;
using System.Net.Sockets;

namespace SolvaTec
{
    class TachoInfo
    {
        public TachoInfo()
        {
            LastPart = false;
            InitialPartLength = 0;
        }
        /// <summary>
        /// Get-only and initialised once, so the same list lasts for the object's lifetime and
        /// callers add to it rather than replace it.
        /// </summary>
        public List<Byte> Data { get; } = new List<byte>();
        public string DeviceNumber { get; set; }
        public int DeviceId { get; set; }
        public int CardId { get; set; }
        public Int16 PartLength { get; set; }
        public Int16 InitialPartLength { get; set; }
        public int RestBytesCount { get; set; }
        public Int16 PartNumber { get; set; }
        public bool LastPart { get; set; }
        public string CardNumber { get; set; }
    }

    public static class Crc8
    {
        /// <summary>
        /// Entry i is the CRC of the single byte i, so ComputeChecksum needs only one lookup per
        /// input byte.
        /// </summary>
        private static readonly byte[] Table;
        private const byte Poly = 0xd5;
        static Crc8()
        {
            Table = new byte[256];
            // This works MSB-first with no reflection. For i = 1 the bit reaches 0x80 in seven
            // shifts, the eighth gives 0x100 ^ 0xD5 = 0x1D5, and the byte cast stores 0xD5.
            for (var i = 0; i < 256; ++i)
            {
                int temp = i;
                for (var j = 0; j < 8; ++j)
                {
                    if ((temp & 0x80) != 0)
                    {
                        // & binds tighter than ^, so only Poly is masked. Bits shifted above bit 7
                        // stay in temp, but they never reach the low byte that the cast below
                        // keeps.
                        temp = ((temp << 1) ^ Poly & 0xFF);
                    }
                    else
                    {
                        temp <<= 1;
                    }                    
                }
                Table[i] = (byte)temp;
            }
        }

        public static byte ComputeChecksum(params byte[] bytes)
        {
            // Starts at 0 with no final XOR, so null or empty input returns 0.
            byte crc = 0;
            if (bytes != null && bytes.Length > 0)
            {
                // Each step folds the next byte into the running CRC and looks the result up, e.g.
                // {0x01} gives Table[0 ^ 1] = 0xD5.
                crc = bytes.Aggregate(crc, (current, b) => Table[current ^ b]);
            }
            return crc;
        }
    }



    class SolvaTecReceiver : TcpReceiver
    {
        // Each read fills the state's buffer, so it may take as much as the buffer holds.
        private const int BUFFER_SIZE = StateObject.BufferSize;

        public SolvaTecReceiver(TcpClient client) : base(client)
        {
            Initialization();
            Tag = this;
            TachoInfo = new TachoInfo();
        }

        private void Initialization()
        {
            // Gives lastReceiveTime a value before the first read completes.
            lastReceiveTime = DateTime.Now;
        }

        public TachoInfo TachoInfo { get; }

        public override event EventHandler OnData;

        protected override void ReceiveDataCallback(IAsyncResult ar)
        {
            try
            {
                var state = (StateObject)ar.AsyncState;
                var clientSocket = state.WorkSocket;

                if (!clientSocket.Connected)
                    return; //when socket is sucessfully closed by terminal, but handler didn't run yet

                // Serialises completions on this receiver so the shared state.Data list and the
                // counter are not changed by two callbacks at once.
                lock (this)
                {
                    var bytesRead = clientSocket.EndReceive(ar);

                    if (bytesRead > 0)
                    {
                        Trace.WriteLine("Bytes read = " + bytesRead);
                        var buf = new byte[bytesRead];
                        // Only the first bytesRead bytes of the reused buffer are new, and copying
                        // them out keeps them intact when the next read refills it.
                        Array.Copy(state.Buffer, buf, bytesRead);
                        state.Data.AddRange(buf);

                        if (OnData != null)
                        {
                            var data = new TcpOnDataEventArgs
                            {
                                Address = m_client.Client.RemoteEndPoint as IPEndPoint,
                                Data = buf
                            };

                            // Each subscriber is started asynchronously with its own delegate as
                            // the state, so the completion callback gets back the delegate it
                            // started and the lock is not held while handlers run.
                            foreach (Delegate d in OnData.GetInvocationList())
                            {
                                ((EventHandler)d).BeginInvoke(this, data, OnDataAsyncCallback, d);
                            }

                            receive_counter++;
                        }

                        lastReceiveTime = DateTime.Now;
                        // This is the only place the next read is armed, so a zero-byte read ends
                        // the receive loop.
                        clientSocket.BeginReceive(state.Buffer, 0, BUFFER_SIZE, 0, ReceiveDataCallback, state);
                    }
                    else
                    {
                        // Zero bytes means the peer has shut down its sending side.
                        if (state.Data.Count > 1)
                        {
                            Trace.WriteLine("Total packet size = " + state.Data.Count);
                        }

                        if (OnData != null)
                        {
                            var data = new TcpOnDataEventArgs
                            {
                                Address = m_client.Client.RemoteEndPoint as IPEndPoint,
                                Data = state.Data.ToArray()
                            };
                            // The event already holds a copy taken by ToArray, so handlers still
                            // see the full block. Without subscribers the data is kept instead.
                            state.Data.Clear();

                            foreach (Delegate d in OnData.GetInvocationList())
                            {
                                ((EventHandler)d).BeginInvoke(this, data, OnDataAsyncCallback, d);
                            }

                            receive_counter++;
                        }

                        lastReceiveTime = DateTime.Now;
                    }
                }
            }
            catch (Exception ex)
            {
                // Any failure, including EndReceive on a broken socket, is only traced, and no
                // further read is armed after it.
                Trace.WriteLine(DateTime.Now + " ReceiveData_Callback: " + ex.Message, "SelrirenPCReceiver");
            }
        }


    }
}
