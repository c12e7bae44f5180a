using System;
using System.Collections.Generic;
using System.Web;

namespace Welririx.UI.Web.Controls
{
	/// <summary>
	/// An outside (EDMS) document that an attachment list shows: its URI, name and type.
	/// </summary>
	[Serializable]
	public class AttachmentUriReference
	{
		public AttachmentUriReference(string uri, string displayName, string mimeType)
		{
			Uri = uri;
			DisplayName = displayName;
			MimeType = mimeType;
		}

		public string DisplayName { get; private set; }
		public string Uri { get; private set; }
		public string MimeType { get; private set; }
	}

	/// <summary>
	/// The EDMS documents an applet's attachment list refers to, by reference id, kept in the
	/// session (key "Applet.&lt;id&gt;:UriMap") so the show/download pages can fetch them.
	/// </summary>
	public class CmdAttachmentsIdToUriMap
	{
		private readonly string _appletId;
		private readonly string _key;

		public CmdAttachmentsIdToUriMap(string appletId)
		{
			_appletId = appletId;
			_key = VisualApplet.SysKey(appletId, "UriMap");
		}

		private Dictionary<Guid, AttachmentUriReference> Map
		{
			get
			{
				Dictionary<Guid, AttachmentUriReference> map = HttpContext.Current.Session[_key] as Dictionary<Guid, AttachmentUriReference>;
				if (map == null)
					HttpContext.Current.Session[_key] = map = new Dictionary<Guid, AttachmentUriReference>();
				return map;
			}
		}

		/// <summary>Registers a document; gives the query by which ShowAttachment and DownloadAttachment fetch it.</summary>
		public string Add(string uri, string displayName, string mimeType)
		{
			Guid id = Guid.NewGuid();
			Map[id] = new AttachmentUriReference(uri, displayName, mimeType);
			return "ParentAppletId=" + _appletId + "&ReferenceId=" + id;
		}

		public AttachmentUriReference Get(Guid referenceId)
		{
			AttachmentUriReference reference;
			if (!Map.TryGetValue(referenceId, out reference))
				throw new Exception("Unable to retrieve EDMS attachment. The reference " + referenceId + " is not known (the list that showed it has closed).");
			return reference;
		}
	}
}
