/*
 * Implements the contract on the receiving side. Each incoming call gets a new instance and is
 * passed to MessageHandler.ProcessMessage.
 */
using System;
using System.ServiceModel;

using ZalvaVia.GlobalObjects;

namespace ZalvaVia.MessageManager
{
    [ServiceBehavior(InstanceContextMode = InstanceContextMode.PerCall)]
    public class WCFService : IWCFService
    {
        public bool SendMessage(String message)
        {
            MessageHandler.ProcessMessage(message);

            return true;
        }
    }
}
