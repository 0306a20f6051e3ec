// Stand-in for the native PdfToolbox library: copying pages between documents (PageList.Copy,
// Page.Copy) with PageCopyOptions: links, annotations, form fields and signatures are copied,
// flattened or removed; destinations, named destinations and outline items follow the pages.
#include "doc_shared.h"

#include <qpdf/QPDFAnnotationObjectHelper.hh>
#include <qpdf/QPDFFormFieldObjectHelper.hh>
#include <qpdf/QPDFNameTreeObjectHelper.hh>
#include <qpdf/QPDFOutlineDocumentHelper.hh>
#include <qpdf/QPDFPageObjectHelper.hh>

#include <map>
#include <set>

using namespace ptx;

namespace
{
enum Strategy
{
	Copy = 1,
	Flatten = 2,
	Remove = 3
};

struct PageCopyOptionsObject : Object
{
	int32_t links = Copy, annotations = Copy, formFields = Copy, unsignedSignatures = Copy;
	int32_t signedSignatures = 2; // RemovalStrategy.Remove
	int32_t copyOutlineItems = 1, copyAssociatedFiles = 1, copyLogicalStructure = 1, optimizeResources = 1;
	int32_t formFieldConflictResolution = 2, ocgConflictResolution = 2; // NameConflictResolution.Rename
	int32_t namedDestinations = 1; // NamedDestinationCopyStrategy.Copy
};

using SourceKey = std::pair<QPDF*, QPDFObjGen>;

// A destination of a copied annotation that names a page of the source: set (or, for a named
// destination kept by name, added to the target's /Dests) when the target is written, once it
// is known whether that page was copied; the annotation goes if it was not.
struct PendingDestination
{
	QPDFObjectHandle annot, page; // the copy and the page it is on
	bool inAction;				  // in /A /D rather than /Dest
	std::string name;			  // set for a named destination that is kept by name
	SourceKey target;
	QPDFObjectHandle rest; // the destination's elements after the page
};

// What copying into one document remembers until it is written.
struct CopyState
{
	std::map<QPDF*, DocPtr> sources;
	std::map<SourceKey, QPDFObjectHandle> pages, fields;
	std::set<SourceKey> outlinePages; // pages copied with CopyOutlineItems
	std::vector<PendingDestination> pending;
};

SourceKey keyOf(QPDF& q, QPDFObjectHandle o)
{
	return {&q, o.getObjGen()};
}

QPDFObjectHandle copyOf(QPDF& target, QPDF& source, QPDFObjectHandle o)
{
	return target.copyForeignObject(o.isIndirect() ? o : source.makeIndirectObject(o));
}

QPDFObjectHandle destinationArray(QPDFObjectHandle page, QPDFObjectHandle rest)
{
	QPDFObjectHandle dest = QPDFObjectHandle::newArray({page});
	for (auto& item : rest.aitems())
		dest.appendItem(item);
	return dest;
}

// A destination's elements after the page, as direct objects.
QPDFObjectHandle restOf(QPDFObjectHandle dest)
{
	QPDFObjectHandle rest = QPDFObjectHandle::newArray();
	for (int i = 1; i < dest.getArrayNItems(); ++i)
		rest.appendItem(QPDFObjectHandle::parse(dest.getArrayItem(i).unparseResolved()));
	return rest;
}

void linkChildren(QPDFObjectHandle parent, std::vector<QPDFObjectHandle> kids, bool root)
{
	for (size_t i = 0; i < kids.size(); ++i)
	{
		kids[i].replaceKey("/Parent", parent);
		if (i > 0)
			kids[i].replaceKey("/Prev", kids[i - 1]);
		if (i + 1 < kids.size())
			kids[i].replaceKey("/Next", kids[i + 1]);
	}
	if (kids.empty())
		return;
	parent.replaceKey("/First", kids.front());
	parent.replaceKey("/Last", kids.back());
	parent.replaceKey("/Count", QPDFObjectHandle::newInteger(root ? int64_t(kids.size()) : -int64_t(kids.size())));
}

// The items of a source outline that lead to copied pages (or have such descendants), rebuilt in the target.
QPDFObjectHandle copyOutlineItem(QPDF& target, QPDF& source, QPDFOutlineObjectHelper& item,
	const std::function<QPDFObjectHandle(SourceKey)>& pageOf)
{
	std::vector<QPDFObjectHandle> kids;
	for (auto& kid : item.getKids())
	{
		QPDFObjectHandle copy = copyOutlineItem(target, source, kid, pageOf);
		if (!copy.isNull())
			kids.push_back(copy);
	}
	QPDFObjectHandle dest = item.getDest();
	QPDFObjectHandle page = dest.isArray() && dest.getArrayNItems() > 0 ? pageOf(keyOf(source, dest.getArrayItem(0)))
																		 : QPDFObjectHandle::newNull();
	if (page.isNull() && kids.empty())
		return page;
	QPDFObjectHandle copy = target.makeIndirectObject(QPDFObjectHandle::newDictionary());
	copy.replaceKey("/Title", textString(item.getTitle()));
	if (!page.isNull())
		copy.replaceKey("/Dest", destinationArray(page, restOf(dest)));
	linkChildren(copy, kids, false);
	return copy;
}

// Puts the explicit destination to the target's copy of its page into the annotation's copy.
void setDestination(PendingDestination& p, QPDFObjectHandle page)
{
	QPDFObjectHandle holder = p.inAction ? p.annot.getKey("/A") : p.annot;
	holder.replaceKey(p.inAction ? "/D" : "/Dest", destinationArray(page, p.rest));
}

// Run before the target is written: the pending destinations and the outline items.
void finish(CopyState& state, Doc& doc)
{
	QPDF& q = doc.q();
	std::set<QPDFObjGen> inTree;
	for (auto& page : q.getAllPages())
		inTree.insert(page.getObjGen());
	auto pageOf = [&](SourceKey key) {
		auto found = state.pages.find(key);
		return found != state.pages.end() && inTree.count(found->second.getObjGen()) ? found->second : QPDFObjectHandle::newNull();
	};
	for (auto& p : state.pending)
	{
		QPDFObjectHandle page = pageOf(p.target);
		if (page.isNull())
		{
			QPDFObjectHandle annots = p.page.getKey("/Annots"), kept = QPDFObjectHandle::newArray();
			for (auto& a : annots.aitems())
				if (!a.isSameObjectAs(p.annot))
					kept.appendItem(a);
			p.page.replaceKey("/Annots", kept);
		}
		else if (p.name.empty())
			setDestination(p, page);
		else
		{
			QPDFObjectHandle names = q.getRoot().getKey("/Names");
			if (!names.isDictionary())
				q.getRoot().replaceKey("/Names", names = QPDFObjectHandle::newDictionary());
			if (!names.getKey("/Dests").isDictionary())
				names.replaceKey("/Dests", QPDFNameTreeObjectHelper::newEmpty(q).getObjectHandle());
			QPDFNameTreeObjectHelper(names.getKey("/Dests"), q).insert(p.name, destinationArray(page, p.rest));
		}
	}
	std::vector<QPDFObjectHandle> items;
	QPDFObjectHandle outlines = q.getRoot().getKey("/Outlines");
	for (QPDFObjectHandle item = outlines.isDictionary() ? outlines.getKey("/First") : QPDFObjectHandle::newNull();
		 item.isDictionary(); item = item.getKey("/Next"))
		items.push_back(item);
	size_t existing = items.size();
	for (auto& source : state.sources)
	{
		QPDFOutlineDocumentHelper outline(*source.first); // the items refer to it to resolve named destinations
		for (auto& item : outline.getTopLevelOutlines())
		{
			QPDFObjectHandle copy = copyOutlineItem(q, *source.first, item, [&](SourceKey key) {
				return state.outlinePages.count(key) ? pageOf(key) : QPDFObjectHandle::newNull();
			});
			if (!copy.isNull())
				items.push_back(copy);
		}
	}
	if (items.size() == existing)
		return;
	if (!outlines.isDictionary())
		q.getRoot().replaceKey("/Outlines", outlines = q.makeIndirectObject(QPDFObjectHandle::newDictionary()));
	outlines.replaceKey("/Type", QPDFObjectHandle::newName("/Outlines"));
	linkChildren(outlines, items, true);
}

std::map<Doc*, std::weak_ptr<CopyState>> states; // of the targets

CopyState& stateOf(const DocPtr& target, const DocPtr& source)
{
	std::shared_ptr<CopyState> state = states[target.get()].lock();
	if (!state)
	{
		state = std::make_shared<CopyState>();
		states[target.get()] = state;
		target->beforeWrite.push_back([state](Doc& doc) { finish(*state, doc); });
	}
	state->sources[&source->q()] = source;
	return *state;
}

bool isSubtype(QPDFObjectHandle annot, const char* subtype)
{
	return annot.isDictionary() && annot.getKey("/Subtype").isNameAndEquals(subtype);
}

// What the options say to do with an annotation: links, widgets (form fields, signed and unsigned
// signatures) and the others each have their own; a pop-up goes with its parent.
int strategyOf(QPDFObjectHandle annot, const PageCopyOptionsObject& o)
{
	if (isSubtype(annot, "/Link"))
		return o.links;
	if (isSubtype(annot, "/Widget"))
	{
		QPDFFormFieldObjectHelper field(annot);
		if (field.getFieldType() != "/Sig")
			return o.formFields;
		return field.getValue().isDictionary() ? o.signedSignatures + 1 : o.unsignedSignatures;
	}
	if (isSubtype(annot, "/Popup") && annot.getKey("/Parent").isDictionary())
		return strategyOf(annot.getKey("/Parent"), o) == Copy ? Copy : Remove;
	return o.annotations;
}

// Takes a destination naming a source page out of an annotation's copy (copying it would drag the
// source's page tree along) and says where it is to go once the annotation is in the target.
bool takeDestination(QPDF& source, QPDFObjectHandle copy, const PageCopyOptionsObject& o, PendingDestination* pending)
{
	QPDFObjectHandle holder = copy;
	pending->inAction = !copy.hasKey("/Dest");
	if (pending->inAction)
	{
		QPDFObjectHandle action = copy.getKey("/A");
		if (!action.isDictionary() || !action.getKey("/S").isNameAndEquals("/GoTo"))
			return false;
		copy.replaceKey("/A", holder = action.shallowCopy());
	}
	const char* key = pending->inAction ? "/D" : "/Dest";
	QPDFObjectHandle dest = holder.getKey(key);
	if (dest.isName() || dest.isString())
	{
		pending->name = dest.isName() ? dest.getName().substr(1) : dest.getUTF8Value();
		dest = QPDFOutlineDocumentHelper(source).resolveNamedDest(dest);
		if (dest.isDictionary())
			dest = dest.getKey("/D");
		if (o.namedDestinations == 2) // Resolve: an explicit destination replaces the name
			pending->name.clear();
		else
			holder.replaceKey(key, QPDFObjectHandle::newUnicodeString(pending->name));
	}
	if (!dest.isArray() || dest.getArrayNItems() == 0)
		return false;
	pending->target = keyOf(source, dest.getArrayItem(0));
	pending->rest = restOf(dest);
	if (pending->name.empty())
		holder.removeKey(key);
	return true;
}

QPDFObjectHandle acroFormOf(QPDF& q)
{
	QPDFObjectHandle form = q.getRoot().getKey("/AcroForm");
	if (!form.isDictionary())
		q.getRoot().replaceKey("/AcroForm", form = q.makeIndirectObject(QPDFObjectHandle::newDictionary()));
	if (!form.getKey("/Fields").isArray())
		form.replaceKey("/Fields", QPDFObjectHandle::newArray());
	return form;
}

// Adds a copied top-level field to the target's /Fields and returns the field that stands for it
// there: a field of the same name is renamed or, with NameConflictResolution.Merge, takes its kids.
QPDFObjectHandle addRootField(QPDF& target, QPDFObjectHandle field, const PageCopyOptionsObject& o)
{
	QPDFObjectHandle fields = acroFormOf(target).getKey("/Fields");
	auto named = [&](const std::string& name) {
		for (auto& f : fields.aitems())
			if (f.hasKey("/T") && textOf(f.getKey("/T")) == name)
				return f;
		return QPDFObjectHandle::newNull();
	};
	std::string name = textOf(field.getKey("/T"));
	QPDFObjectHandle existing = named(name);
	if (!existing.isNull() && o.formFieldConflictResolution == 1)
	{
		if (!existing.getKey("/Kids").isArray() || !field.getKey("/Kids").isArray())
			fail(Unsupported, "The stand-in merges form fields only when both have kids; '" + name + "' is its own widget.");
		return existing;
	}
	for (int i = 1; !existing.isNull(); ++i)
		if ((existing = named(name + "_" + std::to_string(i))).isNull())
			field.replaceKey("/T", textString(name + "_" + std::to_string(i)));
	fields.appendItem(field);
	return field;
}

QPDFObjectHandle copyField(CopyState& state, QPDF& target, QPDF& source, QPDFObjectHandle field, const PageCopyOptionsObject& o);

// Puts a copied field or widget under the copy of its source parent, or among the target's
// fields; returns the field that stands for it.
QPDFObjectHandle attachField(CopyState& state, QPDF& target, QPDF& source, QPDFObjectHandle original, QPDFObjectHandle copy,
	const PageCopyOptionsObject& o)
{
	QPDFObjectHandle parent = original.getKey("/Parent");
	if (!parent.isDictionary())
		return addRootField(target, copy, o);
	QPDFObjectHandle parentCopy = copyField(state, target, source, parent, o);
	copy.replaceKey("/Parent", parentCopy);
	parentCopy.getKey("/Kids").appendItem(copy);
	return copy;
}

// The target's copy of a source field, made once per copy; its kids come as their widgets are copied.
QPDFObjectHandle copyField(CopyState& state, QPDF& target, QPDF& source, QPDFObjectHandle field, const PageCopyOptionsObject& o)
{
	SourceKey key = keyOf(source, field);
	auto found = state.fields.find(key);
	if (found != state.fields.end())
		return found->second;
	QPDFObjectHandle stripped = field.shallowCopy();
	stripped.removeKey("/Kids");
	stripped.removeKey("/Parent");
	QPDFObjectHandle copy = copyOf(target, source, stripped);
	copy.replaceKey("/Kids", QPDFObjectHandle::newArray());
	return state.fields[key] = attachField(state, target, source, field, copy, o);
}

// The form's default resources and appearance, when the target has none.
void copyFormDefaults(QPDF& target, QPDF& source)
{
	QPDFObjectHandle from = source.getRoot().getKey("/AcroForm"), to = acroFormOf(target);
	for (const char* key : {"/DR", "/DA", "/NeedAppearances"})
		if (from.isDictionary() && from.hasKey(key) && !to.hasKey(key))
			to.replaceKey(key, from.getKey(key).isDictionary() ? copyOf(target, source, from.getKey(key))
															   : QPDFObjectHandle::parse(from.getKey(key).unparseResolved()));
}

// Draws an annotation's normal appearance into the target page as a form XObject; returns the operators.
std::string flatten(QPDF& target, QPDF& source, QPDFObjectHandle annot, QPDFObjectHandle page)
{
	QPDFAnnotationObjectHelper helper(annot);
	QPDFObjectHandle appearance = helper.getAppearanceStream("/N");
	if (!appearance.isStream())
		return "";
	QPDFObjectHandle resources = page.getKey("/Resources");
	if (!resources.isDictionary())
		page.replaceKey("/Resources", resources = QPDFObjectHandle::newDictionary());
	if (!resources.getKey("/XObject").isDictionary())
		resources.replaceKey("/XObject", QPDFObjectHandle::newDictionary());
	int suffix = 0;
	std::string name = resources.getUniqueResourceName("/Fxo", suffix);
	QPDFObjectHandle rotate = page.getKey("/Rotate");
	std::string content = helper.getPageContentForAppearance(name, rotate.isInteger() ? int(rotate.getIntValue()) : 0);
	if (!content.empty())
		resources.getKey("/XObject").replaceKey(name, copyOf(target, source, appearance));
	return content;
}

// Copies one page (its inherited attributes already pushed down) and the annotations the options keep.
QPDFObjectHandle copyPage(CopyState& state, QPDF& target, QPDF& source, QPDFObjectHandle page, const PageCopyOptionsObject& o)
{
	QPDFObjectHandle stripped = page.shallowCopy();
	for (const char* key : {"/Parent", "/Annots", "/B", "/StructParents"})
		stripped.removeKey(key);
	if (!o.copyAssociatedFiles)
		stripped.removeKey("/AF");
	QPDFObjectHandle copy = copyOf(target, source, stripped);
	state.pages[keyOf(source, page)] = copy;
	if (o.copyOutlineItems)
		state.outlinePages.insert(keyOf(source, page));
	QPDFObjectHandle annots = page.getKey("/Annots"), copies = QPDFObjectHandle::newArray();
	std::map<QPDFObjGen, QPDFObjectHandle> copied;
	std::vector<std::pair<QPDFObjectHandle, QPDFObjectHandle>> kept;
	std::string flattened;
	for (auto& annot : annots.isArray() ? annots.getArrayAsVector() : std::vector<QPDFObjectHandle>())
	{
		int strategy = strategyOf(annot, o);
		if (strategy == Flatten)
			flattened += flatten(target, source, annot, copy);
		if (strategy != Copy)
			continue;
		QPDFObjectHandle a = annot.shallowCopy();
		for (const char* key : {"/P", "/Popup", "/IRT", "/Parent", "/StructParent"})
			a.removeKey(key);
		if (!o.copyAssociatedFiles)
			a.removeKey("/AF");
		PendingDestination pending;
		bool hasDestination = takeDestination(source, a, o, &pending);
		QPDFObjectHandle c = copyOf(target, source, a);
		c.replaceKey("/P", copy);
		if (hasDestination)
		{
			pending.annot = c;
			pending.page = copy;
			state.pending.push_back(pending);
		}
		if (annot.isIndirect())
			copied[annot.getObjGen()] = c;
		kept.push_back({annot, c});
		copies.appendItem(c);
	}
	for (auto& k : kept)
	{
		for (const char* key : {"/Popup", "/IRT", "/Parent"})
			if (copied.count(k.first.getKey(key).getObjGen()) && k.first.getKey(key).isIndirect())
				k.second.replaceKey(key, copied[k.first.getKey(key).getObjGen()]);
		if (isSubtype(k.first, "/Widget"))
		{
			copyFormDefaults(target, source);
			attachField(state, target, source, k.first, k.second, o);
		}
	}
	if (copies.getArrayNItems() > 0)
		copy.replaceKey("/Annots", copies);
	if (!flattened.empty())
	{
		QPDFPageObjectHelper helper(copy);
		helper.addPageContents(QPDFObjectHandle::newStream(&target, "q\n"), true);
		helper.addPageContents(QPDFObjectHandle::newStream(&target, "\nQ\n" + flattened), false);
	}
	return copy;
}

std::vector<QPDFObjectHandle> copyPages(void* document, const DocPtr& source, const std::vector<QPDFObjectHandle>& pages, void* options)
{
	DocPtr target = writableDocOf(document);
	checkOpen(source);
	static const PageCopyOptionsObject defaults;
	const PageCopyOptionsObject& o = options ? get<PageCopyOptionsObject>(options, "options") : defaults;
	if (target == source)
		fail(IllegalArgument, "Pages are copied to another document, not to their own.");
	requireVersion(target, conformanceOf(source) & 0xFF00, "Copying these pages");
	CopyState& state = stateOf(target, source);
	state.fields.clear(); // each copy makes its own field copies
	source->q().pushInheritedAttributesToPage();
	std::vector<QPDFObjectHandle> copies;
	for (auto& page : pages)
		copies.push_back(copyPage(state, target->q(), source->q(), page, o));
	for (auto& p : state.pending) // read as the pages copied so far before the target is written
		if (p.name.empty() && state.pages.count(p.target))
			setDestination(p, state.pages[p.target]);
	return copies;
}

PageCopyOptionsObject& optionsOf(void* handle)
{
	return get<PageCopyOptionsObject>(handle, "page copy options");
}

int32_t setOption(void* handle, int32_t PageCopyOptionsObject::*field, int32_t value, int32_t last)
{
	return guard<int32_t>(0, [&]() -> int32_t {
		PageCopyOptionsObject& o = optionsOf(handle);
		if (value < (last == 1 ? 0 : 1) || value > last)
			fail(IllegalArgument, "The option's value is not valid.");
		o.*field = value;
		return 1;
	});
}
} // namespace

