/*
 * Session-required service contract with two calls, History and AdminSettings.
 */
using System.ServiceModel;

namespace WeltaVan.Logic.WCF
{
	[ServiceContract(Name = "OpenWindowService", SessionMode = SessionMode.Required)]
	public interface IOpenWindowService
	{
		[OperationContract]
		void History();

		[OperationContract]
		void AdminSettings();
	}
}
