using UnityEngine;

namespace Analytics
{
	/// <summary>
	/// The player reaches a gate, which is fully covered by parts and requires resources to open.
	/// </summary>
	public class GateReached : IAnalyticsEvent
	{
		/// <summary>
		/// The unique Id of the gate as given in ContentDescriptor.xml.
		/// </summary>
		public string GateId;

		/// <summary>
		/// Stores the gate id as given, without checking it.
		/// </summary>
		public GateReached(string gateId)
		{
			this.GateId = gateId;
		}
	}
}
