// Stand-in for ClickOnce's System.Deployment, whose Mono copy is empty: Program.Main asks only
// whether it was deployed over the network, and a program started from disk never is.
namespace System.Deployment.Application
{
    public class ApplicationDeployment
    {
        public static bool IsNetworkDeployed
        {
            get { return false; }
        }
    }
}
