using System;
using System.IO;
using System.IO.Pipes;
using System.Threading.Tasks;
using Dazzle.Logger;

namespace Dazzle.BrowserLauncher.NativeMessagingHost
{
    /// <summary>
    /// Client end of the browser's native messaging pipe.
    /// </summary>
    public class NamedPipeClient : IDisposable
    {
        private readonly NamedPipeClientStream _pipe;
        private int _connectTimeoutSecs;

        public NamedPipeClient(string pipeName)
        {
            _pipe = new NamedPipeClientStream(".", pipeName, PipeDirection.InOut, PipeOptions.Asynchronous);
        }

        public void SetConnectTimeOut(int seconds)
        {
            _connectTimeoutSecs = seconds;
        }

        /// <summary>
        /// False when no browser answers within the connect timeout.
        /// </summary>
        public bool Connect()
        {
            try
            {
                _pipe.Connect(_connectTimeoutSecs * 1000);
                return true;
            }
            catch (Exception e) when (e is TimeoutException || e is IOException)
            {
                Tracer.CEB.Error(e, "Could not connect to the browser pipe");
                return false;
            }
        }

        /// <summary>
        /// False when the pipe is gone.
        /// </summary>
        public bool Write(byte[] message)
        {
            try
            {
                _pipe.Write(message, 0, message.Length);
                _pipe.Flush();
                return true;
            }
            catch (Exception e) when (e is IOException || e is ObjectDisposedException || e is InvalidOperationException)
            {
                Tracer.CEB.Error(e, "Could not write to the browser pipe");
                return false;
            }
        }

        /// <summary>
        /// Fills the whole buffer; 0 once the browser has closed the pipe, or reset it on its way out.
        /// </summary>
        public async Task<int> ReadAsync(byte[] buffer)
        {
            int total = 0;
            try
            {
                while (total < buffer.Length)
                {
                    int read = await _pipe.ReadAsync(buffer, total, buffer.Length - total);
                    if (read == 0)
                    {
                        return 0;
                    }
                    total += read;
                }
            }
            catch (IOException)
            {
                return 0;
            }

            return total;
        }

        public void Dispose()
        {
            _pipe.Dispose();
        }
    }
}
