// Stand-in for the native PdfToolbox library: annotations read from pages (every kind, markup
// information, replies, popups), Page.Annotations and copying annotations between documents.
// Creating annotations is in annots_create.cpp.
#include "ptx.h"

#include <map>
#include <set>

using namespace ptx;

namespace
{
// Page.Annotations: a live view of the page's /Annots.
struct AnnotationListObject : Object
{
	DocPtr doc;
	QPDFObjectHandle page;
};

// MarkupAnnotation.Replies: the annotations that answered one (/IRT), found when it was asked for.
struct MarkupInfoListObject : Object
{
	DocPtr doc;
	std::vector<QPDFObjectHandle> items;
};

// The annotation flags (/F) the getters read.
enum Flag
{
	HiddenFlag = 2,
	PrintFlag = 4,
	NoZoomFlag = 8,
	NoRotateFlag = 16,
	LockedFlag = 128,
	LockedContentsFlag = 512,
};

// Type codes of Annotation_GetType: the values of the C# AnnotationType enum, which Annotation.CreateDynamicObject switches on.
enum Code
{
	BaseCode = 0,
	MarkupCode = 1,
	FileAttachmentCode = 3,
	StampCode = 4,
	CustomStampCode = 6,
	FreeTextCode = 7,
	DrawingCode = 8,
	LineCode = 9,
	PolyLineCode = 11,
	PolygonCode = 12,
	SquareCode = 13,
	CircleCode = 14,
	LastCode = 20,
};

std::string nameOf(QPDFObjectHandle o)
{
	return o.isName() ? o.getName() : std::string();
}

// The stamps a viewer draws from /Name alone; a stamp named otherwise shows its own text (TextStamp),
// and one without a name shows its appearance (CustomStamp).
int stampCode(QPDFObjectHandle a)
{
	static const std::set<std::string> standard = {"/Approved", "/Experimental", "/NotApproved", "/AsIs", "/Expired",
		"/NotForPublicRelease", "/Confidential", "/Final", "/Sold", "/Departmental", "/ForComment", "/TopSecret", "/Draft",
		"/ForPublicRelease"};
	QPDFObjectHandle name = a.getKey("/Name");
	if (!name.isName())
		return a.getKey("/AP").isDictionary() && a.getKey("/AP").getKey("/N").isStream() ? CustomStampCode : StampCode;
	return standard.count(name.getName()) ? StampCode : StampCode + 1;
}

int annotationCode(QPDFObjectHandle a)
{
	static const std::map<std::string, int> codes = {{"/Text", 2}, {"/FileAttachment", FileAttachmentCode},
		{"/FreeText", FreeTextCode}, {"/Line", LineCode}, {"/Ink", 10}, {"/PolyLine", PolyLineCode}, {"/Polygon", PolygonCode},
		{"/Square", SquareCode}, {"/Circle", CircleCode}, {"/Highlight", 16}, {"/Underline", 17}, {"/StrikeOut", 18},
		{"/Squiggly", 19}, {"/Caret", 20}, {"/Sound", MarkupCode}, {"/Redact", MarkupCode}, {"/Projection", MarkupCode}};
	std::string subtype = nameOf(a.getKey("/Subtype"));
	if (subtype == "/Stamp")
		return stampCode(a);
	auto found = codes.find(subtype);
	return found == codes.end() ? BaseCode : found->second;
}

// The annotation a handle names; fails unless its type code is within [first, last].
PdfObject& annotation(void* handle, int first = BaseCode, int last = LastCode)
{
	PdfObject& a = get<PdfObject>(handle, "annotation");
	checkOpen(a.doc);
	if (!a.oh.isDictionary())
		fail(IllegalArgument, "The object is not an annotation.");
	int code = annotationCode(a.oh);
	if (code < first || code > last)
		fail(IllegalArgument, "The annotation is not of the kind this function needs (its /Subtype is " +
			(nameOf(a.oh.getKey("/Subtype")).empty() ? std::string("missing") : nameOf(a.oh.getKey("/Subtype"))) + ").");
	return a;
}

PdfObject& popupOf(void* handle)
{
	PdfObject& p = get<PdfObject>(handle, "popup");
	checkOpen(p.doc);
	if (!p.oh.isDictionary() || nameOf(p.oh.getKey("/Subtype")) != "/Popup")
		fail(IllegalArgument, "The object is not a popup annotation.");
	return p;
}

int32_t hasFlag(void* handle, int flag, int first = BaseCode)
{
	return guard<int32_t>(0, [&]() -> int32_t {
		QPDFObjectHandle f = annotation(handle, first).oh.getKey("/F");
		return f.isInteger() && (f.getIntValue() & flag) ? 1 : 0;
	});
}

void setFlag(QPDFObjectHandle a, int flag, bool on)
{
	QPDFObjectHandle f = a.getKey("/F");
	long long value = f.isInteger() ? f.getIntValue() : 0;
	a.replaceKey("/F", QPDFObjectHandle::newInteger(on ? value | flag : value & ~flag));
}

// A paint for a colour entry (/C, /IC); the C# side has no "none" for these, so a missing one is an error.
void* paintEntry(void* handle, int first, int last, const char* key, const char* what)
{
	return guard<void*>(nullptr, [&]() -> void* {
		PdfObject& a = annotation(handle, first, last);
		void* paint = newPaintFromArray(a.doc, a.oh.getKey(key));
		if (!paint)
			fail(ItemNotFound, std::string("The annotation has no ") + what + " (" + key + ").");
		return paint;
	});
}

void* popupEntry(void* handle, int first, int last)
{
	return guard<void*>(nullptr, [&]() -> void* {
		PdfObject& a = annotation(handle, first, last);
		QPDFObjectHandle popup = a.oh.getKey("/Popup");
		return popup.isDictionary() ? new PdfObject(a.doc, popup) : nullptr;
	});
}

// A line ending of /LE (index 0 start, 1 end) as a LineEnding value; failValue is what the C# caller checks.
int32_t lineEnding(void* handle, int code, int index, int32_t failValue)
{
	return guard<int32_t>(failValue, [&]() -> int32_t {
		static const char* names[] = {"/None", "/Square", "/Circle", "/Diamond", "/OpenArrow", "/ClosedArrow", "/Butt",
			"/ROpenArrow", "/RClosedArrow", "/Slash"};
		QPDFObjectHandle le = annotation(handle, code, code).oh.getKey("/LE");
		std::string name = le.isArray() && le.getArrayNItems() == 2 ? nameOf(le.getArrayItem(index)) : "";
		for (int i = 0; i < 10; ++i)
			if (name == names[i])
				return i + 1;
		return 1; // LineEnding.None, also for a missing or unknown entry
	});
}

int32_t linePoint(void* handle, int index, Point* point)
{
	return guard<int32_t>(0, [&]() -> int32_t {
		QPDFObjectHandle l = annotation(handle, LineCode, LineCode).oh.getKey("/L");
		if (!l.isArray() || l.getArrayNItems() != 4 || !l.getArrayItem(2 * index).isNumber() || !l.getArrayItem(2 * index + 1).isNumber())
			fail(Corrupt, "The line annotation has no valid /L entry.");
		*point = Point{l.getArrayItem(2 * index).getNumericValue(), l.getArrayItem(2 * index + 1).getNumericValue()};
		return 1;
	});
}

std::vector<QPDFObjectHandle> annotsOf(QPDFObjectHandle page)
{
	QPDFObjectHandle annots = page.getKey("/Annots");
	return annots.isArray() ? annots.getArrayAsVector() : std::vector<QPDFObjectHandle>();
}

bool onPage(QPDFObjectHandle annot, QPDFObjectHandle page)
{
	for (auto& a : annotsOf(page))
		if (a.isSameObjectAs(annot))
			return true;
	return false;
}

// The annotations Page.Annotations shows: every one on the page, links (page.Links) and widgets (page.Widgets) too.
std::vector<QPDFObjectHandle> listed(const AnnotationListObject& list)
{
	checkOpen(list.doc);
	std::vector<QPDFObjectHandle> out;
	for (auto& a : annotsOf(list.page))
		if (a.isDictionary())
			out.push_back(a);
	return out;
}

void addToPage(QPDFObjectHandle page, QPDFObjectHandle annot)
{
	if (!page.getKey("/Annots").isArray())
		page.replaceKey("/Annots", QPDFObjectHandle::newArray());
	page.getKey("/Annots").appendItem(annot);
	annot.replaceKey("/P", page);
}

MarkupInfoListObject& infoListOf(void* handle)
{
	MarkupInfoListObject& list = get<MarkupInfoListObject>(handle, "markup info list");
	checkOpen(list.doc);
	return list;
}

size_t getText(void* handle, const char* key, char16_t* buffer, size_t size)
{
	return guard<size_t>(0, [&]() -> size_t {
		QPDFObjectHandle value = annotation(handle, MarkupCode).oh.getKey(key);
		return value.isString() ? putString(textOf(value), buffer, size) : 0;
	});
}

int32_t setText(void* handle, const char* key, const char16_t* value)
{
	return guard<int32_t>(0, [&]() -> int32_t {
		QPDFObjectHandle a = annotation(handle, MarkupCode).oh;
		if (value)
			a.replaceKey(key, textString(toUtf8(value)));
		else
			a.removeKey(key);
		return 1;
	});
}

int32_t getDate(void* handle, const char* key, Date* date)
{
	return guard<int32_t>(0, [&]() -> int32_t {
		QPDFObjectHandle value = annotation(handle, MarkupCode).oh.getKey(key);
		if (!date)
			fail(IllegalArgument, "The date must not be null.");
		return value.isString() && parsePdfDate(value.getUTF8Value(), date) ? 1 : 0;
	});
}

int32_t setDate(void* handle, const char* key, const Date* date)
{
	return guard<int32_t>(0, [&]() -> int32_t {
		QPDFObjectHandle a = annotation(handle, MarkupCode).oh;
		if (date)
			a.replaceKey(key, QPDFObjectHandle::newString(formatPdfDate(*date)));
		else
			a.removeKey(key);
		return 1;
	});
}

// An annotation dictionary copied into target without the entries that tie it to its page and to other
// annotations there (/P, /Parent, /IRT) and without its popup, which the caller copies on its own.
QPDFObjectHandle copyAnnotation(const DocPtr& target, const DocPtr& from, QPDFObjectHandle source)
{
	QPDFObjectHandle copy = QPDFObjectHandle::newDictionary();
	for (auto& entry : source.ditems())
		if (entry.first != "/P" && entry.first != "/Parent" && entry.first != "/IRT" && entry.first != "/Popup")
			copy.replaceKey(entry.first, copyForeign(target, from, entry.second));
	return target->q().makeIndirectObject(copy);
}
} // namespace

