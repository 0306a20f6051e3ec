// Stand-in for the native PdfToolbox library: creating annotations (lines, ink, polylines, polygons,
// rectangles, ellipses, free text, file attachments, highlights, squigglies and custom stamps), each with
// a normal appearance stream (/AP /N) drawn from its geometry so that viewers show it.
#include "ptx.h"

#include <qpdf/QUtil.hh>

#include <algorithm>
#include <cmath>

using namespace ptx;

namespace
{
std::string num(double v)
{
	return QUtil::double_to_string(v, 4);
}

std::string point(const Point& p)
{
	return num(p.x) + " " + num(p.y);
}

// A paint of this document usable as an annotation colour (/C, /IC hold gray, RGB or CMYK numbers).
const Paint& annotationPaint(const DocPtr& doc, const Paint& paint, const char* what)
{
	checkSameDocument(doc, paint.doc, what);
	int type = colorSpaceType(paint.colorSpace);
	if (type < 1 || type > 3)
		fail(IllegalArgument, std::string("The ") + what + " of an annotation must be in DeviceGray, DeviceRGB or DeviceCMYK.");
	return paint;
}

const Paint& paintOf(const DocPtr& doc, void* handle, const char* what)
{
	return annotationPaint(doc, get<PaintObject>(handle, what).paint, what);
}

const StrokeObject* strokeOf(const DocPtr& doc, void* handle)
{
	if (!handle)
		return nullptr;
	StrokeObject& s = get<StrokeObject>(handle, "stroke");
	annotationPaint(doc, s.paint, "stroke paint");
	return &s;
}

// The colour operator for a paint: G/RG/K for stroking, g/rg/k for filling.
std::string colorOperator(const Paint& paint, bool stroking)
{
	std::string ops;
	for (double c : paint.color)
		ops += num(c) + " ";
	std::string name = paint.color.size() == 1 ? "g" : paint.color.size() == 4 ? "k" : "rg";
	if (stroking)
		std::transform(name.begin(), name.end(), name.begin(), ::toupper);
	return ops + name + "\n";
}

Rectangle bounds(const std::vector<Point>& points, double margin)
{
	Rectangle r{points[0].x, points[0].y, points[0].x, points[0].y};
	for (auto& p : points)
		r = Rectangle{std::min(r.left, p.x), std::min(r.bottom, p.y), std::max(r.right, p.x), std::max(r.top, p.y)};
	return Rectangle{r.left - margin, r.bottom - margin, r.right + margin, r.top + margin};
}

Rectangle checkedBox(const Rectangle* box)
{
	if (!box || !(box->right > box->left) || !(box->top > box->bottom))
		fail(IllegalArgument, "The bounding box must have a positive width and height.");
	return *box;
}

// A new annotation of the given subtype and the appearance stream being drawn for it.
struct Builder
{
	DocPtr doc;
	QPDFObjectHandle annot = QPDFObjectHandle::newDictionary();
	QPDFObjectHandle resources = QPDFObjectHandle::newDictionary();
	std::string ops;

	Builder(DocPtr d, const char* subtype, const Rectangle& rect) : doc(std::move(d))
	{
		annot.replaceKey("/Type", QPDFObjectHandle::newName("/Annot"));
		annot.replaceKey("/Subtype", QPDFObjectHandle::newName(subtype));
		annot.replaceKey("/Rect", rectangleArray(rect));
		annot.replaceKey("/F", QPDFObjectHandle::newInteger(4)); // Print
		annot.replaceKey("/M", QPDFObjectHandle::newString(nowPdfDate()));
		annot.replaceKey("/CreationDate", QPDFObjectHandle::newString(nowPdfDate()));
	}

	// An ExtGState for the appearance (opacity, blend mode), also kept as the annotation's /CA.
	void graphicsState(const Paint& paint, const char* blendMode = nullptr)
	{
		if (!paint.hasTransparency && !blendMode)
			return;
		QPDFObjectHandle gs = QPDFObjectHandle::newDictionary();
		if (paint.hasTransparency)
		{
			gs.replaceKey("/CA", QPDFObjectHandle::newReal(paint.transparency.alpha, 4, true));
			gs.replaceKey("/ca", QPDFObjectHandle::newReal(paint.transparency.alpha, 4, true));
			annot.replaceKey("/CA", QPDFObjectHandle::newReal(paint.transparency.alpha, 4, true));
		}
		if (blendMode)
			gs.replaceKey("/BM", QPDFObjectHandle::newName(blendMode));
		QPDFObjectHandle states = QPDFObjectHandle::newDictionary();
		states.replaceKey("/GS1", gs);
		resources.replaceKey("/ExtGState", states);
		ops += "/GS1 gs\n";
	}

