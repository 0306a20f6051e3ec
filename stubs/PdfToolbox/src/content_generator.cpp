// Stand-in for the native PdfToolbox library: the content generator (paths, clipping, transforms,
// images, image masks, groups and text written into a page's or a group's content).
#include "content_shared.h"

#include <qpdf/Buffer.hh>
#include <qpdf/QPDFPageObjectHelper.hh>

#include <cmath>
#include <cstdio>

using namespace ptx;

namespace ptx
{
GeneratorObject& generatorOf(void* handle)
{
	GeneratorObject& g = get<GeneratorObject>(handle, "content generator");
	if (g.closed)
		fail(IllegalState, "The content generator has been closed.");
	checkOpen(g.doc);
	return g;
}

std::string num(double value)
{
	char buffer[64];
	std::snprintf(buffer, sizeof buffer, "%.4f", std::fabs(value) < 0.00005 ? 0.0 : value);
	std::string s = buffer;
	s.erase(s.find_last_not_of('0') + 1);
	if (s.back() == '.')
		s.pop_back();
	return s;
}

QPDFObjectHandle extGState(const TransparencyObject& transparency, bool stroking, bool filling)
{
	static const char* modes[] = {"Normal", "Multiply", "Screen", "Overlay", "Darken", "Lighten", "ColorDodge", "ColorBurn",
		"HardLight", "SoftLight", "Difference", "Exclusion", "Hue", "Saturation", "Color", "Luminosity"};
	QPDFObjectHandle gs = QPDFObjectHandle::newDictionary();
	gs.replaceKey("/Type", QPDFObjectHandle::newName("/ExtGState"));
	if (stroking)
		gs.replaceKey("/CA", QPDFObjectHandle::newReal(transparency.alpha, 4, true));
	if (filling)
		gs.replaceKey("/ca", QPDFObjectHandle::newReal(transparency.alpha, 4, true));
	int mode = transparency.blendMode >= 1 && transparency.blendMode <= 16 ? transparency.blendMode : 1;
	gs.replaceKey("/BM", QPDFObjectHandle::newName(std::string("/") + modes[mode - 1]));
	return gs;
}

std::string paintOperators(ContentGeneratorObject& generator, const Paint& paint, bool stroking)
{
	checkSameDocument(generator.doc, paint.doc, "paint");
	std::string ops;
	if (paint.hasTransparency)
		ops += "/" + addResource(generator, "/ExtGState", extGState(paint.transparency, stroking, !stroking)) + " gs\n";
	for (double c : paint.color)
		ops += num(c) + " ";
	switch (colorSpaceType(paint.colorSpace))
	{
	case 1:
		return ops + (stroking ? "G\n" : "g\n");
	case 2:
		return ops + (stroking ? "RG\n" : "rg\n");
	case 3:
		return ops + (stroking ? "K\n" : "k\n");
	}
	std::string name = "/" + addResource(generator, "/ColorSpace", paint.colorSpace);
	return name + (stroking ? " CS\n" : " cs\n") + ops + (stroking ? "SCN\n" : "scn\n");
}
} // namespace ptx

