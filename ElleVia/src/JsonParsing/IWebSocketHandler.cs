/*
 * Declares the callbacks a WebSocket session raises for handshake, connection, data, control-frame
 * and error events. Every member has an empty default body, so an implementer overrides only what
 * it needs.
 */
using System.Net.Sockets;
using ElleVia.Model;

namespace JsonParsing;

    internal interface IWebSocketHandler
    {
        void OnWsConnecting(RequestModel request)
        {
        }
        void OnWsConnected(ResponseModel response)
        {
        }
	    
	    /// <summary>
	    /// This is the only member with a result, and its default accepts by returning true.
	    /// </summary>
	    bool OnWsConnecting(RequestModel request, ResponseModel response)
        {
	        return true;
        }
	    void OnWsConnected(RequestModel request)
        {
        }
	    

        void OnWsDisconnecting()
        {            
        }

        void OnWsDisconnected()
        {
        }

        void OnWsReceived(byte[] buffer, long offset, long size)
        {
        }
        
        /// <summary>
        /// WebSocketSession calls this with a null buffer, zero offset and zero size when it
        /// rejects a frame, passing 1002 or 1007 as the status.
        /// </summary>
        void OnWsClose(byte[] buffer, long offset, long size, int status = 1000)
        {        
        }

        void OnWsPing(byte[] buffer, long offset, long size)
        {        
        }

        void OnWsPong(byte[] buffer, long offset, long size)
        {        
        }

        void OnWsError(string error)
        {            
        }

        void OnWsError(SocketError error)
        {
        }

        void OnWsHandshakeResponse(ResponseModel response)
        {
        }
    }
