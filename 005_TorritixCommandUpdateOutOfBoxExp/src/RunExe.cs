/*
 * Entry point that hands a single AutoLaunchService instance to the service control manager.
 */
namespace Torritix.CommandUpdate.OutOfBoxExperience.Service {
	using System.ServiceProcess;

	static class RunExe {
		static void Main() {
			ServiceBase[] ServicesToRun;
			ServicesToRun = new ServiceBase[] {
				new AutoLaunchService()
			};
			ServiceBase.Run(ServicesToRun);
		}
	}
}
