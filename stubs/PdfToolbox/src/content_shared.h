// Stand-in for the native PdfToolbox library: what the content generation files share
// (the generator's graphics state, paint operators, fonts and text objects).
#pragma once

#include "ptx.h"

#include <map>

namespace ptx
{
// A content generator of this area: the shared generator plus the depth of its Save calls.
struct GeneratorObject : ContentGeneratorObject
{
	int depth = 0;
};
// The generator of a handle; fails if it is closed or its document is.
GeneratorObject& generatorOf(void* handle);

// A number as written in content streams: at most 4 decimals, no trailing zeros.
std::string num(double value);
// The operators that select a paint's colour (and its transparency) for filling or stroking.
std::string paintOperators(ContentGeneratorObject& generator, const Paint& paint, bool stroking);
// An ExtGState dictionary for a transparency; stroking and/or filling alpha.
QPDFObjectHandle extGState(const TransparencyObject& transparency, bool stroking, bool filling);


// The box a form XObject covers: its /BBox transformed by its /Matrix.
Rectangle formBox(QPDFObjectHandle form);

// A font made from a font file: its FreeType face and the glyphs that text has shown with it.
struct FontData;
struct FontObject : PdfObject
{
	std::shared_ptr<FontData> data;
	FontObject(DocPtr d, QPDFObjectHandle o, std::shared_ptr<FontData> f) : PdfObject(std::move(d), std::move(o)), data(std::move(f)) {}
};
struct ShapedGlyph
{
	unsigned id;
	double width; // in text space units at font size 1
	char32_t character;
};
// The glyphs of a text in a font; fails with IllegalArgument for a character the font lacks.
// With record set, the glyphs go into the font's /W and /ToUnicode.
std::vector<ShapedGlyph> shapeText(FontData& font, const std::u16string& text, bool record);
// The font's line spacing at font size 1.
double fontLeading(const FontData& font);

// What a Text holds: text objects (BT ... ET) whose fonts, paints and rendering modes are
// resolved when the text is painted or used as a clip, since resource names belong to the content.
struct TextItem
{
	enum Kind
	{
		Raw,
		Font,
		Fill,
		Stroke,
		Mode
	} kind;
	std::string raw;
	QPDFObjectHandle font;
	double number = 0; // font size, line width or rendering mode
	Paint paint;
};
struct TextData
{
	DocPtr doc;
	std::vector<TextItem> items;
	Point position{0, 0}; // where the next text generator starts by default
	int openGenerators = 0;
};
struct TextObject : Object
{
	std::shared_ptr<TextData> data = std::make_shared<TextData>();
	bool equals(const Object* other) const override
	{
		auto o = dynamic_cast<const TextObject*>(other);
		return o && o->data == data;
	}
	size_t hash() const override { return std::hash<const void*>()(data.get()); }
};
// The operators of a text for a generator's content: painted, or with clip set, added to the clipping path.
std::string textOperators(ContentGeneratorObject& generator, const TextData& text, bool clip);
} // namespace ptx