	void color(const char* key, const Paint& paint)
	{
		annot.replaceKey(key, colorArray(paint));
	}

	// /C and /BS of a stroked annotation, and the stroking state of its appearance.
	void stroke(const StrokeObject& s)
	{
		color("/C", s.paint);
		annot.replaceKey("/BS", QPDFObjectHandle::parse("<< /Type /Border /S /S /W " + num(s.lineWidth) + " >>"));
		ops += colorOperator(s.paint, true) + num(s.lineWidth) + " w 1 J 1 j\n";
	}

	// Stroke and fill of a closed shape: at least one of them; the stroke's width insets the shape.
	double strokeAndFill(const StrokeObject* s, void* fillHandle)
	{
		if (!s && !fillHandle)
			fail(IllegalArgument, "The annotation needs a stroke or a fill.");
		if (s)
			stroke(*s);
		else
			annot.replaceKey("/BS", QPDFObjectHandle::parse("<< /Type /Border /W 0 >>"));
		if (fillHandle)
		{
			const Paint& fill = paintOf(doc, fillHandle, "fill");
			color("/IC", fill);
			ops += colorOperator(fill, false);
		}
		graphicsState(s ? s->paint : get<PaintObject>(fillHandle).paint);
		return s ? s->lineWidth / 2 : 0;
	}

	static std::string paintOperator(const StrokeObject* s, void* fill)
	{
		return s && fill ? "B\n" : s ? "S\n" : "f\n";
	}

