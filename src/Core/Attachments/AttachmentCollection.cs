using System;
using Welririx.Core.Business;
using Welririx.Core.Data.Paging;

namespace Welririx.Core.Attachments
{
	/// <summary>Attachments that pass a filter (all of them for Load()).</summary>
	public class AttachmentCollection : ComponentCollection<Attachment>, IAttachmentCollection
	{
		/// <summary>Raised with the rows of a page brought in after the load.</summary>
		public event EventHandler<PagingEventArgs> AfterPage;
	}
}