// ---- Page.Annotations

PTX_API void* PtxPdf_Page_GetAnnotations(void* handle)
{
	return guard<void*>(nullptr, [&]() -> void* {
		PdfObject& page = get<PdfObject>(handle, "page");
		checkOpen(page.doc);
		auto list = new AnnotationListObject;
		list->doc = page.doc;
		list->page = page.oh;
		return list;
	});
}

PTX_API int32_t PtxPdfAnnots_AnnotationList_GetCount(void* handle)
{
	return guard<int32_t>(-1, [&]() -> int32_t { return int32_t(listed(get<AnnotationListObject>(handle, "annotation list")).size()); });
}

PTX_API void* PtxPdfAnnots_AnnotationList_Get(void* handle, int32_t index)
{
	return guard<void*>(nullptr, [&]() -> void* {
		AnnotationListObject& list = get<AnnotationListObject>(handle, "annotation list");
		auto items = listed(list);
		if (index < 0 || size_t(index) >= items.size())
			fail(ItemNotFound, "The annotation index is out of range.");
		return new PdfObject(list.doc, items[size_t(index)]);
	});
}

// Puts the annotation (and its popup, if that is on no page yet) on the page.
PTX_API int32_t PtxPdfAnnots_AnnotationList_Add(void* handle, void* annotationHandle)
{
	return guard<int32_t>(0, [&]() -> int32_t {
		AnnotationListObject& list = get<AnnotationListObject>(handle, "annotation list");
		checkOpen(list.doc);
		PdfObject& a = annotation(annotationHandle);
		checkSameDocument(list.doc, a.doc, "annotation");
		QPDFObjectHandle owner = a.oh.getKey("/P");
		if (onPage(a.oh, list.page) || (owner.isDictionary() && onPage(a.oh, owner)))
			fail(IllegalState, "The annotation is already on a page.");
		addToPage(list.page, a.oh);
		QPDFObjectHandle popup = a.oh.getKey("/Popup");
		if (popup.isDictionary() && !onPage(popup, list.page))
			addToPage(list.page, popup);
		return 1;
	});
}