QPDFObjectHandle ptx::copiedPage(const DocPtr& target, QPDF& source, QPDFObjectHandle page)
{
	std::shared_ptr<CopyState> state = states[target.get()].lock();
	if (state && state->pages.count(keyOf(source, page)))
		return state->pages[keyOf(source, page)];
	return QPDFObjectHandle::newNull();
}

PTX_API void* PtxPdf_PageList_Copy(void* document, void* list, void* options)
{
	return guard<void*>(nullptr, [&]() -> void* {
		PageListObject& pages = get<PageListObject>(list, "page list");
		auto copy = new PageListObject;
		copy->fixed = copyPages(document, pages.doc, pages.pages(), options);
		copy->doc = docOf(document);
		return copy;
	});
}

PTX_API void* PtxPdf_Page_Copy(void* document, void* page, void* options)
{
	return guard<void*>(nullptr, [&]() -> void* {
		PdfObject& p = get<PdfObject>(page, "page");
		return new PdfObject(docOf(document), copyPages(document, p.doc, {p.oh}, options).front());
	});
}

PTX_API void* PtxPdf_PageCopyOptions_New()
{
	return guard<void*>(nullptr, [&]() -> void* { return new PageCopyOptionsObject; });
}

// Getters and setters; the last argument of setOption is the highest valid value (1 for booleans).
#define PTX_OPTION(Name, field, last)                                                                                        \
	PTX_API int32_t PtxPdf_PageCopyOptions_Get##Name(void* handle)                                                           \
	{                                                                                                                        \
		return guard<int32_t>(0, [&]() -> int32_t { return optionsOf(handle).field; });                                      \
	}                                                                                                                        \
	PTX_API int32_t PtxPdf_PageCopyOptions_Set##Name(void* handle, int32_t value)                                            \
	{                                                                                                                        \
		return setOption(handle, &PageCopyOptionsObject::field, value, last);                                                \
	}

PTX_OPTION(Links, links, 3)
PTX_OPTION(Annotations, annotations, 3)
PTX_OPTION(FormFields, formFields, 3)
PTX_OPTION(SignedSignatures, signedSignatures, 2)
PTX_OPTION(UnsignedSignatures, unsignedSignatures, 3)
PTX_OPTION(CopyOutlineItems, copyOutlineItems, 1)
PTX_OPTION(CopyAssociatedFiles, copyAssociatedFiles, 1)
PTX_OPTION(CopyLogicalStructure, copyLogicalStructure, 1)
PTX_OPTION(FormFieldConflictResolution, formFieldConflictResolution, 2)
PTX_OPTION(OcgConflictResolution, ocgConflictResolution, 2)
PTX_OPTION(NamedDestinations, namedDestinations, 2)
PTX_OPTION(OptimizeResources, optimizeResources, 1)
