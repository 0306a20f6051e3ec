// Stand-in for the native PdfToolbox library: colour spaces (process, ICC-based, copies, the output intent),
// paints, transparency, fills, strokes and paths.
#include "content_shared.h"

#include <cctype>

using namespace ptx;

namespace ptx
{
bool ColorSpaceObject::equals(const Object* other) const
{
	auto o = dynamic_cast<const ColorSpaceObject*>(other);
	return o && o->doc == doc && o->cs.unparseResolved() == cs.unparseResolved();
}

// Two colour spaces are the same when they are written the same (names, or arrays naming the same objects).
size_t ColorSpaceObject::hash() const
{
	return std::hash<const void*>()(doc.get()) ^ std::hash<std::string>()(cs.unparseResolved());
}

int colorSpaceComponents(QPDFObjectHandle cs)
{
	switch (colorSpaceType(cs))
	{
	case 1:
	case 4:
	case 8:
	case 9:
		return 1;
	case 2:
	case 5:
	case 6:
		return 3;
	case 3:
		return 4;
	case 7:
		return cs.getArrayItem(1).getDict().getKey("/N").isInteger() ? int(cs.getArrayItem(1).getDict().getKey("/N").getIntValue()) : 0;
	case 10:
		return cs.getArrayItem(1).isArray() ? cs.getArrayItem(1).getArrayNItems() : 0;
	}
	return 0;
}

int colorSpaceType(QPDFObjectHandle cs)
{
	std::string name = cs.isName() ? cs.getName() : cs.isArray() && cs.getArrayNItems() > 0 && cs.getArrayItem(0).isName() ? cs.getArrayItem(0).getName() : "";
	static const char* names[] = {"", "/DeviceGray", "/DeviceRGB", "/DeviceCMYK", "/CalGray", "/CalRGB", "/Lab", "/ICCBased", "/Indexed", "/Separation", "/DeviceN"};
	static const char* abbreviations[] = {"", "/G", "/RGB", "/CMYK", "", "", "", "", "/I", "", ""};
	for (int i = 1; i <= 10; ++i)
		if (name == names[i] || (abbreviations[i][0] && name == abbreviations[i]))
			return i;
	return 0;
}

QPDFObjectHandle deviceColorSpace(size_t components)
{
	return QPDFObjectHandle::newName(components == 1 ? "/DeviceGray" : components == 4 ? "/DeviceCMYK" : "/DeviceRGB");
}

void* newPaintFromArray(const DocPtr& doc, QPDFObjectHandle array)
{
	if (!array.isArray() || array.getArrayNItems() == 0)
		return nullptr;
	auto p = new PaintObject;
	p->paint.doc = doc;
	for (auto& item : array.aitems())
		p->paint.color.push_back(item.isNumber() ? item.getNumericValue() : 0);
	p->paint.colorSpace = deviceColorSpace(p->paint.color.size());
	return p;
}

QPDFObjectHandle colorArray(const Paint& paint)
{
	QPDFObjectHandle a = QPDFObjectHandle::newArray();
	for (double c : paint.color)
		a.appendItem(QPDFObjectHandle::newReal(c, 4, true));
	return a;
}

bool PathObject::equals(const Object* other) const
{
	auto o = dynamic_cast<const PathObject*>(other);
	return o && o->data == data;
}

size_t PathObject::hash() const
{
	return std::hash<const void*>()(data.get());
}
} // namespace ptx

namespace
{
Paint paintOf(void* handle)
{
	Paint p = get<PaintObject>(handle, "paint").paint;
	checkOpen(p.doc);
	return p;
}

void* newPaint(const Paint& paint)
{
	auto p = new PaintObject;
	p->paint = paint;
	return p;
}

struct PathIteratorObject : Object
{
	std::shared_ptr<PathData> data;
	long index = -1;
};

struct SubpathObject : Object
{
	std::shared_ptr<PathData> data;
	size_t index;
	bool equals(const Object* other) const override
	{
		auto o = dynamic_cast<const SubpathObject*>(other);
		return o && o->data == data && o->index == index;
	}
	size_t hash() const override { return std::hash<const void*>()(data.get()) ^ index; }
};

struct PathGeneratorObject : Object
{
	std::shared_ptr<PathData> data;
};

PathGeneratorObject& pathGeneratorOf(void* handle)
{
	PathGeneratorObject& g = get<PathGeneratorObject>(handle, "path generator");
	if (!g.data)
		fail(IllegalState, "The path generator has been closed.");
	return g;
}
} // namespace

// ---- ColorSpace

