/*
 * Hosts and calls the named-pipe WCF endpoint that carries these messages. WCFServer.Start opens a
 * ServiceHost for WCFService at the given address, so each incoming call reaches
 * MessageHandler.ProcessMessage. ProcessMessage uses DecodeMessage to split the text into a
 * NamedPipeCommand and its payload. WCFClient.SendMessage is the sending side and opens a fresh
 * channel per message; both sides use a NetNamedPipeBinding with no security, so they match. Start
 * must run before messages can arrive, and Stop closes the host kept in the static field.
 */
using System;

using System.ServiceModel;
using ZalvaVia.GlobalObjects;

namespace ZalvaVia.MessageManager
{
    public static class WCFServer
    {
        // to avoid garbage collection
        private static ServiceHost serviceHost = null;
        /// <summary>
        /// Kept only so Stop can name the endpoint in its log line.
        /// </summary>
        private static string serverName = string.Empty;

        public static void Start(string _serverName)
        {
           
            try
            {
               
                serverName = _serverName;
              
                serviceHost = new ServiceHost(typeof(WCFService));
                NetNamedPipeBinding binding = new NetNamedPipeBinding(NetNamedPipeSecurityMode.None);
                // The endpoint address is the given name itself, so it has to be a full net.pipe
                // address, the same one senders pass to WCFClient.SendMessage.
                serviceHost.AddServiceEndpoint(typeof(IWCFService), binding, serverName);
                serviceHost.Open();
                EventManager.WriteMessage(25, "WCFServer", EventLevel.Information, "WCF server " + serverName + " started."); 
                
            }
            catch (Exception e)
            {
                // Failure is only logged and the caller is not told; serviceHost may then hold a
                // host that never opened.
                EventManager.WriteMessage(29, "WCFServer", EventLevel.Information, "WCF server " + serverName + " failed to start, return error:" + e.Message);
            }
        }

        public static void Stop()
        {
            // Leaves the host alone if Start never ran, but the stop line is logged either way.
            if (serviceHost != null)
            {
                serviceHost.Close();
            }
            EventManager.WriteMessage(37, "WCFServer", EventLevel.Information, "WCF server " + serverName + " stopped."); 
        }

        public static void DecodeMessage(String message, out NamedPipeCommand command, out String commandMessage)
        {
            // These defaults remain whenever parsing fails, so callers get InvalidCommand with an
            // empty payload on error.
            command = NamedPipeCommand.InvalidCommand;
            commandMessage = String.Empty;
            try
            {
                // Trim the tagl '\0' because does not know why the tail char will add when send message (NamedPipe handle issue?)
                if (message.EndsWith("\0"))
                {
                    // Cuts at the first '\0', not just the trailing one, so any text after an
                    // embedded null is dropped too.
                    message = message.Remove(message.IndexOf('\0'));
                }

                // decode message
                String[] info = message.Split(new char[] { '|' });
                if (info.Length < 1)
                {
                     EventManager.WriteMessage(40, "PipeServer-DecodeMessage", EventLevel.Error,
						"NamedPipe received invalid message:" + message);
                    return;
                }

                // Parsing is case-sensitive and throws on an unknown name, which leaves command as
                // InvalidCommand. A numeric string such as "7" parses even though no member has
                // that value.
                command = (NamedPipeCommand)Enum.Parse(typeof(NamedPipeCommand), info[0].Trim());

                // The payload is everything after the first '|', further bars included; "Ping" and
                // "Ping|" both leave it empty.
                if (message.Length > info[0].Length + 1)
                {
                    commandMessage = message.Substring(info[0].Length+1);
                }
                
            }
            catch (Exception e)
            {
                EventManager.WriteMessage(44, "PipeServer-DecodeMessage", EventLevel.Error,
						"Decode message " + message + " failed:" + e.Message);
            }
        }
    }

    public class WCFClient
    {
        /// <summary>
        /// Returns the service's answer, or false with lastError set. The outer catch covers a
        /// malformed address or channel creation, the inner one a failed call.
        /// </summary>
        public static bool SendMessage(string serverName, String message, out string lastError)
        {
            bool success = false;

            lastError = string.Empty;
           
            try
            {
            NetNamedPipeBinding binding = new NetNamedPipeBinding(NetNamedPipeSecurityMode.None);
            EndpointAddress endpoint = new EndpointAddress(serverName);
            IWCFService client = ChannelFactory<IWCFService>.CreateChannel(binding, endpoint);
            IDisposable channel = client as IDisposable;

                try
                {
                    success = client.SendMessage(message);
                }
                catch (Exception e)
                {
                    lastError = "channel sendMessage failed with error:" + e.Message;
                }
                finally
                {
                    // The channel is disposed after every attempt, so nothing stays open between
                    // messages. If Dispose itself throws, the outer catch replaces lastError while
                    // success keeps its value.
                    if (channel != null)
                        channel.Dispose();
                }
        }

            catch(Exception e)
            {
                 lastError = "SendMessage failed with error:" + e.Message;
            }
            
            return success;
        }
    }
}
