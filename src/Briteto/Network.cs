namespace Briteto
{
	/// <summary>
	/// The connection state NetworkManager reports. Offline is the value until a check has
	/// answered.
	/// </summary>
	public enum Network
	{
		Offline,
		Online,
		Maintenance,
		FakeOffline,
	}
}