	// Makes the annotation an indirect object with its appearance: a form XObject over bbox
	// (the annotation's rectangle unless given) drawing ops.
	void* finish(const Rectangle* bbox = nullptr)
	{
		QPDF& q = doc->q();
		QPDFObjectHandle form = QPDFObjectHandle::newStream(&q, ops);
		QPDFObjectHandle dict = form.getDict();
		dict.replaceKey("/Type", QPDFObjectHandle::newName("/XObject"));
		dict.replaceKey("/Subtype", QPDFObjectHandle::newName("/Form"));
		dict.replaceKey("/BBox", bbox ? rectangleArray(*bbox) : annot.getKey("/Rect"));
		dict.replaceKey("/Resources", resources);
		QPDFObjectHandle ap = QPDFObjectHandle::newDictionary();
		ap.replaceKey("/N", form);
		annot.replaceKey("/AP", ap);
		return new PdfObject(doc, q.makeIndirectObject(annot));
	}
};

std::vector<Subpath> subpathsOf(void* handle)
{
	const PathData& path = *get<PathObject>(handle, "path").data;
	std::vector<Subpath> out;
	for (auto& s : path.subpaths)
		if (!s.points.empty())
			out.push_back(s);
	if (out.empty())
		fail(IllegalArgument, "The path is empty.");
	return out;
}

// The vertices of a polyline or polygon: a path of one subpath with at least minimum points.
std::vector<Point> verticesOf(void* handle, size_t minimum)
{
	std::vector<Subpath> subpaths = subpathsOf(handle);
	if (subpaths.size() != 1 || subpaths[0].points.size() < minimum)
		fail(IllegalArgument, "The path must be one subpath of at least " + std::to_string(minimum) + " points.");
	return subpaths[0].points;
}

QPDFObjectHandle numbers(const std::vector<Point>& points)
{
	QPDFObjectHandle a = QPDFObjectHandle::newArray();
	for (auto& p : points)
	{
		a.appendItem(QPDFObjectHandle::newReal(p.x, 4, true));
		a.appendItem(QPDFObjectHandle::newReal(p.y, 4, true));
	}
	return a;
}

std::string polyline(const std::vector<Point>& points)
{
	std::string ops = point(points[0]) + " m\n";
	for (size_t i = 1; i < points.size(); ++i)
		ops += point(points[i]) + " l\n";
	return ops;
}

void* createPoly(void* document, void* path, void* strokeHandle, void* fill, bool polygon)
{
	DocPtr doc = docOf(document);
	std::vector<Point> vertices = verticesOf(path, polygon ? 3 : 2);
	const StrokeObject* s = strokeOf(doc, strokeHandle);
	Builder b(doc, polygon ? "/Polygon" : "/PolyLine", bounds(vertices, (s ? s->lineWidth / 2 : 0) + 1));
	b.annot.replaceKey("/Vertices", numbers(vertices));
	if (polygon)
		b.strokeAndFill(s, fill);
	else
	{
		if (!s)
			fail(IllegalArgument, "The stroke must not be null.");
		b.stroke(*s);
		b.graphicsState(s->paint);
	}
	b.ops += polyline(vertices) + (polygon ? "h " + Builder::paintOperator(s, fill) : "S\n");
	return b.finish();
}

// Rectangles and ellipses share their checks and their stroke and fill.
void* createShape(void* document, const Rectangle* boundingBox, void* strokeHandle, void* fill, bool ellipse)
{
	DocPtr doc = docOf(document);
	Rectangle box = checkedBox(boundingBox);
	const StrokeObject* s = strokeOf(doc, strokeHandle);
	Builder b(doc, ellipse ? "/Circle" : "/Square", box);
	double inset = b.strokeAndFill(s, fill);
	double l = box.left + inset, r = box.right - inset, bottom = box.bottom + inset, t = box.top - inset;
	if (ellipse)
	{
		// Four Bézier arcs through the midpoints of the sides.
		double cx = (l + r) / 2, cy = (bottom + t) / 2, rx = (r - l) / 2, ry = (t - bottom) / 2, k = 0.5523;
		b.ops += point({r, cy}) + " m\n" + point({r, cy + k * ry}) + " " + point({cx + k * rx, t}) + " " + point({cx, t}) + " c\n" +
			point({cx - k * rx, t}) + " " + point({l, cy + k * ry}) + " " + point({l, cy}) + " c\n" + point({l, cy - k * ry}) + " " +
			point({cx - k * rx, bottom}) + " " + point({cx, bottom}) + " c\n" + point({cx + k * rx, bottom}) + " " +
			point({r, cy - k * ry}) + " " + point({r, cy}) + " c\nh ";
	}
	else
		b.ops += point({l, bottom}) + " " + num(r - l) + " " + num(t - bottom) + " re ";
	b.ops += Builder::paintOperator(s, fill);
	return b.finish();
}

std::vector<Quadrilateral> quadrilateralsOf(void* handle)
{
	const auto& items = get<QuadrilateralListObject>(handle, "markup area").items;
	if (items.empty())
		fail(IllegalArgument, "The markup area has no quadrilaterals.");
	return items;
}

// Highlights and squigglies: /QuadPoints (P1 P2 top, P3 P4 bottom), the colour, and the drawing per quadrilateral.
void* createTextMarkup(void* document, void* markupArea, void* paintHandle, bool squiggly)
{
	DocPtr doc = docOf(document);
	std::vector<Quadrilateral> quads = quadrilateralsOf(markupArea);
	const Paint& paint = paintOf(doc, paintHandle, "paint");
	std::vector<Point> points;
	for (auto& q : quads)
		points.insert(points.end(), {q.p1, q.p2, q.p3, q.p4});
	Builder b(doc, squiggly ? "/Squiggly" : "/Highlight", bounds(points, 0));
	b.annot.replaceKey("/QuadPoints", numbers(points));
	b.color("/C", paint);
	b.graphicsState(paint, squiggly ? nullptr : "/Multiply");
	b.ops += colorOperator(paint, squiggly);
	for (auto& q : quads)
	{
		if (!squiggly)
		{
			b.ops += polyline({q.p1, q.p2, q.p4, q.p3}) + "h f\n";
			continue;
		}
		// A zigzag along the bottom edge, rising a quarter of the height.
		double ux = q.p1.x - q.p3.x, uy = q.p1.y - q.p3.y, height = std::hypot(ux, uy), width = std::hypot(q.p4.x - q.p3.x, q.p4.y - q.p3.y);
		double amplitude = height / 8;
		int steps = std::max(2, int(width / (2 * amplitude + 1e-9)));
		std::vector<Point> wave;
		for (int i = 0; i <= steps; ++i)
		{
			double t = double(i) / steps, rise = i % 2 ? 2 * amplitude / height : 0;
			wave.push_back({q.p3.x + (q.p4.x - q.p3.x) * t + ux * rise, q.p3.y + (q.p4.y - q.p3.y) * t + uy * rise});
		}
		b.ops += num(amplitude / 2) + " w\n" + polyline(wave) + "S\n";
	}
	return b.finish();
}
} // namespace