PTX_API void* PtxPdfContent_ColorSpace_CreateProcessColorSpace(void* document, int32_t type)
{
	return guard<void*>(nullptr, [&]() -> void* {
		DocPtr doc = docOf(document);
		if (type < 1 || type > 3)
			fail(IllegalArgument, "The process colour space type is not valid.");
		return new ColorSpaceObject(doc, deviceColorSpace(type == 1 ? 1 : type == 2 ? 3 : 4));
	});
}

PTX_API int32_t PtxPdfContent_ColorSpace_GetComponentCount(void* handle)
{
	return guard<int32_t>(0, [&]() -> int32_t { return colorSpaceComponents(get<ColorSpaceObject>(handle).cs); });
}

PTX_API int32_t PtxPdfContent_ColorSpace_GetType(void* handle)
{
	return guard<int32_t>(-1, [&]() -> int32_t { return colorSpaceType(get<ColorSpaceObject>(handle).cs); });
}

PTX_API void* PtxPdfContent_ColorSpace_Copy(void* document, void* colorSpace)
{
	return guard<void*>(nullptr, [&]() -> void* {
		DocPtr doc = docOf(document);
		ColorSpaceObject& cs = get<ColorSpaceObject>(colorSpace, "colour space");
		checkOpen(cs.doc);
		return new ColorSpaceObject(doc, copyForeign(doc, cs.doc, cs.cs));
	});
}

// ---- IccBasedColorSpace and the document's output intent

namespace
{
ColorSpaceObject& iccOf(void* handle)
{
	ColorSpaceObject& cs = get<ColorSpaceObject>(handle, "colour space");
	checkOpen(cs.doc);
	if (colorSpaceType(cs.cs) != 7)
		fail(IllegalArgument, "The colour space is not ICC-based.");
	return cs;
}

QPDFObjectHandle iccColorSpace(QPDFObjectHandle profile)
{
	QPDFObjectHandle cs = QPDFObjectHandle::newArray();
	cs.appendItem(QPDFObjectHandle::newName("/ICCBased"));
	cs.appendItem(profile);
	return cs;
}
} // namespace

// The number of components comes from the profile header's colour space signature.
PTX_API void* PtxPdfContent_IccBasedColorSpace_Create(void* document, const StreamDescriptor* profile)
{
	return guard<void*>(nullptr, [&]() -> void* {
		DocPtr doc = docOf(document);
		std::string data = readAll(profile);
		if (data.size() < 128 || data.compare(36, 4, "acsp") != 0)
			fail(IllegalArgument, "The stream is not an ICC profile.");
		std::string space = data.substr(16, 4);
		int n = space == "GRAY" ? 1 : space == "RGB " || space == "Lab " || space == "XYZ " ? 3 : space == "CMYK" ? 4 : 0;
		if (space.compare(1, 3, "CLR") == 0 && std::isxdigit(static_cast<unsigned char>(space[0])))
			n = std::stoi(space.substr(0, 1), nullptr, 16);
		if (n < 1)
			fail(IllegalArgument, "The ICC profile's colour space '" + space + "' is not supported.");
		QPDFObjectHandle stream = QPDFObjectHandle::newStream(&doc->q(), data);
		stream.getDict().replaceKey("/N", QPDFObjectHandle::newInteger(n));
		if (n == 1 || n == 4 || space == "RGB ")
			stream.getDict().replaceKey("/Alternate", deviceColorSpace(size_t(n)));
		return new ColorSpaceObject(doc, iccColorSpace(stream));
	});
}

PTX_API void* PtxPdfContent_IccBasedColorSpace_Copy(void* document, void* colorSpace)
{
	return guard<void*>(nullptr, [&]() -> void* {
		DocPtr doc = docOf(document);
		ColorSpaceObject& cs = iccOf(colorSpace);
		return new ColorSpaceObject(doc, copyForeign(doc, cs.doc, cs.cs));
	});
}

PTX_API void* PtxPdf_Document_GetOutputIntent(void* document)
{
	return guard<void*>(nullptr, [&]() -> void* {
		DocPtr doc = docOf(document);
		QPDFObjectHandle intents = doc->q().getRoot().getKey("/OutputIntents");
		for (auto& intent : intents.isArray() ? intents.getArrayAsVector() : std::vector<QPDFObjectHandle>())
			if (intent.isDictionary() && intent.getKey("/DestOutputProfile").isStream())
				return new ColorSpaceObject(doc, iccColorSpace(intent.getKey("/DestOutputProfile")));
		return nullptr;
	});
}