// ---- Annotation

PTX_API int32_t PtxPdfAnnots_Annotation_GetType(void* handle)
{
	return guard<int32_t>(-1, [&]() -> int32_t { return annotationCode(annotation(handle).oh); });
}

PTX_API int32_t PtxPdfAnnots_Annotation_GetBoundingBox(void* handle, Rectangle* box)
{
	return guard<int32_t>(0, [&]() -> int32_t {
		*box = toRectangle(annotation(handle).oh.getKey("/Rect"));
		return 1;
	});
}

PTX_API int32_t PtxPdfAnnots_Annotation_GetHidden(void* handle)
{
	return hasFlag(handle, HiddenFlag);
}

PTX_API int32_t PtxPdfAnnots_Annotation_GetNoPrint(void* handle)
{
	return guard<int32_t>(0, [&]() -> int32_t {
		QPDFObjectHandle f = annotation(handle).oh.getKey("/F");
		return f.isInteger() && (f.getIntValue() & PrintFlag) ? 0 : 1;
	});
}

PTX_API int32_t PtxPdfAnnots_Annotation_GetNoZoom(void* handle)
{
	return hasFlag(handle, NoZoomFlag);
}

PTX_API int32_t PtxPdfAnnots_Annotation_GetNoRotate(void* handle)
{
	return hasFlag(handle, NoRotateFlag);
}

