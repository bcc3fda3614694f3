/*
 * Defines the WCF contract that both pipe ends share: one SendMessage call that takes a string and
 * returns a bool.
 */
using System.ServiceModel;

namespace ZalvaVia.MessageManager
{
    [ServiceContract]
    public interface IWCFService
    {
        [OperationContract]
		bool SendMessage(string message);
    }
}
