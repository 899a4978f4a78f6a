/*
 * Runs a plain TCP text link to a host and port. ConnectAsync opens the socket under a timeout,
 * wraps it in a NetworkStream and starts a background loop. That loop reads whatever bytes have
 * arrived, decodes them as text and raises ServerMessage for each non-empty batch, while
 * SendRequest writes UTF-8 text on the same stream. The client, the stream and the connected flag
 * are shared between the caller's thread and that loop. Dispose sets isDisposed before closing
 * them, so the loop's resulting read failure ends it without raising ServerDisconnected.
 */
using MideRia.Properties;
using System;
using System.IO;
using System.Net.Sockets;
using System.Runtime.InteropServices;
using System.Threading.Tasks;

namespace MideRia
{
    /// <summary>
    /// One instance handles one connection at a time: ConnectAsync while connected returns true
    /// without reconnecting, and a call after a drop replaces the old client.
    /// </summary>
    internal class UsbTcpClient
    {
        private TcpClient tcpClient;
        /// <summary>
        /// Set true only after a successful connect; cleared by the read loop on a drop or read
        /// error and by Dispose, and the read loop runs only while it stays true.
        /// </summary>
        private bool isConnected;
        /// <summary>
        /// Never cleared in this class, so once Dispose has run ServerDisconnected is suppressed
        /// from then on, even after a later ConnectAsync.
        /// </summary>
        private bool isDisposed;

        public event EventHandler ServerDisconnected;
        public event EventHandler<string> ServerMessage;

        NetworkStream stream;
        const int connectTimeoutMs = 3000;
        public UsbTcpClient()
        {
        }

        /// <summary>
        /// Returns false instead of throwing on timeout or socket error. A timeoutMs of 0 or below
        /// falls back to 3000 ms, e.g. ConnectAsync(host, 5000, 0) waits at most 3000 ms.
        /// </summary>
        public async Task<bool> ConnectAsync(string address, int port, int timeoutMs = connectTimeoutMs)
        {
            if (isConnected)
            {
                WriteLog(LOG_LEVEL.LL_NORMAL_LOG, "isConnected is aready true!");
                return true;
            }
            
            try
            {
                Console.WriteLine($"Connecting {address}...");
                WriteLog(LOG_LEVEL.LL_NORMAL_LOG, $"Connecting to {address}:{port}...");
                // A client left from an earlier connection that dropped is closed first.
                tcpClient?.Close();
                tcpClient = new TcpClient();

                if (timeoutMs <= 0) timeoutMs = connectTimeoutMs;
                // The delay and the connect attempt race; whichever finishes first decides the
                // result, and a slow connect that loses is ended by closing the client.
                Task timeoutTask = Task.Delay(timeoutMs);
                Task connectTask = tcpClient.ConnectAsync(address, port);
                await Task.WhenAny(connectTask, timeoutTask);

                // The timeout is tested first, so if both tasks have finished by this point the
                // attempt counts as timed out and the client is closed.
                if (timeoutTask.IsCompleted)
                {
                    timeoutTask.Dispose();
                    tcpClient.Close();
                    Console.WriteLine($"TCP connect timeout {timeoutMs} ms.");
                    WriteLog(LOG_LEVEL.LL_SUB_FUNC, $"TCP connect timeout {timeoutMs} ms.");
                    return false;
                }
                else if (tcpClient.Connected)
                {
                    Console.WriteLine("Connected!");
                    // ReadTimeout Infinite makes Read block until data arrives or the stream is
                    // closed, which is how Dispose ends a blocked read loop.
                    stream = new NetworkStream(tcpClient.Client);
                    stream.ReadTimeout = System.Threading.Timeout.Infinite;

                    // Must be set before StartReadLoop, which refuses to start when it is false,
                    // and whose loop would exit at once.
                    isConnected = true;
                    StartReadLoop();
                    WriteLog(LOG_LEVEL.LL_NORMAL_LOG, "Connected.");
                    return true;
                }
                else
                {
                    WriteLog(LOG_LEVEL.LL_NORMAL_LOG, $"Task complete but not connected.");
                    return false;
                }
            }
            catch (SocketException ex)
            {
                Console.WriteLine(ex);
                WriteLog(LOG_LEVEL.LL_SUB_FUNC, $"Connecting SocketException: " + ex.Message);
                return false;
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex);
                WriteLog(LOG_LEVEL.LL_SERIOUS_ERROR, $"Connecting error: " + ex.Message);
                return false;
            }
        }

        /// <summary>
        /// Writes the text as raw UTF-8 with no length prefix or delimiter, so the peer sees only a
        /// byte stream; returns false when not connected or when the write throws, leaving
        /// isConnected unchanged.
        /// </summary>
        public bool SendRequest(string data)
        {
            if (!isConnected || stream == null)
            {
                WriteLog(LOG_LEVEL.LL_SUB_FUNC, "SendRequest fail because isConnected is false.");
                return false;
            }

            try
            {
                // Convert the string to byte array
                byte[] dataToSend = System.Text.Encoding.UTF8.GetBytes(data);

                // Send the data
                stream.Write(dataToSend, 0, dataToSend.Length);
                stream.Flush();
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex);
                WriteLog(LOG_LEVEL.LL_SUB_FUNC, $"SendRequest() error: " + ex.Message);
                return false;
            }

