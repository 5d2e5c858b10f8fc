using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Quobject.EngineIoClientDotNet.ComponentEmitter;
using Quobject.SocketIoClientDotNet.Client;
using SYBEVAN.Logging;

namespace SYBEVAN.WebSockets
{
    public class WebSocketClient
    {
        #region Public Events
        
        public delegate void DisconnectHandler(string reason);
        
        public event DisconnectHandler OnDisconnect;
        
        #endregion
        
        #region Properties
        
        public bool AutoReconnect           { get; set; }
        
        public bool Connected               { get; private set; }

        public Quobject.SocketIoClientDotNet.Client.Socket Socket { get; private set; }
        #endregion
        
        /// <summary>
        /// This class extends the <see cref="Quobject.SocketIoClientDotNet.Client.IO.Options"/> to provide No Obsolete Warnings
        /// </summary>
        public class Options : Quobject.SocketIoClientDotNet.Client.IO.Options {}
        
        #region Members

        private bool      _pendingClose;
        private ISBMLog   _logger;
        #endregion
        /// <summary>
        /// Creates an instance of Websocket Client
        /// </summary>
        /// <param name="logger">The logger instance to log events that may occur</param>
        public WebSocketClient(ISBMLog logger)
        {
            AutoReconnect   = true;
            _pendingClose   = false;
            _logger         = logger;
        }
        #region Public API
        
        /// <summary>
        /// Method used to connect to the backend microservice
        /// </summary>
        /// <param name="url">
        /// The url to connect to. If a connection is established a connected event is emitted.
        /// Returns true if a connection was established. False if the connection failed.
        /// </param>
        /// <param name="options">An optional set of options</param>
        /// <returns></returns>
        public bool Connect(string url, Options options = null)
        {
            // The options passed in are changed in place: Query, Reconnection and AutoConnect are
            // all overwritten.
            if (options == null)
                options = new Options();

            if (options.Query == null)
                options.Query = new Dictionary<string, string>();

            // A connection is refused without a "jwt_token" query entry, and no socket is created
            // in that case.
            if (!options.Query.ContainsKey("jwt_token"))
            {
                _logger?.LogError("Connect attempted without a JWT");
                return false;
            }

            _pendingClose = false;
            options.Reconnection = AutoReconnect;
            // Auto connect is turned off so that every handler is registered before Connect is
            // called below, and no early event can be missed.
            options.AutoConnect = false;

            // Connect blocks the caller for up to 5 seconds while the socket event handlers
            // complete this source. TrySet is used because more than one event may fire.
            var tcs = new TaskCompletionSource<bool>();

            Task<bool> task = tcs.Task;
            Task.Factory.StartNew(() =>
            {
                var manager = new Manager(new Uri(url), options);
                Socket      = manager.Socket("/");
            
                Socket.On(    Quobject.SocketIoClientDotNet.Client.Socket.EVENT_CONNECT, () =>
                {
                    Connected = true;
                    tcs.TrySetResult(true);
                    }
                );
            
                // Errors raised after connecting are only collected in this list and are never
                // reported outside it.
                List<string> eventErrors = new List<string>();
            
                Socket.On(    Quobject.SocketIoClientDotNet.Client.Socket.EVENT_CONNECT_ERROR, (error) =>
                {
                    Connected               = false;
                    Exception ex    = new Exception(error.ToString());
                    tcs.TrySetException(ex);
                }
                );

                Socket.On(    Quobject.SocketIoClientDotNet.Client.Socket.EVENT_CONNECT_TIMEOUT, (timeout) =>
                {
                    Connected = false;
                    Exception ex    = new Exception("Connection attempt timed out.");
                    tcs.TrySetException(ex);
                }
                );
            
                Socket.On(    Quobject.SocketIoClientDotNet.Client.Socket.EVENT_ERROR, (error) =>
                {
                    eventErrors.Add(error.ToString());
                }
                );
            
                // Once Close has set _pendingClose, later disconnects neither raise OnDisconnect
                // nor reconnect. Close leaves that flag set until the next Connect.
                Socket.On(    Quobject.SocketIoClientDotNet.Client.Socket.EVENT_DISCONNECT, (reason) =>
                    {
                        Connected = false;

                        //Sometimes we need to close the socket explicitly and don't want this to actually count as an error
                        if (_pendingClose)
                            return;

                        OnDisconnect?.Invoke((string) reason);

                        // This reconnects by hand, on top of the library's own Reconnection
                        // option.
                        if (AutoReconnect)
                            Socket.Connect();
                        else
                            Socket = null;

                    }
                );

                Socket.Connect();
            });

            const int connectionAttempTime = 5000;
            // After the timeout expires, the background attempt keeps running and may still set
            // Socket and Connected later, even though this call returns false.
            try
            {
                task.Wait(connectionAttempTime);
            }
            catch (AggregateException)
            {
            }
            // A faulted task, meaning an error or timeout, or one that has not finished yet, both
            // give false.
            return task.Status == TaskStatus.RanToCompletion && task.Result;
        }
        
        /// <summary>
        /// Closes the current websocket connection (if one exists)
        /// </summary>
        public void Close()
        {
            _pendingClose     = true;
            Socket?.Close();
            Socket            = null;
            Connected         = false;
        }
        
        /// <summary>
        /// Adds an event handler for events emitted from the server
        /// </summary>
        /// <param name="eventType">The event to handle a method call for</param>
        /// <param name="action">Action that will be invoked when the event is emitted from the server</param>
        /// <exception cref="Exception"></exception>
        public void On(string eventType, Action<object> action)
        {
            // Handlers can only be added after a successful Connect has created Socket. They
            // attach to that socket object only.
            if (Socket != null)
                Socket.On(eventType, action);
            else
                throw new Exception("The RTNService has no connection. Make sure to call connect() first.");
        }

        #endregion
    }
}
