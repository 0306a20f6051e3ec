// Stand-in for the native PdfToolbox library: text and the text generator (BT ... ET with Tf, Tc, Tz,
// TL, Ts, Tr, Tm, Tj/TJ and T*; word spacing by TJ adjustments, since Tw does not apply to two-byte codes).
#include "content_shared.h"

#include <cmath>
#include <cstdio>

using namespace ptx;

namespace ptx
{
std::string textOperators(ContentGeneratorObject& generator, const TextData& text, bool clip)
{
	checkSameDocument(generator.doc, text.doc, "text");
	if (text.openGenerators)
		fail(IllegalState, "The text still has an open text generator.");
	std::string ops;
	for (const TextItem& item : text.items)
		switch (item.kind)
		{
		case TextItem::Raw:
			ops += item.raw;
			break;
		case TextItem::Font:
			ops += "/" + addResource(generator, "/Font", item.font) + " " + num(item.number) + " Tf\n";
			break;
		case TextItem::Fill:
			ops += clip ? "" : paintOperators(generator, item.paint, false);
			break;
		case TextItem::Stroke:
			ops += clip ? "" : paintOperators(generator, item.paint, true) + num(item.number) + " w\n";
			break;
		case TextItem::Mode:
			ops += clip ? "7 Tr\n" : num(item.number) + " Tr\n";
			break;
		}
	return ops;
}
} // namespace ptx

namespace
{
struct TextGeneratorObject : Object
{
	std::shared_ptr<TextData> text;
	std::shared_ptr<FontData> font;
	QPDFObjectHandle fontDict;
	double size = 0, charSpacing = 0, wordSpacing = 0, scaling = 1;
	double leading = NAN; // the font's leading at the font size until set
	bool fill = true, stroke = false;
	Point line{0, 0}, pen{0, 0};

	void add(TextItem::Kind kind, std::string raw = "", double number = 0)
	{
		TextItem item{kind};
		item.raw = std::move(raw);
		item.number = number;
		if (kind == TextItem::Font)
			item.font = fontDict;
		text->items.push_back(std::move(item));
	}
	void mode() { add(TextItem::Mode, "", fill ? (stroke ? 2 : 0) : (stroke ? 1 : 3)); }
	double width(const std::u16string& s, bool record) const
	{
		double w = 0;
		for (const ShapedGlyph& g : shapeText(*font, s, record))
			w += g.width * size + charSpacing + (g.character == ' ' ? wordSpacing : 0);
		return w * scaling;
	}
};

TextGeneratorObject& textGeneratorOf(void* handle)
{
	TextGeneratorObject& g = get<TextGeneratorObject>(handle, "text generator");
	checkOpen(g.text->doc);
	return g;
}

FontObject& fontOf(TextGeneratorObject& g, void* font)
{
	FontObject& f = get<FontObject>(font, "font");
	checkSameDocument(g.text->doc, f.doc, "font");
	return f;
}

int32_t set(void* handle, const std::function<void(TextGeneratorObject&)>& body)
{
	return guard<int32_t>(0, [&]() -> int32_t {
		body(textGeneratorOf(handle));
		return 1;
	});
}

void checkSize(double size)
{
	if (!(size > 0 && std::isfinite(size)))
		fail(IllegalArgument, "The font size must be positive.");
}

int32_t show(void* handle, const char16_t* text, bool line)
{
	return set(handle, [&](TextGeneratorObject& g) {
		std::u16string s = text ? text : u"";
		double width = g.width(s, true);
		std::string codes = "<";
		bool spaced = g.wordSpacing != 0;
		for (const ShapedGlyph& glyph : shapeText(*g.font, s, false))
		{
			char hex[8];
			std::snprintf(hex, sizeof hex, "%04X", glyph.id);
			codes += hex;
			if (spaced && glyph.character == ' ')
				codes += "> " + num(-g.wordSpacing * 1000 / g.size) + " <";
		}
		codes += ">";
		g.add(TextItem::Raw, spaced ? "[" + codes + "] TJ\n" : codes + " Tj\n");
		g.pen.x += width;
		if (line)
		{
			double leading = std::isnan(g.leading) ? fontLeading(*g.font) * g.size : g.leading;
			g.add(TextItem::Raw, num(leading) + " TL T*\n");
			g.line.y -= leading;
			g.pen = g.line;
		}
	});
}
} // namespace

PTX_API void* PtxPdfContent_Text_Create(void* document)
{
	return guard<void*>(nullptr, [&]() -> void* {
		auto t = new TextObject;
		t->data->doc = docOf(document);
		return t;
	});
}