            Console.WriteLine($"SendRequest success.");
            Console.WriteLine($"{data}");
            return true;
        }

        /// <summary>
        /// Runs ReadMessage on a thread-pool task that is neither awaited nor kept; the loop ends
        /// only by returning or when isConnected goes false.
        /// </summary>
        private bool StartReadLoop()
        {
            if (!isConnected) return false;
            Task.Run(ReadMessage);
            Console.WriteLine("StartReadLoop");
            return true;
        }

        /// <summary>
        /// Each pass checks that the client is still connected, then blocks in ReadData; an empty
        /// result sleeps 10 ms and retries. A read exception clears isConnected, which ends the
        /// loop after the catch. ServerMessage handlers run on this background thread.
        /// </summary>
        private void ReadMessage()
        {
            while (isConnected && stream != null)
            {
                // 沒有連線狀態下跳出處理
                if (tcpClient?.Connected != true)
                {
                    isConnected = false;
                    Console.WriteLine("Server disconnected.");
                    WriteLog(LOG_LEVEL.LL_SUB_FUNC, $"Tcp client is disconnected.");
                    // The sender is null here but this in the catch path below, so handlers should
                    // not rely on it.
                    if (!isDisposed) ServerDisconnected?.Invoke(null, null);
                    return;
                }

                //讀取資料            
                try
                {
                    var message = ReadData(stream);
                    if (string.IsNullOrEmpty(message))
                    {
                        System.Threading.Thread.Sleep(10);
                        continue;
                    }

                    Console.WriteLine($"Message: {message}");

                    //整理收到的字串並發送
                    ServerMessage?.Invoke(this, message);                    
                }
                catch (Exception ex)//異常
                {
                    Console.WriteLine(ex);
                    WriteLog(LOG_LEVEL.LL_SERIOUS_ERROR, $"ReadMessage() error: " + ex.Message + $", isDisposed={isDisposed}");
                    isConnected = false;

                    // Fix 20290220: cannot fire event if already disposed.
                    if (!isDisposed) ServerDisconnected?.Invoke(this, null);
                }
            }

            WriteLog(LOG_LEVEL.LL_TRACE_LOG, "ReadMessage() end.");
        }


        /// <summary>
        /// 讀取資料
        /// </summary>
        /// <returns></returns>
        private string ReadData(NetworkStream networkStream)
        {
            byte[] buffer = new byte[1024];
            int totalBytesRead = 0;

            using (MemoryStream memoryStream = new MemoryStream())
            {
                // Check if the TCP socket was closed
                if (tcpClient.Client.Poll(1, SelectMode.SelectRead) && tcpClient.Client.Available == 0)
                {
                    throw new EndOfStreamException("TCP socket was closed.");
                }

                do
                {
                    int bytesRead = networkStream.Read(buffer, 0, buffer.Length);
                    if (bytesRead < 0)
                        throw new EndOfStreamException("End of stream reached.");

                    totalBytesRead += bytesRead;
                    memoryStream.Write(buffer, 0, bytesRead);
                }
                while (networkStream.DataAvailable);

                if (totalBytesRead > 0)
                {
                    memoryStream.Position = 0; // Reset the memory stream position
                    // StreamReader decodes as UTF-8 by default, matching SendRequest, and
                    // disposing it also disposes memoryStream, which the outer using tolerates.
                    using (StreamReader reader = new StreamReader(memoryStream))
                    {
                        return reader.ReadToEnd();
                    }
                }

                return null;
            }
        }

        //=====================================================
        //*Socket常用之方法*********************************

        private static T ByteArrayToStructure<T>(byte[] bytes) where T : struct
        {
            //取得緩衝區之靜態記憶體
            GCHandle handle = GCHandle.Alloc(bytes, GCHandleType.Pinned);
            // The array is pinned so its address stays fixed while Marshal copies from it into a
            // new T; bytes must be at least the marshaled size of T.
            try
            {
                //使用Marshal依位元字串資料配置T型態資料
                return (T)Marshal.PtrToStructure(handle.AddrOfPinnedObject(),
                     typeof(T));
            }
            finally
            {
                handle.Free();//釋放靜態記憶體
            }
        }

        /// <summary>
        /// 關閉並釋放所有資料
        /// </summary>
        public void Dispose()
        {
            Console.WriteLine($"TCP Dispose...");
            // Set first, before any handle is closed, and read by the read loop to tell a
            // disposal from a real drop.
            isDisposed = true;
            //關閉連線
            isConnected = false;

            //關閉網路資料流
            stream?.Close();
            // A null stream makes SendRequest refuse and makes the read loop's condition fail.
            stream = null;

            //關閉Socket連線
            tcpClient?.Close();
            tcpClient?.Dispose();
            tcpClient = null;

            Console.WriteLine($"TCP Dispose... done.");
        }

        static void WriteLog(LOG_LEVEL level, string log)
        {
            Logger.WriteLog("Tcp", level, log);
        }
    }
}
