using System.ServiceModel;

namespace SecureTSLaunch
{
    /// <summary>
    /// Service contract of the named pipe that a running EPC listens on
    /// </summary>
    [ServiceContract]
    public interface LaunchEPCInterface
    {
        /// <summary>
        /// Answers true while the EPC is running
        /// </summary>
        [OperationContract]
        bool IsAlive();

        /// <summary>
        /// Hands the launch parameters to the EPC
        /// </summary>
        /// <param name="launchParams"></param>
        [OperationContract]
        void SendEPCParams(string launchParams);
    }
}
