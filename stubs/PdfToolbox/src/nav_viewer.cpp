// Stand-in for the native PdfToolbox library: viewer settings (the catalog's /PageLayout, /PageMode and
// /ViewerPreferences).
#include "ptx.h"

using namespace ptx;

namespace
{
// A document's settings are a live view of its catalog; a copy holds a dictionary of its own with the
// same keys until Document.ViewerSettings takes it.
struct ViewerSettingsObject : PdfObject
{
	using PdfObject::PdfObject;
};

const char* const Layouts[] = {"/SinglePage", "/OneColumn", "/TwoColumnLeft", "/TwoColumnRight", "/TwoPageLeft", "/TwoPageRight"};
const char* const Panes[] = {"/UseNone", "/UseOutlines", "/UseThumbs", "/UseOC", "/UseAttachments"};
const char* const Keys[] = {"/PageLayout", "/PageMode", "/ViewerPreferences"};

QPDFObjectHandle settingsOf(void* handle)
{
	ViewerSettingsObject& s = get<ViewerSettingsObject>(handle, "viewer settings");
	checkOpen(s.doc);
	return s.oh;
}

QPDFObjectHandle preferences(QPDFObjectHandle settings)
{
	if (!settings.getKey("/ViewerPreferences").isDictionary())
		settings.replaceKey("/ViewerPreferences", QPDFObjectHandle::newDictionary());
	return settings.getKey("/ViewerPreferences");
}

// A direct copy with no references, which any document can take.
QPDFObjectHandle detached(QPDFObjectHandle o)
{
	if (o.isArray())
	{
		QPDFObjectHandle a = QPDFObjectHandle::newArray();
		for (auto& item : o.aitems())
			a.appendItem(detached(item));
		return a;
	}
	if (o.isDictionary() && !o.isStream())
	{
		QPDFObjectHandle d = QPDFObjectHandle::newDictionary();
		for (auto& entry : o.ditems())
			d.replaceKey(entry.first, detached(entry.second));
		return d;
	}
	return o.isStream() ? QPDFObjectHandle::newNull() : QPDFObjectHandle::parse(o.unparseResolved());
}

// Sets the viewer settings' keys of `to` to copies of those of `from` (removing those `from` lacks).
void copySettings(QPDFObjectHandle from, QPDFObjectHandle to)
{
	for (const char* key : Keys)
		if (from.hasKey(key))
			to.replaceKey(key, detached(from.getKey(key)));
		else
			to.removeKey(key);
}

bool isFullScreen(QPDFObjectHandle settings)
{
	return settings.getKey("/PageMode").isNameAndEquals("/FullScreen");
}

// The index of a name among the names; -1 if it is not one of them.
template <size_t N> int32_t indexOf(const char* const (&names)[N], QPDFObjectHandle value)
{
	for (size_t i = 0; i < N; ++i)
		if (value.isNameAndEquals(names[i]))
			return int32_t(i);
	return -1;
}

template <size_t N> QPDFObjectHandle nameAt(const char* const (&names)[N], int32_t index, const char* what)
{
	if (index < 0 || size_t(index) >= N)
		fail(IllegalArgument, std::string("The ") + what + " is not valid.");
	return QPDFObjectHandle::newName(names[index]);
}

int32_t getPreference(void* handle, const char* key)
{
	return guard<int32_t>(0, [&]() -> int32_t {
		QPDFObjectHandle value = settingsOf(handle).getKey("/ViewerPreferences").getKeyIfDict(key);
		return value.isBool() && value.getBoolValue();
	});
}

int32_t setPreference(void* handle, const char* key, int32_t value)
{
	return guard<int32_t>(0, [&]() -> int32_t {
		preferences(settingsOf(handle)).replaceKey(key, QPDFObjectHandle::newBool(value != 0));
		return 1;
	});
}
} // namespace

PTX_API void* PtxPdf_Document_GetViewerSettings(void* document)
{
	return guard<void*>(nullptr, [&]() -> void* {
		DocPtr doc = docOf(document);
		return new ViewerSettingsObject(doc, doc->q().getRoot());
	});
}

PTX_API int32_t PtxPdf_Document_SetViewerSettings(void* document, void* viewerSettings)
{
	return guard<int32_t>(0, [&]() -> int32_t {
		DocPtr doc = docOf(document);
		ViewerSettingsObject& s = get<ViewerSettingsObject>(viewerSettings, "viewer settings");
		checkSameDocument(doc, s.doc, "viewer settings");
		if (!s.oh.isSameObjectAs(doc->q().getRoot()))
			copySettings(s.oh, doc->q().getRoot());
		return 1;
	});
}

