using System.Collections.Generic;
using System.IO;
using Welririx.Core.Business;
using Welririx.Core.ConfigurationNew.Derived.DocumentProviders;
using Welririx.Core.DocumentManagement;

namespace Welririx.Core.Attachments
{
	/// <summary>
	/// The link of a record to an attachment of an EDMS catalog. Add sends the uploaded file
	/// (Attachment.EDMSFilename) to the catalog's EDMS provider with the metadata of the provider's
	/// add formula, then writes the attachment row, whose AttachmentID is the document's URI, and
	/// the link of the record (Attachment.BusinessObject's PrimaryKey) to it.
	/// </summary>
	public class EDMSAttachment : AttachmentLink
	{
		public override Result Add()
		{
			IAttachment attachment = Attachment;
			DocumentProviderElement providerConfig = null;
			foreach (DocumentProviderElement provider in ServerApplication.DocumentProviders.Config.List.DocumentProviders)
			{
				if (provider.Type == "EDMS" && provider.Name == attachment.Catalog.Provider)
				{
					providerConfig = provider;
				}
			}
			if (providerConfig == null)
			{
				return new Result(0, ResultSeverity.Error, string.Format("The EDMS provider '{0}' of catalog '{1}' is not in the document provider list.", attachment.Catalog.Provider, attachment.Catalog.CatalogID));
			}

			RecordKey.PrimaryKey = attachment.BusinessObject.PrimaryKey;
			IEDMSProvider edms = AttachmentApplet.GetEDMSProvider(providerConfig);
			SortedDictionary<string, string> metadata = AttachmentApplet.GetEDMSMetadata(providerConfig.AddFormulaKey, attachment.BusinessObject);
			attachment.AttachmentID = edms.AddDocument(attachment.EDMSFilename, metadata);
			File.Delete(attachment.EDMSFilename);

			Result result = attachment.Add();
			if (result.IsSuccess)
			{
				result += base.Add();
			}
			return result;
		}
	}
}