PTX_API int32_t PtxPdf_Document_SetOutputIntent(void* document, void* colorSpace)
{
	return guard<int32_t>(0, [&]() -> int32_t {
		DocPtr doc = docOf(document);
		QPDFObjectHandle root = doc->q().getRoot();
		if (!colorSpace)
		{
			root.removeKey("/OutputIntents");
			return 1;
		}
		ColorSpaceObject& cs = iccOf(colorSpace);
		checkSameDocument(doc, cs.doc, "output intent");
		QPDFObjectHandle intent = QPDFObjectHandle::newDictionary();
		intent.replaceKey("/Type", QPDFObjectHandle::newName("/OutputIntent"));
		intent.replaceKey("/S", QPDFObjectHandle::newName("/GTS_PDFA1"));
		intent.replaceKey("/OutputConditionIdentifier", QPDFObjectHandle::newString("Custom"));
		intent.replaceKey("/DestOutputProfile", cs.cs.getArrayItem(1));
		QPDFObjectHandle intents = QPDFObjectHandle::newArray();
		intents.appendItem(doc->q().makeIndirectObject(intent));
		root.replaceKey("/OutputIntents", intents);
		return 1;
	});
}

// ---- Paint

PTX_API void* PtxPdfContent_Paint_Create(void* document, void* colorSpace, const double* color, size_t colorSize, void* transparency)
{
	return guard<void*>(nullptr, [&]() -> void* {
		DocPtr doc = docOf(document);
		ColorSpaceObject& cs = get<ColorSpaceObject>(colorSpace, "colour space");
		checkSameDocument(doc, cs.doc, "colour space");
		if (!color && colorSize)
			fail(IllegalArgument, "The colour must not be null.");
		if (int(colorSize) != colorSpaceComponents(cs.cs))
			fail(IllegalArgument, "The colour has " + std::to_string(colorSize) + " components; the colour space needs " +
				std::to_string(colorSpaceComponents(cs.cs)) + ".");
		Paint p;
		p.doc = doc;
		p.colorSpace = cs.cs;
		p.color.assign(color, color + colorSize);
		if (transparency)
		{
			p.hasTransparency = true;
			p.transparency = get<TransparencyObject>(transparency, "transparency");
		}
		return newPaint(p);
	});
}

PTX_API void* PtxPdfContent_Paint_GetColorSpace(void* handle)
{
	return guard<void*>(nullptr, [&]() -> void* {
		Paint p = paintOf(handle);
		return new ColorSpaceObject(p.doc, p.colorSpace);
	});
}

PTX_API size_t PtxPdfContent_Paint_GetColor(void* handle, double* color, size_t size)
{
	return guard<size_t>(SIZE_MAX, [&]() -> size_t {
		Paint p = paintOf(handle);
		for (size_t i = 0; color && i < size && i < p.color.size(); ++i)
			color[i] = p.color[i];
		return p.color.size();
	});
}

PTX_API void* PtxPdfContent_Paint_GetTransparency(void* handle)
{
	return guard<void*>(nullptr, [&]() -> void* {
		Paint p = paintOf(handle);
		return p.hasTransparency ? new TransparencyObject(p.transparency) : nullptr;
	});
}

// ---- Transparency

PTX_API void* PtxPdfContent_Transparency_New(double alpha)
{
	return guard<void*>(nullptr, [&]() -> void* {
		if (!(alpha >= 0 && alpha <= 1))
			fail(IllegalArgument, "The alpha value must be between 0 and 1.");
		auto t = new TransparencyObject;
		t->alpha = alpha;
		return t;
	});
}

PTX_API double PtxPdfContent_Transparency_GetAlpha(void* handle)
{
	return guard<double>(-1, [&]() -> double { return get<TransparencyObject>(handle).alpha; });
}

PTX_API int32_t PtxPdfContent_Transparency_SetAlpha(void* handle, double alpha)
{
	return guard<int32_t>(0, [&]() -> int32_t {
		if (!(alpha >= 0 && alpha <= 1))
			fail(IllegalArgument, "The alpha value must be between 0 and 1.");
		get<TransparencyObject>(handle).alpha = alpha;
		return 1;
	});
}

PTX_API int32_t PtxPdfContent_Transparency_GetBlendMode(void* handle)
{
	return guard<int32_t>(0, [&]() -> int32_t { return get<TransparencyObject>(handle).blendMode; });
}

PTX_API int32_t PtxPdfContent_Transparency_SetBlendMode(void* handle, int32_t blendMode)
{
	return guard<int32_t>(0, [&]() -> int32_t {
		if (blendMode < 1 || blendMode > 16)
			fail(IllegalArgument, "The blend mode is not valid.");
		get<TransparencyObject>(handle).blendMode = blendMode;
		return 1;
	});
}

// ---- Fill and Stroke