PTX_API size_t PtxPdfAnnots_Annotation_GetIdW(void* handle, char16_t* buffer, size_t size)
{
	return guard<size_t>(0, [&]() -> size_t {
		QPDFObjectHandle id = annotation(handle).oh.getKey("/NM");
		return id.isString() ? putString(textOf(id), buffer, size) : 0;
	});
}

// Copies the annotation into the target document, not yet on a page; a popup comes along with it.
PTX_API void* PtxPdfAnnots_Annotation_Copy(void* targetDocument, void* annotationHandle)
{
	return guard<void*>(nullptr, [&]() -> void* {
		DocPtr target = docOf(targetDocument, "target document");
		PdfObject& a = annotation(annotationHandle);
		QPDFObjectHandle copy = copyAnnotation(target, a.doc, a.oh);
		QPDFObjectHandle popup = a.oh.getKey("/Popup");
		if (popup.isDictionary())
		{
			QPDFObjectHandle popupCopy = copyAnnotation(target, a.doc, popup);
			popupCopy.replaceKey("/Parent", copy);
			copy.replaceKey("/Popup", popupCopy);
		}
		return new PdfObject(target, copy);
	});
}

// ---- MarkupAnnotation and MarkupInfo (the same annotation dictionary)

PTX_API int32_t PtxPdfAnnots_MarkupAnnotation_GetType(void* handle)
{
	return guard<int32_t>(-1, [&]() -> int32_t { return annotationCode(annotation(handle, MarkupCode).oh) - MarkupCode; });
}

