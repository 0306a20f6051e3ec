// Stand-in for the native PdfToolbox library: fonts from the system (fontconfig) or a font file
// (FreeType), their metrics, and their PDF dictionaries: Type0 with Identity-H over a CIDFontType2
// whose CIDs are glyph ids, with /W and /ToUnicode made from the glyphs text used as text uses them.
#include "content_shared.h"

#include <fontconfig/fontconfig.h>
#include <ft2build.h>
#include FT_FREETYPE_H
#include FT_TRUETYPE_TABLES_H
#include FT_TRUETYPE_TAGS_H
#include FT_ADVANCES_H

#include <cmath>
#include <cstdio>
#include <fstream>
#include <iterator>

using namespace ptx;

namespace
{
void writeGlyphs(FontData& f);
}

namespace ptx
{
struct FontData
{
	std::string bytes; // FreeType reads the face from these
	FT_Face face = nullptr;
	QPDFObjectHandle type0, cidFont;
	std::map<unsigned, char32_t> used; // glyph id to the character it was shown for
	~FontData()
	{
		if (face)
			FT_Done_Face(face);
	}
	double units(long value) const { return double(value) / face->units_per_EM; }
	double advance(unsigned glyph) const
	{
		FT_Fixed a = 0;
		FT_Get_Advance(face, glyph, FT_LOAD_NO_SCALE, &a);
		return units(a);
	}
	unsigned glyph(char32_t c) const
	{
		unsigned id = FT_Get_Char_Index(face, c);
		if (!id)
		{
			char code[16];
			std::snprintf(code, sizeof code, "U+%04X", unsigned(c));
			fail(IllegalArgument, std::string("The font has no glyph for the character ") + code + ".");
		}
		return id;
	}
};

std::vector<ShapedGlyph> shapeText(FontData& font, const std::u16string& text, bool record)
{
	std::vector<ShapedGlyph> glyphs;
	size_t known = font.used.size();
	for (size_t i = 0; i < text.size(); ++i)
	{
		char32_t c = text[i];
		if (c >= 0xD800 && c < 0xDC00 && i + 1 < text.size() && text[i + 1] >= 0xDC00 && text[i + 1] < 0xE000)
			c = 0x10000 + ((c - 0xD800) << 10) + (text[++i] - 0xDC00);
		unsigned id = font.glyph(c);
		glyphs.push_back(ShapedGlyph{id, font.advance(id), c});
		if (record)
			font.used.emplace(id, c);
	}
	if (font.used.size() > known)
		writeGlyphs(font);
	return glyphs;
}

double fontLeading(const FontData& font)
{
	return font.units(font.face->height);
}
} // namespace ptx

