// Stand-in for the native PdfToolbox library: colour spaces, paints, transparency, fills, strokes and paths.
#include "ptx.h"

using namespace ptx;

namespace ptx
{
bool ColorSpaceObject::equals(const Object* other) const
{
	auto o = dynamic_cast<const ColorSpaceObject*>(other);
	if (!o || o->doc != doc)
		return false;
	if (cs.isName() && o->cs.isName())
		return cs.getName() == o->cs.getName();
	return cs.isSameObjectAs(o->cs);
}

size_t ColorSpaceObject::hash() const
{
	return std::hash<const void*>()(doc.get()) ^ (cs.isName() ? std::hash<std::string>()(cs.getName()) : size_t(cs.getObjectID()));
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

PathGeneratorObject& generatorOf(void* handle)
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
		generatorOf(handle).data->subpaths.push_back(Subpath{{*target}, false});
		return 1;
	});
}

PTX_API int32_t PtxPdfContent_PathGenerator_LineTo(void* handle, const Point* target)
{
	return guard<int32_t>(0, [&]() -> int32_t {
		auto& subpaths = generatorOf(handle).data->subpaths;
		if (subpaths.empty() || subpaths.back().closed)
			fail(IllegalState, "LineTo needs a current point: call MoveTo first.");
		subpaths.back().points.push_back(*target);
		return 1;
	});
}

PTX_API int32_t PtxPdfContent_PathGenerator_CloseSubpath(void* handle)
{
	return guard<int32_t>(0, [&]() -> int32_t {
		auto& subpaths = generatorOf(handle).data->subpaths;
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
