/*
 * WCF contract for the two call requests other processes send over the named pipe.
 */
using System.ServiceModel;

namespace ExtRequestFramework
{
    [ServiceContract]
    public interface ICommunicatorReq
    {
        [OperationContract]
        void MakeCall(string calledParty);
        [OperationContract]
        void MakeConferenceCall(string calledParty, string dtmf);
    }
}