namespace
{
FT_Library library()
{
	static FT_Library lib = nullptr;
	if (!lib && FT_Init_FreeType(&lib))
		fail(Generic, "FreeType cannot be initialized.");
	return lib;
}

QPDFObjectHandle thousandths(const FontData& f, long value)
{
	return QPDFObjectHandle::newInteger(std::lround(f.units(value) * 1000));
}

double capHeight(const FontData& f)
{
	auto os2 = static_cast<TT_OS2*>(FT_Get_Sfnt_Table(f.face, FT_SFNT_OS2));
	if (os2 && os2->version != 0xFFFF && os2->version >= 2 && os2->sCapHeight > 0)
		return f.units(os2->sCapHeight);
	unsigned h = FT_Get_Char_Index(f.face, 'H');
	if (h && FT_Load_Glyph(f.face, h, FT_LOAD_NO_SCALE) == 0)
		return f.units(f.face->glyph->metrics.horiBearingY);
	return f.units(f.face->ascender);
}

int weightOf(const FontData& f)
{
	auto os2 = static_cast<TT_OS2*>(FT_Get_Sfnt_Table(f.face, FT_SFNT_OS2));
	if (!os2 || os2->version == 0xFFFF)
		return 0;
	return std::min(900, std::max(100, int(std::lround(os2->usWeightClass / 100.0)) * 100));
}

double italicAngle(const FontData& f)
{
	auto post = static_cast<TT_Postscript*>(FT_Get_Sfnt_Table(f.face, FT_SFNT_POST));
	return post ? post->italicAngle / 65536.0 : 0;
}

// The /W widths and the /ToUnicode CMap of the glyphs that text has shown.
void writeGlyphs(FontData& f)
{
	if (f.used.empty())
		return;
	QPDFObjectHandle widths = QPDFObjectHandle::newArray();
	std::string map;
	size_t n = 0;
	for (auto& entry : f.used)
	{
		widths.appendItem(QPDFObjectHandle::newInteger(entry.first));
		widths.appendItem(QPDFObjectHandle::newArray({QPDFObjectHandle::newReal(f.advance(entry.first) * 1000, 3, true)}));
		if (n++ % 100 == 0)
			map += (n > 1 ? "endbfchar\n" : "") + std::to_string(std::min<size_t>(100, f.used.size() - n + 1)) + " beginbfchar\n";
		char line[40];
		char32_t c = entry.second;
		if (c >= 0x10000)
			std::snprintf(line, sizeof line, "<%04X> <%04X%04X>\n", entry.first, unsigned(0xD800 + ((c - 0x10000) >> 10)),
				unsigned(0xDC00 + ((c - 0x10000) & 0x3FF)));
		else
			std::snprintf(line, sizeof line, "<%04X> <%04X>\n", entry.first, unsigned(c));
		map += line;
	}
	f.cidFont.replaceKey("/W", widths);
	std::string cmap = "/CIDInit /ProcSet findresource begin\n12 dict begin\nbegincmap\n"
					   "/CIDSystemInfo << /Registry (Adobe) /Ordering (UCS) /Supplement 0 >> def\n"
					   "/CMapName /Adobe-Identity-UCS def\n/CMapType 2 def\n"
					   "1 begincodespacerange\n<0000> <FFFF>\nendcodespacerange\n" +
		map + "endbfchar\nendcmap\nCMapName currentdict /CMap defineresource pop\nend\nend\n";
	f.type0.replaceKey("/ToUnicode", QPDFObjectHandle::newStream(f.type0.getOwningQPDF(), cmap));
}

void* newFont(const DocPtr& doc, std::string bytes, long index, bool embedded)
{
	auto f = std::make_shared<FontData>();
	f->bytes = std::move(bytes);
	if (FT_New_Memory_Face(library(), reinterpret_cast<const FT_Byte*>(f->bytes.data()), FT_Long(f->bytes.size()), index, &f->face))
		fail(IllegalArgument, "The stream is not a font file.");
	FT_ULong length = 0;
	if (!FT_IS_SFNT(f->face) || FT_Load_Sfnt_Table(f->face, TTAG_glyf, 0, nullptr, &length) != 0)
		fail(Unsupported, "The stand-in supports TrueType fonts (glyf outlines) only.");
	if (f->face->num_faces > 1)
		fail(Unsupported, "The stand-in does not embed fonts from TrueType collections.");
	const char* postscript = FT_Get_Postscript_Name(f->face);
	std::string name = "/" + std::string(postscript ? postscript : f->face->family_name ? f->face->family_name : "Font");
	QPDF& q = doc->q();

	QPDFObjectHandle descriptor = QPDFObjectHandle::newDictionary();
	descriptor.replaceKey("/Type", QPDFObjectHandle::newName("/FontDescriptor"));
	descriptor.replaceKey("/FontName", QPDFObjectHandle::newName(name));
	bool italic = f->face->style_flags & FT_STYLE_FLAG_ITALIC;
	descriptor.replaceKey("/Flags", QPDFObjectHandle::newInteger(32 | (FT_IS_FIXED_WIDTH(f->face) ? 1 : 0) | (italic ? 64 : 0)));
	const FT_BBox& b = f->face->bbox;
	descriptor.replaceKey("/FontBBox", QPDFObjectHandle::newArray({thousandths(*f, b.xMin), thousandths(*f, b.yMin),
		thousandths(*f, b.xMax), thousandths(*f, b.yMax)}));
	descriptor.replaceKey("/ItalicAngle", QPDFObjectHandle::newReal(italicAngle(*f), 2, true));
	descriptor.replaceKey("/Ascent", thousandths(*f, f->face->ascender));
	descriptor.replaceKey("/Descent", thousandths(*f, f->face->descender));
	descriptor.replaceKey("/CapHeight", QPDFObjectHandle::newInteger(std::lround(capHeight(*f) * 1000)));
	descriptor.replaceKey("/StemV", QPDFObjectHandle::newInteger(weightOf(*f) ? weightOf(*f) / 5 : 80));
	if (embedded)
	{
		QPDFObjectHandle file = QPDFObjectHandle::newStream(&q, f->bytes);
		file.getDict().replaceKey("/Length1", QPDFObjectHandle::newInteger(long(f->bytes.size())));
		descriptor.replaceKey("/FontFile2", file);
	}

	f->cidFont = q.makeIndirectObject(QPDFObjectHandle::parse("<< /Type /Font /Subtype /CIDFontType2 /CIDToGIDMap /Identity "
															   "/CIDSystemInfo << /Registry (Adobe) /Ordering (Identity) /Supplement 0 >> >>"));
	f->cidFont.replaceKey("/BaseFont", QPDFObjectHandle::newName(name));
	f->cidFont.replaceKey("/FontDescriptor", q.makeIndirectObject(descriptor));
	f->type0 = q.makeIndirectObject(QPDFObjectHandle::parse("<< /Type /Font /Subtype /Type0 /Encoding /Identity-H >>"));
	f->type0.replaceKey("/BaseFont", QPDFObjectHandle::newName(name));
	f->type0.replaceKey("/DescendantFonts", QPDFObjectHandle::newArray({f->cidFont}));
	return new FontObject(doc, f->type0, f);
}

FontData& fontOf(void* handle)
{
	FontObject& f = get<FontObject>(handle, "font");
	checkOpen(f.doc);
	return *f.data;
}

double metric(void* handle, const std::function<double(const FontData&)>& value)
{
	return guard<double>(0, [&]() -> double { return value(fontOf(handle)); });
}
} // namespace