PTX_API void* PtxPdfAnnots_LineAnnotation_Create(void* document, const Point* start, const Point* end, void* strokeHandle)
{
	return guard<void*>(nullptr, [&]() -> void* {
		DocPtr doc = docOf(document);
		if (!start || !end)
			fail(IllegalArgument, "The start and end points must not be null.");
		const StrokeObject* s = strokeOf(doc, strokeHandle);
		if (!s)
			fail(IllegalArgument, "The stroke must not be null.");
		Builder b(doc, "/Line", bounds({*start, *end}, s->lineWidth / 2 + 1));
		b.annot.replaceKey("/L", numbers({*start, *end}));
		b.stroke(*s);
		b.graphicsState(s->paint);
		b.ops += polyline({*start, *end}) + "S\n";
		return b.finish();
	});
}

PTX_API void* PtxPdfAnnots_InkAnnotation_Create(void* document, void* path, void* strokeHandle)
{
	return guard<void*>(nullptr, [&]() -> void* {
		DocPtr doc = docOf(document);
		std::vector<Subpath> subpaths = subpathsOf(path);
		const StrokeObject* s = strokeOf(doc, strokeHandle);
		if (!s)
			fail(IllegalArgument, "The stroke must not be null.");
		std::vector<Point> all;
		QPDFObjectHandle inkList = QPDFObjectHandle::newArray();
		for (auto& sp : subpaths)
		{
			all.insert(all.end(), sp.points.begin(), sp.points.end());
			inkList.appendItem(numbers(sp.points));
		}
		Builder b(doc, "/Ink", bounds(all, s->lineWidth / 2 + 1));
		b.annot.replaceKey("/InkList", inkList);
		b.stroke(*s);
		b.graphicsState(s->paint);
		for (auto& sp : subpaths)
			b.ops += polyline(sp.points) + (sp.points.size() == 1 ? point(sp.points[0]) + " l\n" : "") + "S\n";
		return b.finish();
	});
}

PTX_API void* PtxPdfAnnots_PolyLineAnnotation_Create(void* document, void* path, void* stroke)
{
	return guard<void*>(nullptr, [&]() -> void* { return createPoly(document, path, stroke, nullptr, false); });
}

PTX_API void* PtxPdfAnnots_PolygonAnnotation_Create(void* document, void* path, void* stroke, void* fill)
{
	return guard<void*>(nullptr, [&]() -> void* { return createPoly(document, path, stroke, fill, true); });
}

PTX_API void* PtxPdfAnnots_RectangleAnnotation_Create(void* document, const Rectangle* boundingBox, void* stroke, void* fill)
{
	return guard<void*>(nullptr, [&]() -> void* { return createShape(document, boundingBox, stroke, fill, false); });
}

PTX_API void* PtxPdfAnnots_EllipseAnnotation_Create(void* document, const Rectangle* boundingBox, void* stroke, void* fill)
{
	return guard<void*>(nullptr, [&]() -> void* { return createShape(document, boundingBox, stroke, fill, true); });
}