namespace
{
std::string pathOperators(void* path)
{
	std::string ops;
	for (const Subpath& s : get<PathObject>(path, "path").data->subpaths)
	{
		for (size_t i = 0; i < s.points.size(); ++i)
			ops += num(s.points[i].x) + " " + num(s.points[i].y) + (i == 0 ? " m\n" : " l\n");
		if (s.closed)
			ops += "h\n";
	}
	if (ops.empty())
		fail(IllegalArgument, "The path is empty.");
	return ops;
}

// A matrix that maps the unit square (images) or a box onto the target rectangle.
std::string placement(const Rectangle& box, const Rectangle& target)
{
	double sx = (target.right - target.left) / (box.right - box.left), sy = (target.top - target.bottom) / (box.top - box.bottom);
	return num(sx) + " 0 0 " + num(sy) + " " + num(target.left - box.left * sx) + " " + num(target.bottom - box.bottom * sy) + " cm\n";
}

// An XObject of the generator's document with the given /Subtype (and /ImageMask flag for images).
QPDFObjectHandle xObjectOf(GeneratorObject& g, void* handle, const char* what, const char* subtype, bool mask)
{
	PdfObject& o = get<PdfObject>(handle, what);
	checkSameDocument(g.doc, o.doc, what);
	QPDFObjectHandle dict = o.oh.isStream() ? o.oh.getDict() : QPDFObjectHandle::newNull();
	if (!dict.isDictionary() || !dict.getKey("/Subtype").isNameAndEquals(subtype) ||
		(dict.getKey("/ImageMask").isBool() && dict.getKey("/ImageMask").getBoolValue()) != mask)
		fail(IllegalArgument, std::string("The ") + what + " is not of the expected type.");
	return o.oh;
}

int32_t write(void* handle, const std::function<std::string(GeneratorObject&)>& body)
{
	return guard<int32_t>(0, [&]() -> int32_t {
		GeneratorObject& g = generatorOf(handle);
		g.operators += body(g);
		return 1;
	});
}
} // namespace

PTX_API void* PtxPdfContent_ContentGenerator_New(void* content, int32_t prepend)
{
	return guard<void*>(nullptr, [&]() -> void* {
		ContentObject& c = get<ContentObject>(content, "content");
		checkOpen(c.doc);
		if (c.isPage())
			c.doc->q().pushInheritedAttributesToPage();
		auto g = new GeneratorObject;
		g->doc = c.doc;
		g->owner = c.owner;
		g->prepend = prepend;
		return g;
	});
}

// Writes the operators into the owner: a page gets a new content stream, a group new stream data.
// The page's or group's own content keeps its graphics state: what comes after it sees it wrapped in q ... Q.
PTX_API int32_t PtxPdfContent_ContentGenerator_Close(void* handle)
{
	if (!handle)
		return 1;
	return guard<int32_t>(0, [&]() -> int32_t {
		std::unique_ptr<GeneratorObject> g(&get<GeneratorObject>(handle, "content generator"));
		if (g->closed)
			return 1;
		g->closed = true;
		checkOpen(g->doc);
		std::string ops = g->operators;
		for (int i = 0; i < g->depth; ++i)
			ops += "Q\n";
		if (ops.empty())
			return 1;
		QPDF& q = g->doc->q();
		if (g->owner.isStream())
		{
			auto buffer = g->owner.getStreamData(qpdf_dl_generalized);
			std::string own(reinterpret_cast<const char*>(buffer->getBuffer()), buffer->getSize());
			std::string data = own.empty() ? ops : g->prepend ? "q\n" + ops + "Q\n" + own : "q\n" + own + "\nQ\n" + ops;
			g->owner.replaceStreamData(data, QPDFObjectHandle::newNull(), QPDFObjectHandle::newNull());
			return 1;
		}
		QPDFPageObjectHelper page(g->owner);
		bool hasContent = !page.getPageContents().empty();
		if (g->prepend)
			page.addPageContents(QPDFObjectHandle::newStream(&q, hasContent ? "q\n" + ops + "Q\n" : ops), true);
		else
		{
			if (hasContent)
				page.addPageContents(QPDFObjectHandle::newStream(&q, "q\n"), true);
			page.addPageContents(QPDFObjectHandle::newStream(&q, hasContent ? "\nQ\n" + ops : ops), false);
		}
		return 1;
	});
}

PTX_API int32_t PtxPdfContent_ContentGenerator_Save(void* handle)
{
	return write(handle, [&](GeneratorObject& g) {
		++g.depth;
		return std::string("q\n");
	});
}

PTX_API int32_t PtxPdfContent_ContentGenerator_Restore(void* handle)
{
	return write(handle, [&](GeneratorObject& g) {
		if (g.depth == 0)
			fail(IllegalState, "Restore has no matching Save.");
		--g.depth;
		return std::string("Q\n");
	});
}