PTX_API int32_t PtxPdfAnnots_MarkupAnnotation_GetLocked(void* handle)
{
	return hasFlag(handle, LockedFlag, MarkupCode);
}

PTX_API void* PtxPdfAnnots_MarkupAnnotation_GetInfo(void* handle)
{
	return guard<void*>(nullptr, [&]() -> void* {
		PdfObject& a = annotation(handle, MarkupCode);
		return new PdfObject(a.doc, a.oh);
	});
}

// The replies: annotations of the annotation's page (or of every page if it names none) whose /IRT is
// this one, except those grouped with it (/RT /Group).
PTX_API void* PtxPdfAnnots_MarkupAnnotation_GetReplies(void* handle)
{
	return guard<void*>(nullptr, [&]() -> void* {
		PdfObject& a = annotation(handle, MarkupCode);
		QPDFObjectHandle page = a.oh.getKey("/P");
		std::vector<QPDFObjectHandle> pages = page.isDictionary() ? std::vector<QPDFObjectHandle>{page} : a.doc->q().getAllPages();
		auto list = new MarkupInfoListObject;
		list->doc = a.doc;
		for (auto& p : pages)
			for (auto& reply : annotsOf(p))
				if (reply.isDictionary() && reply.getKey("/IRT").isSameObjectAs(a.oh) && nameOf(reply.getKey("/RT")) != "/Group")
					list->items.push_back(reply);
		return list;
	});
}

PTX_API int32_t PtxPdfAnnots_MarkupInfoList_GetCount(void* handle)
{
	return guard<int32_t>(-1, [&]() -> int32_t { return int32_t(infoListOf(handle).items.size()); });
}

PTX_API void* PtxPdfAnnots_MarkupInfoList_Get(void* handle, int32_t index)
{
	return guard<void*>(nullptr, [&]() -> void* {
		MarkupInfoListObject& list = infoListOf(handle);
		if (index < 0 || size_t(index) >= list.items.size())
			fail(ItemNotFound, "The reply index is out of range.");
		return new PdfObject(list.doc, list.items[size_t(index)]);
	});
}

PTX_API int32_t PtxPdfAnnots_MarkupInfo_GetCreationDate(void* handle, Date* date)
{
	return getDate(handle, "/CreationDate", date);
}

PTX_API int32_t PtxPdfAnnots_MarkupInfo_SetCreationDate(void* handle, const Date* date)
{
	return setDate(handle, "/CreationDate", date);
}

PTX_API int32_t PtxPdfAnnots_MarkupInfo_GetModificationDate(void* handle, Date* date)
{
	return getDate(handle, "/M", date);
}

PTX_API int32_t PtxPdfAnnots_MarkupInfo_SetModificationDate(void* handle, const Date* date)
{
	return setDate(handle, "/M", date);
}

// The markup's content locked against editing: the LockedContents flag.
PTX_API int32_t PtxPdfAnnots_MarkupInfo_GetLocked(void* handle)
{
	return hasFlag(handle, LockedContentsFlag, MarkupCode);
}

PTX_API int32_t PtxPdfAnnots_MarkupInfo_SetLocked(void* handle, int32_t locked)
{
	return guard<int32_t>(0, [&]() -> int32_t {
		setFlag(annotation(handle, MarkupCode).oh, LockedContentsFlag, locked != 0);
		return 1;
	});
}

PTX_API size_t PtxPdfAnnots_MarkupInfo_GetAuthorW(void* handle, char16_t* buffer, size_t size)
{
	return getText(handle, "/T", buffer, size);
}