// Starts a text object at the location, or where the text's last generator stopped.
PTX_API void* PtxPdfContent_TextGenerator_New(void* text, void* font, double fontSize, const Point* location)
{
	return guard<void*>(nullptr, [&]() -> void* {
		std::unique_ptr<TextGeneratorObject> g(new TextGeneratorObject);
		g->text = get<TextObject>(text, "text").data;
		checkOpen(g->text->doc);
		FontObject& f = fontOf(*g, font);
		checkSize(fontSize);
		g->font = f.data;
		g->fontDict = f.oh;
		g->size = fontSize;
		g->line = g->pen = location ? *location : g->text->position;
		g->add(TextItem::Raw, "BT\n");
		g->add(TextItem::Font, "", fontSize);
		g->add(TextItem::Raw, "0 Tc 100 Tz 0 Ts\n1 0 0 1 " + num(g->line.x) + " " + num(g->line.y) + " Tm\n");
		g->mode();
		++g->text->openGenerators;
		return g.release();
	});
}

PTX_API int32_t PtxPdfContent_TextGenerator_Close(void* handle)
{
	if (!handle)
		return 1;
	return guard<int32_t>(0, [&]() -> int32_t {
		std::unique_ptr<TextGeneratorObject> g(&get<TextGeneratorObject>(handle, "text generator"));
		g->add(TextItem::Raw, "ET\n");
		g->text->position = g->pen;
		--g->text->openGenerators;
		return 1;
	});
}

PTX_API int32_t PtxPdfContent_TextGenerator_SetFill(void* handle, void* paint)
{
	return set(handle, [&](TextGeneratorObject& g) {
		g.fill = paint != nullptr;
		if (paint)
		{
			Paint p = get<PaintObject>(paint, "paint").paint;
			checkSameDocument(g.text->doc, p.doc, "paint");
			g.add(TextItem::Fill);
			g.text->items.back().paint = p;
		}
		g.mode();
	});
}

PTX_API int32_t PtxPdfContent_TextGenerator_SetStroke(void* handle, void* stroke)
{
	return set(handle, [&](TextGeneratorObject& g) {
		g.stroke = stroke != nullptr;
		if (stroke)
		{
			StrokeObject& s = get<StrokeObject>(stroke, "stroke");
			checkSameDocument(g.text->doc, s.paint.doc, "stroke");
			g.add(TextItem::Stroke, "", s.lineWidth);
			g.text->items.back().paint = s.paint;
		}
		g.mode();
	});
}

PTX_API int32_t PtxPdfContent_TextGenerator_SetFont(void* handle, void* font)
{
	return set(handle, [&](TextGeneratorObject& g) {
		FontObject& f = fontOf(g, font);
		g.font = f.data;
		g.fontDict = f.oh;
		g.add(TextItem::Font, "", g.size);
	});
}

PTX_API int32_t PtxPdfContent_TextGenerator_SetFontSize(void* handle, double size)
{
	return set(handle, [&](TextGeneratorObject& g) {
		checkSize(size);
		g.size = size;
		g.add(TextItem::Font, "", size);
	});
}

PTX_API int32_t PtxPdfContent_TextGenerator_SetCharacterSpacing(void* handle, double spacing)
{
	return set(handle, [&](TextGeneratorObject& g) {
		g.charSpacing = spacing;
		g.add(TextItem::Raw, num(spacing) + " Tc\n");
	});
}

PTX_API int32_t PtxPdfContent_TextGenerator_SetWordSpacing(void* handle, double spacing)
{
	return set(handle, [&](TextGeneratorObject& g) { g.wordSpacing = spacing; });
}

// A factor: 1 is the font's own width (Tz 100).
PTX_API int32_t PtxPdfContent_TextGenerator_SetHorizontalScaling(void* handle, double scaling)
{
	return set(handle, [&](TextGeneratorObject& g) {
		g.scaling = scaling;
		g.add(TextItem::Raw, num(scaling * 100) + " Tz\n");
	});
}

PTX_API int32_t PtxPdfContent_TextGenerator_SetLeading(void* handle, double leading)
{
	return set(handle, [&](TextGeneratorObject& g) { g.leading = leading; });
}

PTX_API int32_t PtxPdfContent_TextGenerator_SetRise(void* handle, double rise)
{
	return set(handle, [&](TextGeneratorObject& g) {
		g.add(TextItem::Raw, num(rise) + " Ts\n");
	});
}

PTX_API double PtxPdfContent_TextGenerator_GetWidthW(void* handle, const char16_t* text)
{
	return guard<double>(0, [&]() -> double { return textGeneratorOf(handle).width(text ? text : u"", false); });
}

PTX_API int32_t PtxPdfContent_TextGenerator_ShowW(void* handle, const char16_t* text)
{
	return show(handle, text, false);
}

PTX_API int32_t PtxPdfContent_TextGenerator_ShowLineW(void* handle, const char16_t* text)
{
	return show(handle, text, true);
}

PTX_API int32_t PtxPdfContent_TextGenerator_MoveTo(void* handle, const Point* target)
{
	return set(handle, [&](TextGeneratorObject& g) {
		g.line = g.pen = *target;
		g.add(TextItem::Raw, "1 0 0 1 " + num(target->x) + " " + num(target->y) + " Tm\n");
	});
}
