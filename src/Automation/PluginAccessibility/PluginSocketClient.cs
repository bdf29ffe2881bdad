using Assets.Loading;
using Automation.ObjectModel;
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Xml.Serialization;
using System.IO;

namespace Automation.PluginAccessibility
{		
	/// <summary>
	/// This class implements the various socket operation and send/receive the information.
	/// </summary>
	public class PluginSocketClient
    {
        #region Delegates and Events

        public delegate void OnMessageReceivedHandler(string message);
        public event OnMessageReceivedHandler OnMessageReceived;

        public delegate void OnConnectedHandler();
        public event OnConnectedHandler OnConnected;

        #endregion


        #region Fields

        private Socket clientSocket;
        private IPEndPoint serverEndPoint;
        private SocketAsyncEventArgs sendAsyncEvent;
        private object _thislock;
        private String clientId;
        private StringBuilder bf;
        private Decoder decoder;

        #endregion

        #region Methods

        /// <summary>
        /// Connect with specified ip address and port number.
        /// </summary>
        /// <param name="IPaddress"></param>
        /// <param name="portNo"></param>
        public void Connect(String IPaddress, int portNo)
        {
            // create client id
            Random rand = new Random();
            // The client id is an embedded prefix followed by a number from 0 to 998, since the
            // upper bound of Random.Next is exclusive.
            clientId = ResourceLoader.ReadEmbeddedString(3962) + rand.Next(0, 999).ToString();
            // connect to server
            serverEndPoint = new IPEndPoint(IPAddress.Parse(IPaddress), portNo);
            // InterNetwork limits this socket to IPv4 endpoints.
            clientSocket = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);
            SocketAsyncEventArgs connectEventArgs = new SocketAsyncEventArgs();
            connectEventArgs.UserToken = clientSocket;
            connectEventArgs.RemoteEndPoint = serverEndPoint;
            connectEventArgs.Completed += new EventHandler<SocketAsyncEventArgs>(OnConnect);
            // A connect that completes at once raises no Completed, so OnConnect is called here.
            if (!clientSocket.ConnectAsync(connectEventArgs)) OnConnect(clientSocket, connectEventArgs);
        }

        /// <summary>
        /// Function performs connect operation
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        void OnConnect(object sender, SocketAsyncEventArgs e)
        {
            // A failed connect arms no receive and raises no OnConnected.
            if (e.SocketError != SocketError.Success) return;
            // The connect args are reused for every receive. One read fills at most 20000 bytes,
            // so a longer reply arrives over several OnReceive calls and is joined in bf; the
            // decoder keeps a character split between two reads until its last bytes arrive.
            byte[] buffer = new byte[20000];
            e.SetBuffer(buffer, 0, buffer.Length);
            // After this switch, every later completion of the same args goes to OnReceive instead
            // of OnConnect.
            e.Completed -= new EventHandler<SocketAsyncEventArgs>(OnConnect);
            e.Completed += new EventHandler<SocketAsyncEventArgs>(OnReceive);
            Socket s = (Socket)e.UserToken;
            s.ReceiveAsync(e);
            
            if (clientSocket.Connected)
            {                 
                if (OnConnected != null)
                    OnConnected();
            }
        }


        /// <summary>
        /// Function perform receive operation
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        void OnReceive(Object sender, SocketAsyncEventArgs e)
        {
            // A receive of zero bytes, or one that ends in a socket error, means the connection
            // is closed: nothing is raised and the receive is not armed again.
            if (e.BytesTransferred == 0 || e.SocketError != SocketError.Success) return;

            // Appending to bf and handing it off happen under one lock, so no chunk can land in a
            // buffer that has already been raised.
            lock (_thislock)
            {
                try
                {
                    char[] data = new char[Encoding.UTF8.GetMaxCharCount(e.BytesTransferred)];
                    bf.Append(data, 0, decoder.GetChars(e.Buffer, e.Offset, e.BytesTransferred, data, 0));

                    // A message ends when no more bytes are waiting on the socket. The collected
                    // text is then raised as one message, and bf starts again empty.
                    if (((Socket)e.UserToken).Available==0)
                    {
                        String message = bf.ToString();
                        bf = new StringBuilder();
                        if (OnMessageReceived != null)
                            OnMessageReceived( message);
                    }
                }
                catch
                {
                }
                // Re-arming with the same args keeps the receive loop running after every chunk,
                // including one whose handling threw.
                Socket s = (Socket)e.UserToken;
                s.ReceiveAsync(e);
            }
        }

        /// <summary>
        /// Function performs send data by socket
        /// </summary>
        /// <param name="message"></param>
        public void Send(String message)
        {
            Thread.Sleep(30);

            // When the socket is not connected the message is dropped without any error.
            if (clientSocket.Connected)
            {
                List<ArraySegment<byte>> data = new List<ArraySegment<byte>>();
                data.Add(new ArraySegment<byte>(Encoding.UTF8.GetBytes(message)));
                // Each send gets fresh args, and its completion is not observed.
                sendAsyncEvent = new SocketAsyncEventArgs();
                sendAsyncEvent.RemoteEndPoint = serverEndPoint;
                sendAsyncEvent.BufferList = data;
                clientSocket.SendAsync(sendAsyncEvent);
            }
        }
        /// <summary>
        /// Function performs close of socket
        /// </summary>
        public void Close()
        {
            // Errors from Shutdown or Disconnect are ignored, so Close can be called in any socket
            // state; the socket is then closed, releasing its handle.
            try
            {
                clientSocket.Shutdown(SocketShutdown.Both);
                clientSocket.Disconnect(false);
            }
            catch 
            {
            }
            clientSocket.Close();
        }

        /// <summary>
        /// The lock, the buffer and the decoder must exist before Connect, because OnReceive uses
        /// them.
        /// </summary>
        public PluginSocketClient()
        {
            _thislock = new object();
            bf = new StringBuilder();
            decoder = Encoding.UTF8.GetDecoder();
        }

        #endregion
    }
}