PTX_API void* PtxPdfContent_Fill_New(void* paint)
{
	return guard<void*>(nullptr, [&]() -> void* {
		auto f = new FillObject;
		f->paint = paintOf(paint);
		return f;
	});
}

PTX_API void* PtxPdfContent_Fill_GetPaint(void* handle)
{
	return guard<void*>(nullptr, [&]() -> void* { return newPaint(get<FillObject>(handle).paint); });
}

PTX_API int32_t PtxPdfContent_Fill_SetPaint(void* handle, void* paint)
{
	return guard<int32_t>(0, [&]() -> int32_t {
		get<FillObject>(handle).paint = paintOf(paint);
		return 1;
	});
}

PTX_API int32_t PtxPdfContent_Fill_GetInsideRule(void* handle)
{
	return guard<int32_t>(0, [&]() -> int32_t { return get<FillObject>(handle).insideRule; });
}

PTX_API int32_t PtxPdfContent_Fill_SetInsideRule(void* handle, int32_t insideRule)
{
	return guard<int32_t>(0, [&]() -> int32_t {
		if (insideRule != 1 && insideRule != 2)
			fail(IllegalArgument, "The inside rule is not valid.");
		get<FillObject>(handle).insideRule = insideRule;
		return 1;
	});
}

PTX_API void* PtxPdfContent_Stroke_New(void* paint, double lineWidth)
{
	return guard<void*>(nullptr, [&]() -> void* {
		if (!(lineWidth >= 0))
			fail(IllegalArgument, "The line width must not be negative.");
		auto s = new StrokeObject;
		s->paint = paintOf(paint);
		s->lineWidth = lineWidth;
		return s;
	});
}

// ---- Path, its subpaths and PathGenerator

PTX_API void* PtxPdfContent_Path_New()
{
	return guard<void*>(nullptr, [&]() -> void* { return new PathObject; });
}

PTX_API void* PtxPdfContent_Path_GetIterator(void* handle)
{
	return guard<void*>(nullptr, [&]() -> void* {
		auto it = new PathIteratorObject;
		it->data = get<PathObject>(handle, "path").data;
		return it;
	});
}

PTX_API int32_t PtxPdfContent_PathIterator_MoveNext(void* handle)
{
	return guard<int32_t>(0, [&]() -> int32_t {
		PathIteratorObject& it = get<PathIteratorObject>(handle, "iterator");
		if (it.index + 1 >= long(it.data->subpaths.size()))
			return 0;
		++it.index;
		return 1;
	});
}

PTX_API void* PtxPdfContent_PathIterator_GetValue(void* handle)
{
	return guard<void*>(nullptr, [&]() -> void* {
		PathIteratorObject& it = get<PathIteratorObject>(handle, "iterator");
		if (it.index < 0 || it.index >= long(it.data->subpaths.size()))
			fail(IllegalState, "The iterator is not on a subpath.");
		auto s = new SubpathObject;
		s->data = it.data;
		s->index = size_t(it.index);
		return s;
	});
}

PTX_API void* PtxPdfContent_PathGenerator_New(void* path)
{
	return guard<void*>(nullptr, [&]() -> void* {
		auto g = new PathGeneratorObject;
		g->data = get<PathObject>(path, "path").data;
		return g;
	});
}

PTX_API int32_t PtxPdfContent_PathGenerator_MoveTo(void* handle, const Point* target)
{
	return guard<int32_t>(0, [&]() -> int32_t {
		pathGeneratorOf(handle).data->subpaths.push_back(Subpath{{*target}, false});
		return 1;
	});
}

PTX_API int32_t PtxPdfContent_PathGenerator_LineTo(void* handle, const Point* target)
{
	return guard<int32_t>(0, [&]() -> int32_t {
		auto& subpaths = pathGeneratorOf(handle).data->subpaths;
		if (subpaths.empty() || subpaths.back().closed)
			fail(IllegalState, "LineTo needs a current point: call MoveTo first.");
		subpaths.back().points.push_back(*target);
		return 1;
	});
}

PTX_API int32_t PtxPdfContent_PathGenerator_CloseSubpath(void* handle)
{
	return guard<int32_t>(0, [&]() -> int32_t {
		auto& subpaths = pathGeneratorOf(handle).data->subpaths;
		if (subpaths.empty() || subpaths.back().closed)
			fail(IllegalState, "There is no open subpath to close.");
		subpaths.back().closed = true;
		return 1;
	});
}

PTX_API int32_t PtxPdfContent_PathGenerator_Close(void* handle)
{
	if (!handle)
		return 1;
	return guard<int32_t>(0, [&]() -> int32_t {
		delete &get<PathGeneratorObject>(handle, "path generator");
		return 1;
	});
}
