-- Start data. Safe to run again.

-- "admin" may create, update and delete catalogs and holds every resource right; "user" holds
-- none of them.
INSERT INTO core.users (userid, username) VALUES
	('admin', 'Administrator'),
	('user', 'User')
ON CONFLICT DO NOTHING;

INSERT INTO core.useraccess (userid, accessid) VALUES
	('admin', 2150),
	('admin', 2151),
	('admin', 2152)
ON CONFLICT DO NOTHING;

INSERT INTO core.userright (userid, resourcepath) VALUES
	('admin', 'Resource')
ON CONFLICT DO NOTHING;

-- One file server catalog. Thumbnails are written beside the files, and saving a catalog sets
-- its thumbnail path to its URI path, so both name the same folder.
INSERT INTO core_attachments.attchcat (catid, catpath, thumbpath, catprovider, catdesc, catuseasatt, catunique) VALUES
	('General', 'Attachments/General', 'Attachments/General', 'Fileserver Provider', 'General attachments', false, true)
ON CONFLICT DO NOTHING;

-- Formulas of the EDMS providers (the event handler popup lists them by business object and
-- method signature); each names a method of Welririx.Core.Attachments.EDMSFormulas.
INSERT INTO core.eventhandler (handlerdisplayname, businessobjectmoniker, methodsignature, methodname) VALUES
	('Record Document Search', 'Welririx.Core.Attachments.Attachment', 'DocumentSearch', 'Welririx.Core.Attachments.EDMSFormulas.RecordSearch'),
	('Record Document Metadata', 'Welririx.Core.Attachments.Attachment', 'DocumentAdd', 'Welririx.Core.Attachments.EDMSFormulas.RecordMetadata'),
	('Record Container', 'Welririx.Core.Attachments.Attachment', 'DocumentAddContainerSearch', 'Welririx.Core.Attachments.EDMSFormulas.RecordContainer')
ON CONFLICT DO NOTHING;