PTX_API int32_t PtxPdfAnnots_MarkupInfo_SetAuthorW(void* handle, const char16_t* author)
{
	return setText(handle, "/T", author);
}

PTX_API size_t PtxPdfAnnots_MarkupInfo_GetSubjectW(void* handle, char16_t* buffer, size_t size)
{
	return getText(handle, "/Subj", buffer, size);
}

PTX_API int32_t PtxPdfAnnots_MarkupInfo_SetSubjectW(void* handle, const char16_t* subject)
{
	return setText(handle, "/Subj", subject);
}

PTX_API size_t PtxPdfAnnots_MarkupInfo_GetContentW(void* handle, char16_t* buffer, size_t size)
{
	return getText(handle, "/Contents", buffer, size);
}

PTX_API int32_t PtxPdfAnnots_MarkupInfo_SetContentW(void* handle, const char16_t* content)
{
	return setText(handle, "/Contents", content);
}

// ---- Popup

PTX_API int32_t PtxPdfAnnots_Popup_IsOpen(void* handle)
{
	return guard<int32_t>(0, [&]() -> int32_t {
		QPDFObjectHandle open = popupOf(handle).oh.getKey("/Open");
		return open.isBool() && open.getBoolValue() ? 1 : 0;
	});
}

PTX_API int32_t PtxPdfAnnots_Popup_GetBoundingBox(void* handle, Rectangle* box)
{
	return guard<int32_t>(0, [&]() -> int32_t {
		*box = toRectangle(popupOf(handle).oh.getKey("/Rect"));
		return 1;
	});
}

// ---- the kinds: stamps, file attachments, free text

PTX_API int32_t PtxPdfAnnots_Stamp_GetType(void* handle)
{
	return guard<int32_t>(-1, [&]() -> int32_t { return annotationCode(annotation(handle, StampCode, CustomStampCode).oh) - StampCode; });
}

PTX_API void* PtxPdfAnnots_Stamp_GetPopup(void* handle)
{
	return popupEntry(handle, StampCode, CustomStampCode);
}

// The colour of the stamp's popup: /C, which colours the popup's title bar.
PTX_API void* PtxPdfAnnots_Stamp_GetPopupPaint(void* handle)
{
	return paintEntry(handle, StampCode, CustomStampCode, "/C", "colour");
}

PTX_API void* PtxPdfAnnots_CustomStamp_GetAppearance(void* handle)
{
	return guard<void*>(nullptr, [&]() -> void* {
		PdfObject& a = annotation(handle, CustomStampCode, CustomStampCode);
		return new PdfObject(a.doc, a.oh.getKey("/AP").getKey("/N"));
	});
}

PTX_API int32_t PtxPdfAnnots_FileAttachment_GetIcon(void* handle)
{
	return guard<int32_t>(0, [&]() -> int32_t {
		QPDFObjectHandle name = annotation(handle, FileAttachmentCode, FileAttachmentCode).oh.getKey("/Name");
		static const char* icons[] = {"/Graph", "/PushPin", "/Paperclip", "/Tag"};
		if (!name.isName())
			return 2; // the PDF default, PushPin
		for (int i = 0; i < 4; ++i)
			if (name.getName() == icons[i])
				return i + 1;
		return 0; // an icon of another name: None
	});
}

PTX_API void* PtxPdfAnnots_FileAttachment_GetPaint(void* handle)
{
	return paintEntry(handle, FileAttachmentCode, FileAttachmentCode, "/C", "colour");
}

PTX_API void* PtxPdfAnnots_FileAttachment_GetAttachedFile(void* handle)
{
	return guard<void*>(nullptr, [&]() -> void* {
		PdfObject& a = annotation(handle, FileAttachmentCode, FileAttachmentCode);
		QPDFObjectHandle fs = a.oh.getKey("/FS");
		if (!fs.isDictionary())
			fail(ItemNotFound, "The file attachment has no file specification dictionary (/FS).");
		return new PdfObject(a.doc, fs);
	});
}

