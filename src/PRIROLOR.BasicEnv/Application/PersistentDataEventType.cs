namespace PRIROLOR.BasicEnv.Application
{
	/// <summary>
	/// Enumerates all events that will cause the persistent data to raise a persistent data
	/// changed event.
	/// </summary>
	public enum PersistentDataEventType
	{
		/// <summary>
		/// Events raised by the persistent data store; the values are implicit, so keep the order
		/// if they are stored.
		/// </summary>
		InstrumentNameChanged,
        LastUserChanged,
        MultiUserChanged,
        UserDeleted,
        DevicesChanged,
		UserCreated,
        LocationIDChanged,
        WANIPChanged,
        WebServerEnabledChanged,
        WebServerUserNameChanged,
        WebServerPasswordChanged,
        WebServerGuestProtectionEnabledChanged,
        WebServerGuestUserNameChanged,
        WebServerGuestPasswordChanged,
        AmbientTemperatureChanged,
        AmbientPressureChanged,
        PasswordProtectBZ5503Changed
	}
}