PTX_API int32_t PtxPdfContent_ContentGenerator_Transform(void* handle, const AffineTransform* t)
{
	return write(handle, [&](GeneratorObject&) {
		return num(t->a) + " " + num(t->b) + " " + num(t->c) + " " + num(t->d) + " " + num(t->e) + " " + num(t->f) + " cm\n";
	});
}

PTX_API int32_t PtxPdfContent_ContentGenerator_PaintPath(void* handle, void* path, void* fill, void* stroke)
{
	return write(handle, [&](GeneratorObject& g) {
		std::string ops = "q\n", path_ops = pathOperators(path);
		if (fill)
			ops += paintOperators(g, get<FillObject>(fill, "fill").paint, false);
		if (stroke)
		{
			StrokeObject& s = get<StrokeObject>(stroke, "stroke");
			ops += paintOperators(g, s.paint, true) + num(s.lineWidth) + " w\n";
		}
		bool evenOdd = fill && get<FillObject>(fill).insideRule == 2;
		const char* op = fill && stroke ? (evenOdd ? "B*" : "B") : fill ? (evenOdd ? "f*" : "f") : stroke ? "S" : "n";
		return ops + path_ops + op + "\nQ\n";
	});
}

PTX_API int32_t PtxPdfContent_ContentGenerator_ClipWithPath(void* handle, void* path, int32_t insideRule)
{
	return write(handle, [&](GeneratorObject&) {
		if (insideRule != 1 && insideRule != 2)
			fail(IllegalArgument, "The inside rule is not valid.");
		return pathOperators(path) + (insideRule == 2 ? "W* n\n" : "W n\n");
	});
}

PTX_API int32_t PtxPdfContent_ContentGenerator_PaintImage(void* handle, void* image, const Rectangle* target)
{
	return write(handle, [&](GeneratorObject& g) {
		QPDFObjectHandle x = xObjectOf(g, image, "image", "/Image", false);
		return "q\n" + placement(Rectangle{0, 0, 1, 1}, *target) + "/" + addResource(g, "/XObject", x) + " Do\nQ\n";
	});
}

PTX_API int32_t PtxPdfContent_ContentGenerator_PaintImageMask(void* handle, void* mask, const Rectangle* target, void* paint)
{
	return write(handle, [&](GeneratorObject& g) {
		QPDFObjectHandle x = xObjectOf(g, mask, "image mask", "/Image", true);
		std::string colour = paintOperators(g, get<PaintObject>(paint, "paint").paint, false);
		return "q\n" + colour + placement(Rectangle{0, 0, 1, 1}, *target) + "/" + addResource(g, "/XObject", x) + " Do\nQ\n";
	});
}

PTX_API int32_t PtxPdfContent_ContentGenerator_PaintGroup(void* handle, void* group, const Rectangle* target, void* transparency)
{
	return write(handle, [&](GeneratorObject& g) {
		QPDFObjectHandle x = xObjectOf(g, group, "group", "/Form", false);
		if (x.isSameObjectAs(g.owner))
			fail(IllegalArgument, "A group cannot be painted into its own content.");
		std::string ops = "q\n";
		if (transparency)
			ops += "/" + addResource(g, "/ExtGState", extGState(get<TransparencyObject>(transparency, "transparency"), true, true)) + " gs\n";
		if (target)
			ops += placement(formBox(x), *target);
		return ops + "/" + addResource(g, "/XObject", x) + " Do\nQ\n";
	});
}

PTX_API int32_t PtxPdfContent_ContentGenerator_PaintText(void* handle, void* text)
{
	return write(handle, [&](GeneratorObject& g) { return "q\n" + textOperators(g, *get<TextObject>(text, "text").data, false) + "Q\n"; });
}

PTX_API int32_t PtxPdfContent_ContentGenerator_ClipWithText(void* handle, void* text)
{
	return write(handle, [&](GeneratorObject& g) { return textOperators(g, *get<TextObject>(text, "text").data, true) + "0 Tr\n"; });
}
