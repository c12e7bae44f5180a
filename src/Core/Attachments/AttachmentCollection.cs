using System;
using Welririx.Core.Business;
using Welririx.Core.Data.Paging;

namespace Welririx.Core.Attachments
{
	/// <summary>Attachments that pass a filter (all of them for Load()).</summary>
	public class AttachmentCollection : ComponentCollection<Attachment>, IAttachmentCollection
	{
		/// <summary>
		/// Raised with the rows of a page brought in after the load. Load reads every row at once,
		/// so nothing raises it yet.
		/// </summary>
#pragma warning disable 67
		public event EventHandler<PagingEventArgs> AfterPage;
#pragma warning restore 67
	}
}
