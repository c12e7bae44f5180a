<%@ Page Language="C#" Inherits="Welririx.Core.Attachments.ShowAttachment" %>
