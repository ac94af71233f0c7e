namespace Daldarix.Exchange._3DExperience {
	/// <summary>
	/// The connector version whose Init login answers with the platform user and collaborative
	/// space; the application asks for it first and falls back to the earlier versions.
	/// </summary>
	public interface IPowerByConnectorPluginV3 : IPowerByConnectorPluginV2 {
	}
}