PTX_API void* PtxPdfAnnots_FileAttachment_GetPopup(void* handle)
{
	return popupEntry(handle, FileAttachmentCode, FileAttachmentCode);
}

PTX_API int32_t PtxPdfAnnots_FreeText_GetAlignment(void* handle)
{
	return guard<int32_t>(0, [&]() -> int32_t {
		QPDFObjectHandle q = annotation(handle, FreeTextCode, FreeTextCode).oh.getKey("/Q");
		long long value = q.isInteger() ? q.getIntValue() : 0;
		return value == 1 || value == 2 ? int32_t(value + 1) : 1; // Left, Center, Right
	});
}

PTX_API void* PtxPdfAnnots_FreeText_GetPaint(void* handle)
{
	return paintEntry(handle, FreeTextCode, FreeTextCode, "/C", "colour");
}

// ---- drawing annotations

PTX_API int32_t PtxPdfAnnots_DrawingAnnotation_GetType(void* handle)
{
	return guard<int32_t>(-1, [&]() -> int32_t { return annotationCode(annotation(handle, DrawingCode, CircleCode).oh) - DrawingCode; });
}

PTX_API void* PtxPdfAnnots_DrawingAnnotation_GetPaint(void* handle)
{
	return paintEntry(handle, DrawingCode, CircleCode, "/C", "colour");
}

PTX_API void* PtxPdfAnnots_DrawingAnnotation_GetPopup(void* handle)
{
	return popupEntry(handle, DrawingCode, CircleCode);
}

PTX_API int32_t PtxPdfAnnots_LineAnnotation_GetStart(void* handle, Point* start)
{
	return linePoint(handle, 0, start);
}

PTX_API int32_t PtxPdfAnnots_LineAnnotation_GetEnd(void* handle, Point* end)
{
	return linePoint(handle, 1, end);
}

// LineAnnotation's C# getters treat LineEnding.None as their failure value, PolyLineAnnotation's Invalid.
PTX_API int32_t PtxPdfAnnots_LineAnnotation_GetStartStyle(void* handle)
{
	return lineEnding(handle, LineCode, 0, 1);
}

PTX_API int32_t PtxPdfAnnots_LineAnnotation_GetEndStyle(void* handle)
{
	return lineEnding(handle, LineCode, 1, 1);
}

PTX_API void* PtxPdfAnnots_LineAnnotation_GetLineEndingFill(void* handle)
{
	return paintEntry(handle, LineCode, LineCode, "/IC", "line ending fill colour");
}

PTX_API int32_t PtxPdfAnnots_PolyLineAnnotation_GetStartStyle(void* handle)
{
	return lineEnding(handle, PolyLineCode, 0, 0);
}

PTX_API int32_t PtxPdfAnnots_PolyLineAnnotation_GetEndStyle(void* handle)
{
	return lineEnding(handle, PolyLineCode, 1, 0);
}

PTX_API void* PtxPdfAnnots_PolyLineAnnotation_GetLineEndingFill(void* handle)
{
	return paintEntry(handle, PolyLineCode, PolyLineCode, "/IC", "line ending fill colour");
}

PTX_API void* PtxPdfAnnots_PolygonAnnotation_GetFill(void* handle)
{
	return paintEntry(handle, PolygonCode, PolygonCode, "/IC", "fill colour");
}

PTX_API void* PtxPdfAnnots_RectangleAnnotation_GetFill(void* handle)
{
	return paintEntry(handle, SquareCode, SquareCode, "/IC", "fill colour");
}

PTX_API void* PtxPdfAnnots_EllipseAnnotation_GetFill(void* handle)
{
	return paintEntry(handle, CircleCode, CircleCode, "/IC", "fill colour");
}
