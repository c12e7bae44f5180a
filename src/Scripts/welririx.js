// Client side of the Welririx views. A view page (Welririx.UI.Web.Controls.Page) includes this
// file and calls wxInit(appletId, moniker, appRoot); events go to the server with
// addEvent(appletId, moniker, method[, controlId[, params]]) and eventAdded(), which posts the
// view's form (hidden field __WXEVENTS). Params are strings such as
// "<PARAM name='AttachmentID' val='12'/>".

var wxAppletId = null;
var wxMoniker = null;
var wxAppRoot = "/";
var wxEvents = [];
var wxPosting = false;

function wxInit(appletId, moniker, appRoot) {
	wxAppletId = appletId;
	wxMoniker = moniker;
	if (appRoot) wxAppRoot = appRoot;
}

function wxReady(fn) {
	if (document.readyState == "complete") setTimeout(fn, 0);
	else window.addEventListener("load", function () { setTimeout(fn, 0); });
}

// The view window: the page itself, or the view page that holds this one in a frame.
function GetCurrentView() {
	try {
		if (window.parent && window.parent !== window && window.parent.wxAppletId) return window.parent;
	} catch (e) { }
	return window;
}

function GetView() {
	return GetCurrentView();
}

// The view of the window that opened this one, or null (a top window, or its opener is closed).
function wxOpenerView() {
	try {
		var opener = GetCurrentView().opener;
		return opener && !opener.closed ? (opener.GetCurrentView ? opener.GetCurrentView() : opener) : null;
	} catch (e) {
		return null;
	}
}

// instance.frames.view: the view window; instance.dialogArguments.opener: the view of the window
// that opened this one (null for a top window).
var instance = {
	frames: { view: GetCurrentView() },
	dialogArguments: { opener: wxOpenerView() }
};

function addEvent(appletId, moniker, method, controlId, params) {
	var view = GetCurrentView();
	if (view !== window) return view.addEvent(appletId, moniker, method, controlId, params);
	var sep = String.fromCharCode(31);
	wxEvents.push([appletId || "", moniker || "", method || "", controlId || "", params || ""].join(sep));
}

// A change raised while the mouse is down (a box losing its focus to a button) waits for the
// click, so that both rules go in one post.
var wxMouseDown = false;
document.addEventListener("mousedown", function () { wxMouseDown = true; }, true);
document.addEventListener("mouseup", function () {
	setTimeout(function () { wxMouseDown = false; eventAdded(); }, 0);
}, true);

function eventAdded() {
	var view = GetCurrentView();
	if (view !== window) return view.eventAdded();
	if (wxPosting || wxEvents.length == 0 || wxMouseDown) return;
	var form = document.forms[0];
	var field = form.elements["__WXEVENTS"];
	field.value = wxEvents.join(String.fromCharCode(30));
	wxEvents = [];
	wxPosting = true;
	form.submit();
}

// Raises a rule of this view's applet for a control.
function wxFire(rule, controlId, params) {
	if (!rule) return;
	addEvent(wxAppletId, wxMoniker, rule, controlId, params);
	eventAdded();
}

