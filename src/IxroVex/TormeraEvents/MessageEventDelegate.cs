using jData.events;

namespace IxroVex.TormeraEvents
{
	/// <summary>
	/// Receives one server event that belongs to the functionality and resource the listener
	/// registered for.
	/// </summary>
	public delegate void MessageEventDelegate(TormeraAPIEventBase tormeraEvent);
}
