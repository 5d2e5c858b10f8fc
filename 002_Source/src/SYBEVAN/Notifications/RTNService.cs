using System;
using Newtonsoft.Json;
using Quobject.EngineIoClientDotNet.ComponentEmitter;
using SYBEVAN.Logging;
using SYBEVAN.WebSockets;
using static SYBEVAN.WebSockets.WebSocketClient;

namespace SYBEVAN.Notifications
{
    /// <summary>
    /// Class used to parse the basic response data from the RTN Service
    /// </summary>
    /// <remarks>
    /// This parses all responses, if more data is required on top of the <see cref="RTNMessage.Data" />,
    /// that data will have to be parsed from <see cref="RTNMessage.Data" /> manually.
    /// </remarks>
    [Serializable]
    class RTNMessage
    {
        /// <summary>
        /// The actual data that was sent from the server
        /// </summary>
        [JsonProperty("data")]
        public object Data { get; set; }

        [JsonProperty("userId")] 
        public String UserId { get; set; }

        /// <summary>
        /// Used to acknowledge notifications sent from the back end
        /// </summary>
        [JsonProperty("hash")] 
        public String Hash { get; set; }
    }
    
    [Serializable]
    class RTNMessageAck
    {
        [JsonProperty("userId")]
        public String UserId { get; set; }

        [JsonProperty("hash")]
        public String Hash { get; set; }
    }
    /// <summary>
    /// Class used to connect to the back-end microservice RTN service (Real Time Notifications Service)
    /// </summary>
    public class RTNService
    {
        #region Core Members

        private readonly WebSocketClient _webSocketClient;

        public event WebSocketClient.DisconnectHandler OnDisconnect
        {
            add => _webSocketClient.OnDisconnect += value;
            remove => _webSocketClient.OnDisconnect -= value;
        }

        #endregion
        
        
        #region Properties
        
        public bool AutoReconnect           
        { 
            get => _webSocketClient.AutoReconnect; 
            set => _webSocketClient.AutoReconnect = value;
        }
        
        public bool Connected           
        {
            get => _webSocketClient.Connected;
        }
        #endregion
        
        /// <summary>
        /// Creates an instance of Websocket Client
        /// </summary>
        /// <param name="logger">The logger instance to log events that may occur</param>
        public RTNService(ISBMLog logger)
        {
            _webSocketClient = new WebSocketClient(logger);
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
        public bool Connect(String url, Options options = null)
        {
            return _webSocketClient.Connect(url, options);
        }
        
        /// <summary>
        /// Closes the current websocket connection (if one exists)
        /// </summary>
        public void Close()
        {
            _webSocketClient.Close();
        }
        
        /// <summary>
        /// Adds an event handler for events emitted from the server
        /// </summary>
        /// <param name="eventType">The event to handle a method call for</param>
        /// <param name="action">Action that will be invoked when the event is emitted from the server</param>
        /// <exception cref="Exception"></exception>
        public void On(string eventType, Action<object> action)
        {
            _webSocketClient.On(eventType, (msg) =>
                {
                    // Each incoming payload is read as an RTNMessage envelope, and only its Data
                    // is passed on to the handler.
                    RTNMessage message = JsonConvert.DeserializeObject<RTNMessage>(msg.ToString());

                    if (message != null)
                    {
                        // The acknowledgement is sent only after the handler returns. If the
                        // handler throws, no "msg-received" is emitted, and the server keeps the
                        // message unacknowledged.
                        action.Invoke(message.Data);
                        
                        if (_webSocketClient.Socket != null)
                        {
                            // Echoing back the hash and user id identifies to the server which
                            // notification was received.
                            var ack = JsonConvert.SerializeObject(new RTNMessageAck()
                                                                  {
                                                                      Hash   = message.Hash,
                                                                      UserId = message.UserId
                                                                  });
                            
                            _webSocketClient.Socket.Emit("msg-received", ack);
                        }
                    }
                }
            );
        }
        #endregion
    }
}