function wxParam(name, value) {
	var v = String(value).replace(/&/g, "&amp;").replace(/'/g, "&#39;").replace(/</g, "&lt;");
	return "<PARAM name='" + name + "' val='" + v + "'/>";
}

function wxViewUrl(url, instanceId) {
	if (!instanceId || url.indexOf("AppletId=") >= 0) return url;
	return url + (url.indexOf("?") < 0 ? "?" : "&") + "AppletId=" + encodeURIComponent(instanceId);
}

// Opens the view of a child applet in a new window.
function openModalChild(url, moniker, instanceId, args, width, height, title, features) {
	var w = window.open(wxViewUrl(url, instanceId), "wx" + (instanceId || ""),
		"resizable=yes,scrollbars=yes,status=no,width=" + width + ",height=" + height);
	if (!w) wxMessage("The browser blocked the window \"" + (title || url) + "\". Allow pop-up windows for this site.");
	return w;
}

function openChild(url, moniker, instanceId, width, height) {
	return openModalChild(url, moniker, instanceId, null, width, height, null, null);
}

function wxSetView(url) {
	window.location.href = url;
}

function wxResize(width, height) {
	if (window.opener) {
		try { window.resizeTo(width, height); } catch (e) { }
	}
}

// A closing view: posts the parent's delegate (with the return values kept under returnKey) to
// the opener, then closes the window (a top window goes back to the start page).
function wxCloseView(parentAppletId, parentMoniker, parentMethod, returnKey) {
	var view = GetCurrentView();
	var opener = wxOpenerView();
	if (parentAppletId && opener && opener.addEvent) {
		opener.addEvent(parentAppletId, parentMoniker, parentMethod, null, "<RETURN key='" + returnKey + "'/>");
		opener.eventAdded();
	}
	if (opener) view.close();
	else view.location.href = wxAppRoot;
}

function wxMessage(text) {
	alert(text);
}

// A Yes/No box: the answer (Yes or No) goes to the rule as its first value.
function wxConfirm(text, appletId, moniker, method, defaultButton) {
	var answer = confirm(text) ? "Yes" : "No";
	addEvent(appletId, moniker, method, null, wxParam("button", answer));
	eventAdded();
}

function wxPageState(saved) {
	window.wxSaved = saved;
}

// Attachments: an image opens in a new window, any other file downloads through a hidden frame.
// A page whose views register their own OpenAttachmentWindowGraphic (before this file) keeps it.
if (!window.OpenAttachmentWindowGraphic) {
	window.OpenAttachmentWindowGraphic = function (url, title, description) {
		window.open(url, "_blank", "resizable=yes,scrollbars=yes,menubar=no,directories=no,status=no");
	};
}

// A download that fails answers with a text page instead of a file: its text is shown.
function RedirectToDownloadFrame(url, title, description) {
	var frame = document.getElementById("wxDownloadFrame");
	if (!frame) {
		frame = document.createElement("iframe");
		frame.id = "wxDownloadFrame";
		frame.style.display = "none";
		frame.onload = function () {
			try {
				var text = frame.contentDocument && frame.contentDocument.body ? frame.contentDocument.body.innerText : "";
				if (text) wxMessage(text);
			} catch (e) { }
		};
		document.body.appendChild(frame);
	}
	frame.src = url;
}

// Attachment list updates for the window that holds the list (this one or the dialog's opener).
function wxAttachmentsUpdate(appletId, controlId, method, removeAllFirst, items) {
	var windows = [window, GetCurrentView(), instance.dialogArguments.opener];
	for (var i = 0; i < windows.length; i++) {
		var w = windows[i];
		try {
			if (w && w.wxAttachmentList) return w.wxAttachmentList(appletId, controlId, method, removeAllFirst, items);
		} catch (e) { }
	}
}

// An attachment list (AttachmentsCtl) of this window; the list sets wxAttachmentList to it.
// Append and NewRecordName add the items' rows, FullRefresh reads the list again from the server.
function wxAttachmentListUpdate(appletId, controlId, method, removeAllFirst, items) {
	var list = document.getElementById(controlId);
	var table = list ? list.querySelector("table.wxAttachmentTable") : null;
	if (!table) return false;
	if (method == "FullRefresh") {
		wxAttachmentListReload(controlId);
		return true;
	}
	if (removeAllFirst) while (table.rows.length > 0) table.deleteRow(0);
	for (var i = 0; i < (items || []).length; i++) {
		var item = items[i];
		if (table.querySelector("tr[data-key='" + item.attachmentKey + "']")) continue;
		var row = table.insertRow(-1);
		row.setAttribute("data-key", item.attachmentKey);
		var img = document.createElement("img");
		if (item.thumbnailUrl) img.src = wxAppRoot.replace(/\/$/, "") + item.thumbnailUrl;
		img.alt = "";
		row.insertCell(-1).appendChild(wxAttachmentLink(controlId, item.attachmentKey, img));
		row.insertCell(-1).appendChild(wxAttachmentLink(controlId, item.attachmentKey, document.createTextNode(item.filename || "")));
		row.insertCell(-1).appendChild(document.createTextNode(item.description || ""));
	}
	var empty = list.querySelector(".wxAttachmentsEmpty");
	if (empty && table.rows.length > 0) empty.parentNode.removeChild(empty);
	return true;
}

function wxAttachmentLink(controlId, key, content) {
	var a = document.createElement("a");
	a.href = "javascript:void(0)";
	a.onclick = function () { wxAttachmentOpen(controlId, key); };
	a.appendChild(content);
	return a;
}

// Opens an attachment of the list: its open rule gets the attachment key.
function wxAttachmentOpen(controlId, key) {
	var list = document.getElementById(controlId);
	wxFire(list.getAttribute("data-open"), controlId, wxParam("key", key));
}

// Reads the list again: this page is fetched once more and the list's content replaced.
function wxAttachmentListReload(controlId) {
	var list = document.getElementById(controlId);
	if (list.wxLoading) {
		list.wxAgain = true;
		return;
	}
	list.wxLoading = true;
	var xhr = new XMLHttpRequest();
	xhr.open("GET", window.location.href.split("#")[0]);
	xhr.onloadend = function () {
		var fresh = xhr.status == 200 ? new DOMParser().parseFromString(xhr.responseText, "text/html").getElementById(controlId) : null;
		if (fresh) list.innerHTML = fresh.innerHTML;
		list.wxLoading = false;
		if (list.wxAgain) {
			list.wxAgain = false;
			wxAttachmentListReload(controlId);
		}
	};
	xhr.send();
}

// The upload dialog (AddAttachment): files go to the server through its hidden frame
// SubmitFrame.aspx ("iFrameSubmit"): a chosen file with the frame's form (Submit1), dropped files
// one by one by XMLHttpRequest (the frame's AjaxUpLoad).
var wxUploadDropped = 0;
var wxUploadQueue = [];
var wxUploadRunning = false;

function wxUploadFrame() {
	return document.getElementsByName("iFrameSubmit")[0] || null;
}

function wxUploadDocument() {
	var frame = wxUploadFrame();
	try {
		return frame && frame.contentDocument && frame.contentDocument.getElementById("Submit1") ? frame.contentDocument : null;
	} catch (e) {
		return null;
	}
}

function wxUploadValue(id) {
	var e = document.getElementById(id);
	return e ? e.value : "";
}

function wxUploadNote(id, text) {
	var e = document.getElementById(id);
	if (e) e.textContent = text;
}

// The catalog was chosen: the upload frame gets its id and path.
function UpdateCatPath() {
	var doc = wxUploadDocument();
	if (!doc) return;
	doc.getElementById("CatalogID").value = wxUploadValue("CatalogID");
	doc.getElementById("Catpath").value = wxUploadValue("Catpath");
}

function SetCatalogIsFileProvider() {
	wxUploadNote("wxStorage", "Stored on the file server: " + wxUploadValue("CatURIPath"));
}

function SetCatalogIsEDMSProvider() {
	wxUploadNote("wxStorage", "Stored in the document management system (EDMS) of the catalog");
}

// Opens the file selection of the upload frame.
function wxUploadChoose() {
	var doc = wxUploadDocument();
	if (doc) doc.getElementById("XferFile").click();
}

// Runs in the upload frame when a file was chosen: the dialog shows its name.
function wxUploadFileChosen(input) {
	var view = window.parent !== window ? window.parent : window;
	var box = view.document.getElementById("Attachment");
	if (box) box.value = input.value.replace(/^.*[\\\/]/, "");
}

// OK: the dialog's values go into the upload frame's form, which is sent with the chosen file. A
// catalog change waiting to be posted is dropped (its post would end the upload): the frame sends
// the typed catalog.
function wxUploadSubmit() {
	var doc = wxUploadDocument();
	if (wxPosting || !doc) return;
	wxEvents = [];
	var fields = ["ApID", "CatalogID", "Catpath", "ebAttachmentName", "Description"];
	for (var i = 0; i < fields.length; i++) {
		var target = doc.getElementById(fields[i]);
		if (target && document.getElementById(fields[i])) target.value = wxUploadValue(fields[i]);
	}
	doc.getElementById("HasDroppedFiles").checked = wxUploadDropped > 0;
	var meta = document.querySelectorAll("[data-meta]");
	for (var j = 0; j < meta.length; j++)
		document.cookie = "meta_" + meta[j].getAttribute("data-meta") + "=" + encodeURIComponent(meta[j].value) + "; path=/";
	doc.getElementById("Submit1").click();
}

function wxUploadDragOver(ev) {
	ev.preventDefault();
	ev.dataTransfer.dropEffect = "copy";
}

function wxUploadDrop(ev) {
	ev.preventDefault();
	for (var i = 0; i < ev.dataTransfer.files.length; i++) wxUploadQueue.push(ev.dataTransfer.files[i]);
	wxUploadNext();
}

// Sends the next dropped file; the answer's attachment list updates and messages are run.
function wxUploadNext() {
	var file = wxUploadRunning ? null : wxUploadQueue.shift();
	if (!file) return;
	wxUploadRunning = true;
	wxUploadNote("wxUploadStatus", "Uploading " + file.name + " ...");
	var data = new FormData();
	data.append("file", file, file.name);
	var xhr = new XMLHttpRequest();
	xhr.open("POST", wxUploadFrame().getAttribute("src") + "?catalogID=" + encodeURIComponent(wxUploadValue("CatalogID"))
		+ "&apID=" + encodeURIComponent(wxUploadValue("ApID")));
	xhr.onloadend = function () {
		wxUploadRunning = false;
		if (xhr.status == 200) {
			wxUploadDropped++;
			wxUploadNote("wxUploadStatus", file.name + " uploaded");
			var lines = xhr.responseText.split("\n");
			for (var i = 0; i < lines.length; i++)
				if (/^(wxAttachmentsUpdate|wxMessage)\(.*\);$/.test(lines[i].trim())) new Function(lines[i])();
		} else {
			wxUploadNote("wxUploadStatus", "");
			wxMessage(file.name + ": " + (xhr.statusText || "upload failed (" + xhr.status + ")"));
		}
		wxUploadNext();
	};
	xhr.send(data);
}

// Pop-up menus.
function PopupJSMenuItem(text, handler) {
	this.text = text;
	this.handler = handler;
}

function wxClosePopupMenu() {
	var menu = document.getElementById("wxPopupMenu");
	if (menu) menu.parentNode.removeChild(menu);
}

function openPopupMenu(items, element, x, y) {
	wxClosePopupMenu();
	var menu = document.createElement("div");
	menu.id = "wxPopupMenu";
	menu.className = "wxPopupMenu";
	menu.style.left = x + "px";
	menu.style.top = y + "px";
	for (var i = 0; i < items.length; i++) {
		var entry = document.createElement("div");
		entry.className = "wxPopupMenuItem";
		entry.appendChild(document.createTextNode(items[i].text));
		entry.onclick = (function (item) {
			return function (ev) { wxClosePopupMenu(); item.handler(); };
		})(items[i]);
		menu.appendChild(entry);
	}
	document.body.appendChild(menu);
}

document.addEventListener("click", function () { wxClosePopupMenu(); });

// Tree: the hidden field holds the action node, the selected node and the expanded nodes, one a line.
function wxTreeGet(treeId) {
	var field = document.getElementById(treeId + "_state");
	var lines = field.value.split("\n");
	return { field: field, action: lines[0] || "", selected: lines[1] || "", expanded: lines.slice(2).filter(function (s) { return s.length > 0; }) };
}

function wxTreePut(s) {
	s.field.value = [s.action, s.selected].concat(s.expanded).join("\n");
}

function wxTreeToggle(expander, treeId, nodeId, rule) {
	var li = expander.parentNode;
	var s = wxTreeGet(treeId);
	var index = s.expanded.indexOf(nodeId);
	if (li.getAttribute("data-load") == "1") {
		s.action = nodeId;
		if (index < 0) s.expanded.push(nodeId);
		wxTreePut(s);
		wxFire(rule, treeId);
		return;
	}
	var list = li.querySelector("ul");
	if (!list) return;
	if (index < 0) {
		s.expanded.push(nodeId);
		list.style.display = "";
		expander.innerHTML = "&minus;";
	} else {
		s.expanded.splice(index, 1);
		list.style.display = "none";
		expander.innerHTML = "+";
	}
	wxTreePut(s);
}

// Posts the node as the tree's action node and raises the rule; a click also selects the node.
function wxTreeClick(treeId, nodeId, rule, keepSelection) {
	var s = wxTreeGet(treeId);
	s.action = nodeId;
	if (!keepSelection) s.selected = nodeId;
	wxTreePut(s);
	wxFire(rule, treeId);
}

function wxTreeMenu(ev, treeId, nodeId, commands) {
	ev.preventDefault();
	ev.stopPropagation();
	var items = [];
	for (var i = 0; i < commands.length; i++) {
		items.push(new PopupJSMenuItem(commands[i][0], (function (rule) {
			return function () { wxTreeClick(treeId, nodeId, rule, true); };
		})(commands[i][1])));
	}
	openPopupMenu(items, document.body, ev.pageX, ev.pageY, 0, 0, 0);
	return false;
}

// Grid: the hidden field holds the selected key, then the deleted keys.
function wxGridSelect(row, gridId, key, rule) {
	var field = document.getElementById(gridId + "_state");
	field.value = key;
	var rows = row.parentNode.querySelectorAll("tr.wxSelected");
	for (var i = 0; i < rows.length; i++) rows[i].className = "";
	row.className = "wxSelected";
	if (rule) wxFire(rule, gridId, wxParam("key", key));
}

function wxGridAction(ev, gridId, key, rule, isDelete) {
	ev.stopPropagation();
	document.getElementById(gridId + "_state").value = key + (isDelete ? "\n" + key : "");
	wxFire(rule, gridId, wxParam("key", key));
}

(function () {
	var css = ".wxNavBar{margin:4px 0 8px 0}.wxNavBar input{margin-right:4px}"
		+ ".wxTree ul{list-style:none;margin:0;padding-left:16px}.wxTree>ul{padding-left:0}"
		+ ".wxExpander{display:inline-block;width:14px;cursor:pointer;text-align:center}"
		+ ".wxIcon{display:inline-block;width:12px;height:12px;margin-right:3px;border:1px solid #999;background:#eee;vertical-align:middle}"
		+ ".wxNode{text-decoration:none;color:#000;padding:0 2px}.wxNode.wxSelected{background:#36c;color:#fff}"
		+ ".wxGridTable{border-collapse:collapse}.wxGridTable th,.wxGridTable td{border:1px solid #ccc;padding:2px 6px}"
		+ ".wxGridTable tr.wxSelected td{background:#def}.wxGridActions a{margin-right:6px}"
		+ ".wxRequired{color:#c00;margin-left:2px}.wxValidation{color:#c00;margin-left:6px}"
		+ ".wxPopupMenu{position:absolute;background:#fff;border:1px solid #888;box-shadow:2px 2px 4px #aaa;z-index:1000}"
		+ ".wxPopupMenuItem{padding:3px 12px;cursor:pointer}.wxPopupMenuItem:hover{background:#36c;color:#fff}"
		+ ".wxAttachmentTable td{padding:2px 6px;vertical-align:middle}.wxAttachmentTable img{border:1px solid #ccc}.wxAttachmentCommands a{margin-right:8px}"
		+ ".wxDropArea{border:2px dashed #999;padding:14px;margin:6px 0;text-align:center;color:#555}"
		+ "fieldset{margin:4px}";
	var style = document.createElement("style");
	style.appendChild(document.createTextNode(css));
	(document.head || document.documentElement).appendChild(style);
})();
