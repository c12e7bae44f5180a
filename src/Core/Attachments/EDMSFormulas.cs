using System.Collections.Generic;
using Welririx.Core.Business;

namespace Welririx.Core.Attachments
{
	/// <summary>
	/// The formulas of the EDMS providers (rows of core.eventhandler on the business object
	/// "Welririx.Core.Attachments.Attachment"). Each is called through
	/// ServerApplication.InvokeSpecificEvent with the record (business object) and the metadata
	/// it fills for the EDMS.
	/// </summary>
	public static class EDMSFormulas
	{
		/// <summary>DocumentAdd: the record the new document belongs to (its class and its key).</summary>
		public static void RecordMetadata(IComponent businessObject, SortedDictionary<string, string> metadata)
		{
			metadata["Moniker"] = businessObject.MonikerName;
			metadata["RecordKey"] = System.Convert.ToString(businessObject.PrimaryKey);
		}

		/// <summary>DocumentSearch: the documents of the record are those with its key.</summary>
		public static void RecordSearch(IComponent businessObject, SortedDictionary<string, string> metadata)
		{
			metadata["RecordKey"] = System.Convert.ToString(businessObject.PrimaryKey);
		}

		/// <summary>DocumentAddContainerSearch: the container of new documents is the record's class.</summary>
		public static void RecordContainer(IComponent businessObject, SortedDictionary<string, string> metadata)
		{
			metadata["Container"] = businessObject.MonikerName;
		}
	}
}