PTX_API void* PtxPdfContent_Font_Create(void* document, const StreamDescriptor* stream, int32_t embedded)
{
	return guard<void*>(nullptr, [&]() -> void* {
		DocPtr doc = docOf(document);
		return newFont(doc, readAll(stream), 0, embedded);
	});
}

// The font fontconfig matches for the family and style; unknown families fall back as fontconfig decides.
PTX_API void* PtxPdfContent_Font_CreateFromSystemW(void* document, const char16_t* family, const char16_t* style, int32_t embedded)
{
	return guard<void*>(nullptr, [&]() -> void* {
		DocPtr doc = docOf(document);
		FcPattern* pattern = FcPatternCreate();
		if (family)
			FcPatternAddString(pattern, FC_FAMILY, reinterpret_cast<const FcChar8*>(toUtf8(family).c_str()));
		if (style && *style)
			FcPatternAddString(pattern, FC_STYLE, reinterpret_cast<const FcChar8*>(toUtf8(style).c_str()));
		FcConfigSubstitute(nullptr, pattern, FcMatchPattern);
		FcDefaultSubstitute(pattern);
		FcResult result;
		FcPattern* match = FcFontMatch(nullptr, pattern, &result);
		FcPatternDestroy(pattern);
		FcChar8* file = nullptr;
		int index = 0;
		std::string path;
		if (match && FcPatternGetString(match, FC_FILE, 0, &file) == FcResultMatch)
			path = reinterpret_cast<const char*>(file);
		if (match)
		{
			FcPatternGetInteger(match, FC_INDEX, 0, &index);
			FcPatternDestroy(match);
		}
		std::ifstream in(path, std::ios::binary);
		if (path.empty() || !in)
			fail(ItemNotFound, "No system font matches the family '" + toUtf8(family) + "'.");
		return newFont(doc, std::string(std::istreambuf_iterator<char>(in), std::istreambuf_iterator<char>()), index, embedded);
	});
}

PTX_API size_t PtxPdfContent_Font_GetBaseFontW(void* handle, char16_t* buffer, size_t size)
{
	return guard<size_t>(0, [&]() -> size_t { return putString(fontOf(handle).type0.getKey("/BaseFont").getName().substr(1), buffer, size); });
}

PTX_API int32_t PtxPdfContent_Font_GetWeight(void* handle, int32_t* weight)
{
	return guard<int32_t>(0, [&]() -> int32_t {
		*weight = weightOf(fontOf(handle));
		return *weight != 0;
	});
}

PTX_API double PtxPdfContent_Font_GetItalicAngle(void* handle)
{
	return metric(handle, italicAngle);
}

PTX_API double PtxPdfContent_Font_GetAscent(void* handle)
{
	return metric(handle, [](const FontData& f) { return f.units(f.face->ascender); });
}

PTX_API double PtxPdfContent_Font_GetDescent(void* handle)
{
	return metric(handle, [](const FontData& f) { return f.units(f.face->descender); });
}

PTX_API double PtxPdfContent_Font_GetCapHeight(void* handle)
{
	return metric(handle, capHeight);
}

PTX_API int32_t PtxPdfContent_Font_GetLeading(void* handle, double* leading)
{
	return guard<int32_t>(0, [&]() -> int32_t {
		*leading = fontLeading(fontOf(handle));
		return 1;
	});
}

PTX_API double PtxPdfContent_Font_GetCharacterWidth(void* handle, int32_t character)
{
	return metric(handle, [&](const FontData& f) { return f.advance(f.glyph(char32_t(character))); });
}