// Free text in 12 pt Helvetica, left aligned, on the paint as background if one is given.
PTX_API void* PtxPdfAnnots_FreeText_CreateW(void* document, const Rectangle* boundingBox, const char16_t* content, void* paintHandle)
{
	return guard<void*>(nullptr, [&]() -> void* {
		DocPtr doc = docOf(document);
		Rectangle box = checkedBox(boundingBox);
		std::string text = toUtf8(content);
		Builder b(doc, "/FreeText", box);
		b.annot.replaceKey("/Contents", textString(text));
		b.annot.replaceKey("/DA", QPDFObjectHandle::newString("0 g /Helv 12 Tf"));
		b.annot.replaceKey("/Q", QPDFObjectHandle::newInteger(0));
		b.annot.replaceKey("/BS", QPDFObjectHandle::parse("<< /Type /Border /W 0 >>"));
		if (paintHandle)
		{
			const Paint& paint = paintOf(doc, paintHandle, "paint");
			b.color("/C", paint);
			b.graphicsState(paint);
			b.ops += colorOperator(paint, false) + point({box.left, box.bottom}) + " " + num(box.right - box.left) + " " +
				num(box.top - box.bottom) + " re f\n";
		}
		b.resources.replaceKey("/Font",
			QPDFObjectHandle::parse("<< /Helv << /Type /Font /Subtype /Type1 /BaseFont /Helvetica /Encoding /WinAnsiEncoding >> >>"));
		b.ops += "BT 0 g /Helv 12 Tf 14 TL " + point({box.left + 2, box.top - 13}) + " Td\n";
		size_t from = 0;
		for (size_t to; from <= text.size(); from = to + 1)
		{
			to = std::min(text.find('\n', from), text.size());
			b.ops += QPDFObjectHandle::newString(QUtil::utf8_to_win_ansi(text.substr(from, to - from))).unparse() + " Tj T*\n";
		}
		b.ops += "ET\n";
		return b.finish();
	});
}

// A 20 x 20 push pin icon whose top left corner is at topLeft, in the paint's colour.
PTX_API void* PtxPdfAnnots_FileAttachment_Create(void* document, const Point* topLeft, void* attachedFile, void* paintHandle)
{
	return guard<void*>(nullptr, [&]() -> void* {
		DocPtr doc = docOf(document);
		if (!topLeft)
			fail(IllegalArgument, "The position must not be null.");
		PdfObject& file = get<PdfObject>(attachedFile, "attached file");
		checkSameDocument(doc, file.doc, "attached file");
		if (!file.oh.isDictionary())
			fail(IllegalArgument, "The attached file is not a file specification.");
		const Paint& paint = paintOf(doc, paintHandle, "paint");
		double x = topLeft->x, y = topLeft->y;
		Builder b(doc, "/FileAttachment", Rectangle{x, y - 20, x + 20, y});
		b.annot.replaceKey("/FS", file.oh);
		b.annot.replaceKey("/Name", QPDFObjectHandle::newName("/PushPin"));
		QPDFObjectHandle name = file.oh.getKey("/UF").isString() ? file.oh.getKey("/UF") : file.oh.getKey("/F");
		if (name.isString())
			b.annot.replaceKey("/Contents", name);
		b.color("/C", paint);
		b.graphicsState(paint);
		// The pin's head (a disc) and its needle.
		b.ops += colorOperator(paint, false) + "0 G 1 w\n" + point({x + 13, y - 7}) + " m " + point({x + 13, y - 10.3}) + " " +
			point({x + 10.3, y - 13}) + " " + point({x + 7, y - 13}) + " c " + point({x + 3.7, y - 13}) + " " + point({x + 1, y - 10.3}) +
			" " + point({x + 1, y - 7}) + " c " + point({x + 1, y - 3.7}) + " " + point({x + 3.7, y - 1}) + " " + point({x + 7, y - 1}) +
			" c " + point({x + 10.3, y - 1}) + " " + point({x + 13, y - 3.7}) + " " + point({x + 13, y - 7}) + " c h B\n" +
			point({x + 11, y - 11}) + " m " + point({x + 19, y - 19}) + " l S\n";
		return b.finish();
	});
}

PTX_API void* PtxPdfAnnots_Highlight_CreateFromQuadrilaterals(void* document, void* markupArea, void* paint)
{
	return guard<void*>(nullptr, [&]() -> void* { return createTextMarkup(document, markupArea, paint, false); });
}

PTX_API void* PtxPdfAnnots_Squiggly_CreateFromQuadrilaterals(void* document, void* markupArea, void* paint)
{
	return guard<void*>(nullptr, [&]() -> void* { return createTextMarkup(document, markupArea, paint, true); });
}

// A stamp without a /Name whose appearance is an empty group (form XObject) of the box's size, to be
// drawn into with a ContentGenerator.
PTX_API void* PtxPdfAnnots_CustomStamp_Create(void* document, const Rectangle* boundingBox)
{
	return guard<void*>(nullptr, [&]() -> void* {
		Rectangle box = checkedBox(boundingBox);
		Builder b(docOf(document), "/Stamp", box);
		Rectangle size{0, 0, box.right - box.left, box.top - box.bottom};
		return b.finish(&size);
	});
}