PTX_API void* PtxPdfNav_ViewerSettings_Copy(void* targetDocument, void* viewerSettings)
{
	return guard<void*>(nullptr, [&]() -> void* {
		DocPtr doc = docOf(targetDocument, "target document");
		QPDFObjectHandle copy = QPDFObjectHandle::newDictionary();
		copySettings(settingsOf(viewerSettings), copy);
		return new ViewerSettingsObject(doc, copy);
	});
}

PTX_API int32_t PtxPdfNav_ViewerSettings_GetPageDisplay(void* handle, int32_t* pageDisplay)
{
	return guard<int32_t>(0, [&]() -> int32_t {
		int32_t index = indexOf(Layouts, settingsOf(handle).getKey("/PageLayout"));
		if (index < 0)
			return 0;
		*pageDisplay = index + 1;
		return 1;
	});
}

PTX_API int32_t PtxPdfNav_ViewerSettings_SetPageDisplay(void* handle, const int32_t* pageDisplay)
{
	return guard<int32_t>(0, [&]() -> int32_t {
		QPDFObjectHandle settings = settingsOf(handle);
		if (pageDisplay)
			settings.replaceKey("/PageLayout", nameAt(Layouts, *pageDisplay - 1, "page display"));
		else
			settings.removeKey("/PageLayout");
		return 1;
	});
}

// In full screen mode the pane is the one shown after leaving it, /NonFullScreenPageMode.
PTX_API int32_t PtxPdfNav_ViewerSettings_GetActivePane(void* handle, int32_t* pane)
{
	return guard<int32_t>(0, [&]() -> int32_t {
		QPDFObjectHandle settings = settingsOf(handle);
		QPDFObjectHandle mode = isFullScreen(settings) ? settings.getKey("/ViewerPreferences").getKeyIfDict("/NonFullScreenPageMode")
													   : settings.getKey("/PageMode");
		int32_t index = indexOf(Panes, mode);
		if (index < 0)
			return 0;
		*pane = index;
		return 1;
	});
}

PTX_API int32_t PtxPdfNav_ViewerSettings_SetActivePane(void* handle, const int32_t* pane)
{
	return guard<int32_t>(0, [&]() -> int32_t {
		QPDFObjectHandle settings = settingsOf(handle);
		QPDFObjectHandle holder = isFullScreen(settings) ? preferences(settings) : settings;
		const char* key = isFullScreen(settings) ? "/NonFullScreenPageMode" : "/PageMode";
		if (pane)
			holder.replaceKey(key, nameAt(Panes, *pane, "navigation pane"));
		else
			holder.removeKey(key);
		return 1;
	});
}

PTX_API int32_t PtxPdfNav_ViewerSettings_GetFullScreen(void* handle)
{
	return guard<int32_t>(0, [&]() -> int32_t { return isFullScreen(settingsOf(handle)); });
}

// Entering full screen keeps the pane in /NonFullScreenPageMode; leaving it restores the pane from there.
PTX_API int32_t PtxPdfNav_ViewerSettings_SetFullScreen(void* handle, int32_t fullScreen)
{
	return guard<int32_t>(0, [&]() -> int32_t {
		QPDFObjectHandle settings = settingsOf(handle);
		if (bool(fullScreen) == isFullScreen(settings))
			return 1;
		QPDFObjectHandle vp = preferences(settings);
		if (fullScreen)
		{
			if (settings.hasKey("/PageMode"))
				vp.replaceKey("/NonFullScreenPageMode", settings.getKey("/PageMode"));
			settings.replaceKey("/PageMode", QPDFObjectHandle::newName("/FullScreen"));
		}
		else
		{
			if (vp.hasKey("/NonFullScreenPageMode"))
				settings.replaceKey("/PageMode", vp.getKey("/NonFullScreenPageMode"));
			else
				settings.removeKey("/PageMode");
			vp.removeKey("/NonFullScreenPageMode");
		}
		return 1;
	});
}

PTX_API int32_t PtxPdfNav_ViewerSettings_GetHideToolbar(void* handle)
{
	return getPreference(handle, "/HideToolbar");
}

PTX_API int32_t PtxPdfNav_ViewerSettings_SetHideToolbar(void* handle, int32_t value)
{
	return setPreference(handle, "/HideToolbar", value);
}

PTX_API int32_t PtxPdfNav_ViewerSettings_GetHideMenubar(void* handle)
{
	return getPreference(handle, "/HideMenubar");
}

PTX_API int32_t PtxPdfNav_ViewerSettings_SetHideMenubar(void* handle, int32_t value)
{
	return setPreference(handle, "/HideMenubar", value);
}

PTX_API int32_t PtxPdfNav_ViewerSettings_GetDisplayDocumentTitle(void* handle)
{
	return getPreference(handle, "/DisplayDocTitle");
}

PTX_API int32_t PtxPdfNav_ViewerSettings_SetDisplayDocumentTitle(void* handle, int32_t value)
{
	return setPreference(handle, "/DisplayDocTitle", value);
}
