// Stand-in for the native PdfToolbox library: extracting content (ContentExtractor, the content elements,
// text elements and their glyphs, images, image masks, groups and shadings) and copying elements into other content.
#include "ptx.h"

#include <qpdf/QPDFMatrix.hh>
#include <qpdf/QPDFPageObjectHelper.hh>
#include <qpdf/QUtil.hh>

#include <cctype>
#include <cmath>
#include <cstring>
#include <map>
#include <set>

using namespace ptx;

namespace
{
// ---- fonts: character codes to Unicode through ToUnicode or the encoding, glyph widths, ascent and descent.
// Glyph names of WinAnsiEncoding 32..126 and 161..255 (their Unicode values are the codes).
const char* asciiNames = "space exclam quotedbl numbersign dollar percent ampersand quotesingle parenleft parenright asterisk "
	"plus comma hyphen period slash zero one two three four five six seven eight nine colon semicolon less equal greater "
	"question at A B C D E F G H I J K L M N O P Q R S T U V W X Y Z bracketleft backslash bracketright asciicircum "
	"underscore grave a b c d e f g h i j k l m n o p q r s t u v w x y z braceleft bar braceright asciitilde";
const char* latinNames = "exclamdown cent sterling currency yen brokenbar section dieresis copyright ordfeminine "
	"guillemotleft logicalnot hyphen registered macron degree plusminus twosuperior threesuperior acute mu paragraph "
	"periodcentered cedilla onesuperior ordmasculine guillemotright onequarter onehalf threequarters questiondown Agrave "
	"Aacute Acircumflex Atilde Adieresis Aring AE Ccedilla Egrave Eacute Ecircumflex Edieresis Igrave Iacute Icircumflex "
	"Idieresis Eth Ntilde Ograve Oacute Ocircumflex Otilde Odieresis multiply Oslash Ugrave Uacute Ucircumflex Udieresis "
	"Yacute Thorn germandbls agrave aacute acircumflex atilde adieresis aring ae ccedilla egrave eacute ecircumflex "
	"edieresis igrave iacute icircumflex idieresis eth ntilde ograve oacute ocircumflex otilde odieresis divide oslash "
	"ugrave uacute ucircumflex udieresis yacute thorn ydieresis";
// Other Latin glyph names (WinAnsi 128..159, StandardEncoding and MacRoman extras) with their Unicode values.
const struct
{
	const char* name;
	uint32_t unicode;
} otherNames[] = {{"Euro", 0x20AC}, {"quotesinglbase", 0x201A}, {"florin", 0x0192}, {"quotedblbase", 0x201E},
	{"ellipsis", 0x2026}, {"dagger", 0x2020}, {"daggerdbl", 0x2021}, {"circumflex", 0x02C6}, {"perthousand", 0x2030},
	{"Scaron", 0x0160}, {"guilsinglleft", 0x2039}, {"OE", 0x0152}, {"Zcaron", 0x017D}, {"quoteleft", 0x2018},
	{"quoteright", 0x2019}, {"quotedblleft", 0x201C}, {"quotedblright", 0x201D}, {"bullet", 0x2022}, {"endash", 0x2013},
	{"emdash", 0x2014}, {"tilde", 0x02DC}, {"trademark", 0x2122}, {"scaron", 0x0161}, {"guilsinglright", 0x203A},
	{"oe", 0x0153}, {"zcaron", 0x017E}, {"Ydieresis", 0x0178}, {"fi", 0xFB01}, {"fl", 0xFB02}, {"fraction", 0x2044},
	{"Lslash", 0x0141}, {"lslash", 0x0142}, {"dotlessi", 0x0131}, {"breve", 0x02D8}, {"dotaccent", 0x02D9},
	{"ring", 0x02DA}, {"hungarumlaut", 0x02DD}, {"ogonek", 0x02DB}, {"caron", 0x02C7}, {"nbspace", 0x00A0},
	{"sfthyphen", 0x00AD}, {"minus", 0x2212}};
// StandardEncoding where it differs from ASCII and Latin-1: code, Unicode (0 = no glyph).
const uint16_t standardHigh[][2] = {{0x27, 0x2019}, {0x60, 0x2018}, {0xA4, 0x2044}, {0xA6, 0x0192}, {0xA8, 0x00A4},
	{0xA9, 0x0027}, {0xAA, 0x201C}, {0xAC, 0x2039}, {0xAD, 0x203A}, {0xAE, 0xFB01}, {0xAF, 0xFB02}, {0xB0, 0}, {0xB1, 0x2013},
	{0xB2, 0x2020}, {0xB3, 0x2021}, {0xB4, 0x00B7}, {0xB5, 0}, {0xB7, 0x2022}, {0xB8, 0x201A}, {0xB9, 0x201E}, {0xBA, 0x201D},
	{0xBC, 0x2026}, {0xBD, 0x2030}, {0xBE, 0}, {0xC0, 0}, {0xC1, 0x0060}, {0xC2, 0x00B4}, {0xC3, 0x02C6}, {0xC4, 0x02DC},
	{0xC5, 0x00AF}, {0xC6, 0x02D8}, {0xC7, 0x02D9}, {0xC8, 0x00A8}, {0xC9, 0}, {0xCA, 0x02DA}, {0xCB, 0x00B8}, {0xCC, 0},
	{0xCD, 0x02DD}, {0xCE, 0x02DB}, {0xCF, 0x02C7}, {0xD0, 0x2014}, {0xE1, 0x00C6}, {0xE3, 0x00AA}, {0xE8, 0x0141},
	{0xE9, 0x00D8}, {0xEA, 0x0152}, {0xEB, 0x00BA}, {0xF1, 0x00E6}, {0xF5, 0x0131}, {0xF8, 0x0142}, {0xF9, 0x00F8},
	{0xFA, 0x0153}, {0xFB, 0x00DF}};
// Widths (1/1000 em) of the ASCII characters 32..126 of the standard fonts Helvetica and Times-Roman (their AFM files).
const uint16_t helveticaWidths[] = {278, 278, 355, 556, 556, 889, 667, 191, 333, 333, 389, 584, 278, 333, 278, 278, 556, 556,
	556, 556, 556, 556, 556, 556, 556, 556, 278, 278, 584, 584, 584, 556, 1015, 667, 667, 722, 722, 667, 611, 778, 722, 278,
	500, 667, 556, 833, 722, 778, 667, 778, 722, 667, 611, 722, 667, 944, 667, 667, 611, 278, 278, 278, 469, 556, 333, 556,
	556, 500, 556, 556, 278, 556, 556, 222, 222, 500, 222, 833, 556, 556, 556, 556, 333, 500, 278, 556, 500, 722, 500, 500,
	500, 334, 260, 334, 584};
const uint16_t timesWidths[] = {250, 333, 408, 500, 500, 833, 778, 180, 333, 333, 500, 564, 250, 333, 250, 278, 500, 500, 500,
	500, 500, 500, 500, 500, 500, 500, 278, 278, 564, 564, 564, 444, 921, 722, 667, 667, 722, 611, 556, 722, 722, 333, 389,
	722, 611, 889, 722, 722, 556, 722, 667, 556, 611, 722, 722, 944, 722, 722, 611, 333, 278, 333, 469, 500, 333, 444, 500,
	444, 500, 444, 333, 500, 500, 278, 278, 500, 278, 778, 500, 500, 500, 500, 333, 389, 278, 500, 500, 722, 500, 500, 444,
	480, 200, 480, 541};

std::string unicodeOfName(const std::string& name)
{
	auto indexIn = [&](const char* names) {
		int index = 0;
		for (const char* p = names; *p; ++index)
		{
			size_t n = std::strcspn(p, " ");
			if (name.size() == n && name.compare(0, n, p, n) == 0)
				return index;
			p += n + (p[n] ? 1 : 0);
		}
		return -1;
	};
	int i = indexIn(asciiNames);
	if (i >= 0)
		return QUtil::toUTF8(0x20 + unsigned(i));
	if ((i = indexIn(latinNames)) >= 0)
		return QUtil::toUTF8(0xA1 + unsigned(i));
	for (auto& n : otherNames)
		if (name == n.name)
			return QUtil::toUTF8(n.unicode);
	bool uni = name.size() == 7 && name.compare(0, 3, "uni") == 0;
	bool u = name.size() >= 5 && name.size() <= 7 && name[0] == 'u' && !uni;
	if ((uni || u) && name.find_first_not_of("0123456789ABCDEF", uni ? 3 : 1) == std::string::npos)
		return QUtil::toUTF8(std::stoul(name.substr(uni ? 3 : 1), nullptr, 16));
	return "";
}

std::string standardText(int code)
{
	for (auto& entry : standardHigh)
		if (entry[0] == code)
			return entry[1] ? QUtil::toUTF8(entry[1]) : "";
	return code >= 0x20 && code != 0x7F ? QUtil::toUTF8(unsigned(code)) : "";
}

std::string baseEncodingText(const std::string& encoding, int code)
{
	std::string byte(1, char(code));
	if (encoding == "/WinAnsiEncoding")
		return code >= 0x20 ? QUtil::win_ansi_to_utf8(byte) : "";
	if (encoding == "/MacRomanEncoding")
		return code >= 0x20 ? QUtil::mac_roman_to_utf8(byte) : "";
	return standardText(code);
}

std::string hexBytes(const std::string& hex)
{
	std::string out;
	for (size_t i = 0; i + 1 < hex.size(); i += 2)
		out += char(std::stoi(hex.substr(i, 2), nullptr, 16));
	if (hex.size() % 2)
		out += char(std::stoi(hex.substr(hex.size() - 1) + "0", nullptr, 16));
	return out;
}

uint32_t codeOf(const std::string& bytes)
{
	uint32_t code = 0;
	for (unsigned char c : bytes)
		code = (code << 8) | c;
	return code;
}

// The tokens of a ToUnicode CMap: hex strings as "<" and their digits, "[", "]" and words.
std::vector<std::string> cmapTokens(const std::string& data)
{
	std::vector<std::string> tokens;
	for (size_t i = 0; i < data.size();)
	{
		char c = data[i];
		if (c == '<' && i + 1 < data.size() && data[i + 1] != '<')
		{
			std::string hex = "<";
			for (++i; i < data.size() && data[i] != '>'; ++i)
				if (std::isxdigit(static_cast<unsigned char>(data[i])))
					hex += data[i];
			tokens.push_back(hex);
			++i;
		}
		else if (c == '[' || c == ']')
			tokens.emplace_back(1, c), ++i;
		else if (c == '%')
			i = data.find_first_of("\r\n", i) == std::string::npos ? data.size() : data.find_first_of("\r\n", i);
		else if (c == '(')
			i = data.find(')', i) == std::string::npos ? data.size() : data.find(')', i) + 1;
		else if (std::isspace(static_cast<unsigned char>(c)) || c == '<' || c == '>')
			++i;
		else
		{
			size_t end = data.find_first_of(" \t\r\n<>[]()%", i + 1);
			end = end == std::string::npos ? data.size() : end;
			tokens.push_back(data.substr(i, end - i));
			i = end;
		}
	}
	return tokens;
}

// Adds n to the last UTF-16 unit of a bfrange destination.
std::string offsetUtf16(std::string utf16, uint32_t n)
{
	if (utf16.size() >= 2)
	{
		uint32_t last = (uint32_t(uint8_t(utf16[utf16.size() - 2])) << 8 | uint8_t(utf16.back())) + n;
		utf16[utf16.size() - 2] = char(last >> 8);
		utf16.back() = char(last);
	}
	return utf16;
}

std::string utf16Text(const std::string& utf16)
{
	return QUtil::utf16_to_utf8(utf16);
}

void readToUnicode(QPDFObjectHandle stream, std::map<uint32_t, std::string>& out)
{
	if (!stream.isStream())
		return;
	std::shared_ptr<Buffer> buffer = stream.getStreamData();
	auto tokens = cmapTokens(std::string(reinterpret_cast<const char*>(buffer->getBuffer()), buffer->getSize()));
	auto hexAt = [&](size_t i) { return i < tokens.size() && tokens[i][0] == '<'; };
	std::string section;
	for (size_t i = 0; i < tokens.size(); ++i)
	{
		const std::string& t = tokens[i];
		if (t == "beginbfchar" || t == "beginbfrange" || t == "endbfchar" || t == "endbfrange")
			section = t.compare(0, 5, "begin") == 0 ? t.substr(5) : "";
		else if (section == "bfchar" && hexAt(i) && hexAt(i + 1))
		{
			out[codeOf(hexBytes(t.substr(1)))] = utf16Text(hexBytes(tokens[i + 1].substr(1)));
			++i;
		}
		else if (section == "bfrange" && hexAt(i) && hexAt(i + 1) && i + 2 < tokens.size())
		{
			uint32_t low = codeOf(hexBytes(t.substr(1))), high = codeOf(hexBytes(tokens[i + 1].substr(1)));
			if (hexAt(i + 2))
			{
				std::string first = hexBytes(tokens[i + 2].substr(1));
				for (uint32_t c = low; c <= high && c - low < 0x10000; ++c)
					out[c] = utf16Text(offsetUtf16(first, c - low));
				i += 2;
			}
			else if (tokens[i + 2] == "[")
			{
				i += 3;
				for (uint32_t c = low; i < tokens.size() && tokens[i] != "]"; ++i, ++c)
					out[c] = utf16Text(hexBytes(tokens[i].substr(1)));
			}
		}
	}
}

double number(QPDFObjectHandle o, double fallback)
{
	return o.isNumber() ? o.getNumericValue() : fallback;
}

// The widths of a CIDFont's /W array: c [w1 w2 ...] or c1 c2 w.
void readCidWidths(QPDFObjectHandle w, std::map<uint32_t, double>& widths, double scale)
{
	if (!w.isArray())
		return;
	std::vector<QPDFObjectHandle> items = w.getArrayAsVector();
	for (size_t i = 0; i + 1 < items.size();)
	{
		uint32_t first = uint32_t(number(items[i], 0));
		if (items[i + 1].isArray())
		{
			uint32_t c = first;
			for (auto& item : items[i + 1].aitems())
				widths[c++] = number(item, 0) * scale;
			i += 2;
		}
		else if (i + 2 < items.size())
		{
			for (uint32_t c = first, last = uint32_t(number(items[i + 1], 0)); c <= last && c - first < 0x10000; ++c)
				widths[c] = number(items[i + 2], 0) * scale;
			i += 3;
		}
		else
			break;
	}
}
struct Font
{
	explicit Font(QPDFObjectHandle dict);
	std::string textOf(uint32_t code) const;
	double widthOf(uint32_t code) const; // in text space units at font size 1
	bool composite = false; // a Type0 font: two-byte codes
	double ascent = 0.8, descent = -0.2;
private:
	std::map<uint32_t, std::string> toUnicode;
	std::string text[256]; // a simple font's encoding
	std::map<uint32_t, double> widths;
	double missingWidth = 0;
};

Font::Font(QPDFObjectHandle dict)
{
	std::string subtype = dict.getKeyIfDict("/Subtype").isName() ? dict.getKey("/Subtype").getName() : "";
	composite = subtype == "/Type0";
	QPDFObjectHandle descendants = dict.getKeyIfDict("/DescendantFonts");
	QPDFObjectHandle descendant = !composite ? dict : descendants.isArray() ? descendants.getArrayItem(0) : QPDFObjectHandle::newNull();
	QPDFObjectHandle descriptor = descendant.getKeyIfDict("/FontDescriptor");
	double scale = 0.001;
	if (subtype == "/Type3" && dict.getKey("/FontMatrix").isMatrix())
		scale = dict.getKey("/FontMatrix").getArrayAsMatrix().a;
	ascent = number(descriptor.getKeyIfDict("/Ascent"), 800) * 0.001;
	descent = number(descriptor.getKeyIfDict("/Descent"), -200) * 0.001;
	if (ascent <= descent)
		ascent = 0.8, descent = -0.2;
	readToUnicode(dict.getKeyIfDict("/ToUnicode"), toUnicode);
	if (composite)
	{
		missingWidth = number(descendant.getKeyIfDict("/DW"), 1000) * scale;
		readCidWidths(descendant.getKeyIfDict("/W"), widths, scale);
		return;
	}
	// A simple font: the base encoding, then /Differences.
	QPDFObjectHandle encoding = dict.getKeyIfDict("/Encoding");
	QPDFObjectHandle base = encoding.isName() ? encoding : encoding.getKeyIfDict("/BaseEncoding");
	std::string baseName = base.isName() ? base.getName() : "/StandardEncoding";
	for (int code = 0; code < 256; ++code)
		text[code] = baseEncodingText(baseName, code);
	QPDFObjectHandle differences = encoding.isDictionary() ? encoding.getKey("/Differences") : QPDFObjectHandle::newNull();
	int code = 0;
	for (size_t i = 0; differences.isArray() && i < size_t(differences.getArrayNItems()); ++i)
	{
		QPDFObjectHandle item = differences.getArrayItem(int(i));
		if (item.isInteger())
			code = int(item.getIntValue());
		else if (item.isName() && code >= 0 && code < 256)
			text[code++] = unicodeOfName(item.getName().substr(1));
	}
	missingWidth = number(descriptor.getKeyIfDict("/MissingWidth"), 0) * scale;
	QPDFObjectHandle w = dict.getKeyIfDict("/Widths");
	if (w.isArray())
	{
		uint32_t first = uint32_t(number(dict.getKeyIfDict("/FirstChar"), 0));
		for (auto& item : w.aitems())
			widths[first++] = number(item, 0) * scale;
		return;
	}
	// A standard font without /Widths: Helvetica and Times-Roman widths from a table for ASCII, Courier's 600;
	// anything else is taken as half an em wide.
	std::string name = dict.getKeyIfDict("/BaseFont").isName() ? dict.getKey("/BaseFont").getName() : "";
	name = name.substr(name.find('+') == std::string::npos ? 1 : name.find('+') + 1);
	const uint16_t* table = name.compare(0, 9, "Helvetica") == 0 || name.compare(0, 5, "Arial") == 0 ? helveticaWidths
		: name.compare(0, 5, "Times") == 0 ? timesWidths : nullptr;
	missingWidth = name.compare(0, 7, "Courier") == 0 ? 0.6 : 0.5;
	for (int c = 0; table && c < 256; ++c)
		if (textOf(uint32_t(c)).size() == 1 && textOf(uint32_t(c))[0] >= 0x20 && textOf(uint32_t(c))[0] < 0x7F)
			widths[uint32_t(c)] = table[textOf(uint32_t(c))[0] - 0x20] * 0.001;
}

std::string Font::textOf(uint32_t code) const
{
	auto found = toUnicode.find(code);
	if (found != toUnicode.end())
		return found->second;
	return composite || code > 255 ? "" : text[code];
}

double Font::widthOf(uint32_t code) const
{
	auto found = widths.find(code);
	return found != widths.end() ? found->second : missingWidth;
}

// ---- content elements

enum Kind
{
	KindOther,
	KindText,
	KindGroup,
	KindPath,
	KindImage,
	KindImageMask,
	KindShading,
};

struct GlyphData
{
	std::string text;
	double x, y, endX, endY; // origin and the end of the advance, in the element's space
};

// An element keeps what it draws in its own space (operators with placeholders for its resources) and the
// transform from there to the page, so that it can be copied and appended with another transform.
struct Element
{
	Kind kind = KindOther;
	DocPtr doc;
	QPDFMatrix transform;
	QPDFObjectHandle::Rectangle box; // in the element's space
	std::string ops; // resource i is written as "\1" i "\2"
	std::vector<std::pair<std::string, QPDFObjectHandle>> resources;
	QPDFObjectHandle object; // the image, mask or form XObject
	Paint paint; // an image mask's
	std::vector<GlyphData> glyphs;

	std::string use(const std::string& category, QPDFObjectHandle value)
	{
		resources.emplace_back(category, value);
		return "\1" + std::to_string(resources.size() - 1) + "\2";
	}
};
using ElementPtr = std::shared_ptr<Element>;

std::string num(double v)
{
	return QUtil::double_to_string(std::fabs(v) < 1e-9 ? 0 : v, 6);
}

std::string matrixText(const QPDFMatrix& m)
{
	return num(m.a) + " " + num(m.b) + " " + num(m.c) + " " + num(m.d) + " " + num(m.e) + " " + num(m.f);
}

QPDFObjectHandle::Rectangle unite(const QPDFObjectHandle::Rectangle& r, const QPDFObjectHandle::Rectangle& s)
{
	return QPDFObjectHandle::Rectangle(std::min(r.llx, s.llx), std::min(r.lly, s.lly), std::max(r.urx, s.urx), std::max(r.ury, s.ury));
}

QPDFMatrix inverse(const QPDFMatrix& m)
{
	double det = m.a * m.d - m.b * m.c;
	if (std::fabs(det) < 1e-12)
		return QPDFMatrix(0, 0, 0, 0, 0, 0);
	return QPDFMatrix(m.d / det, -m.b / det, -m.c / det, m.a / det, (m.c * m.f - m.d * m.e) / det, (m.b * m.e - m.a * m.f) / det);
}

QPDFObjectHandle::Rectangle rectangleOf(QPDFObjectHandle array)
{
	Rectangle r = toRectangle(array);
	return QPDFObjectHandle::Rectangle(r.left, r.bottom, r.right, r.top);
}

// ---- the graphics state

struct Colour
{
	QPDFObjectHandle space = QPDFObjectHandle::newName("/DeviceGray");
	std::vector<double> values{0};
	QPDFObjectHandle pattern;
};

struct State
{
	QPDFMatrix ctm;
	Colour fill, stroke;
	std::map<std::string, std::string> parameters; // w J j M d ri i: their operands
	std::vector<QPDFObjectHandle> extGStates;
	double fillAlpha = 1;
	int blendMode = 1;
	bool softMask = false;
	bool clipped = false;
	QPDFObjectHandle::Rectangle clip; // in page space
	std::string clipOps; // the clipping paths, each between the CTM it was set with and its inverse, in page space
	std::shared_ptr<Font> font;
	QPDFObjectHandle fontDict;
	double fontSize = 0, charSpacing = 0, wordSpacing = 0, horizontalScaling = 100, leading = 0, rise = 0;
	int renderingMode = 0;
};

const char* blendModes[] = {"/Normal", "/Multiply", "/Screen", "/Overlay", "/Darken", "/Lighten", "/ColorDodge", "/ColorBurn",
	"/HardLight", "/SoftLight", "/Difference", "/Exclusion", "/Hue", "/Saturation", "/Color", "/Luminosity"};

// Parses a page's or a form XObject's content and collects its elements.
class Extractor
{
public:
	Extractor(DocPtr doc, int ungrouping) : doc(std::move(doc)), ungrouping(ungrouping) {}

	std::vector<ElementPtr> run(QPDFObjectHandle owner)
	{
		QPDFPageObjectHelper helper(owner);
		resources = helper.getAttribute("/Resources", false);
		QPDFObjectHandle box = owner.isStream() ? owner.getDict().getKey("/BBox") : helper.getAttribute("/MediaBox", false);
		if (box.isRectangle())
			area = rectangleOf(box);
		parse(owner);
		return std::move(elements);
	}

private:
	class Callbacks : public QPDFObjectHandle::ParserCallbacks
	{
	public:
		explicit Callbacks(Extractor& x) : x(x) {}
		void handleObject(QPDFObjectHandle o) override
		{
			if (!o.isOperator())
				return operands.push_back(o);
			x.op(o.getOperatorValue(), operands);
			operands.clear();
		}
		void handleEOF() override {}
	private:
		Extractor& x;
		std::vector<QPDFObjectHandle> operands;
	};

	DocPtr doc;
	int ungrouping;
	QPDFObjectHandle resources;
	QPDFObjectHandle::Rectangle area;
	State state;
	std::vector<State> saved;
	QPDFMatrix tm, tlm;
	std::string pathOps;
	bool hasPathBox = false;
	QPDFObjectHandle::Rectangle pathBox;
	bool pendingClip = false;
	std::vector<QPDFObjectHandle> inlineImage;
	std::map<QPDFObjGen, std::shared_ptr<Font>> fonts;
	std::set<QPDFObjGen> openForms;
	std::vector<ElementPtr> elements;

	void parse(QPDFObjectHandle owner)
	{
		Callbacks callbacks(*this);
		QPDFPageObjectHelper(owner).parseContents(&callbacks);
	}

	QPDFObjectHandle resource(const std::string& category, QPDFObjectHandle name)
	{
		return name.isName() ? resources.getKeyIfDict(category).getKeyIfDict(name.getName()) : QPDFObjectHandle::newNull();
	}

	static double n(std::vector<QPDFObjectHandle>& operands, size_t i)
	{
		return i < operands.size() && operands[i].isNumber() ? operands[i].getNumericValue() : 0;
	}

	static QPDFMatrix matrixOf(std::vector<QPDFObjectHandle>& o)
	{
		return QPDFMatrix(n(o, 0), n(o, 1), n(o, 2), n(o, 3), n(o, 4), n(o, 5));
	}

	static std::string operandText(std::vector<QPDFObjectHandle>& operands)
	{
		std::string out;
		for (auto& o : operands)
			out += o.unparse() + " ";
		return out;
	}

	ElementPtr add(Kind kind, const QPDFObjectHandle::Rectangle& box)
	{
		auto e = std::make_shared<Element>();
		e->kind = kind;
		e->doc = doc;
		e->transform = state.ctm;
		e->box = box;
		elements.push_back(e);
		return e;
	}

	// The operators that set the state an element is drawn with.
	std::string stateOps(Element& e, bool fill, bool stroke)
	{
		std::string out;
		for (auto& g : state.extGStates)
			out += e.use("/ExtGState", g) + " gs ";
		for (auto& p : state.parameters)
			out += p.second + p.first + " ";
		if (fill)
			out += colourOps(e, state.fill, "cs ", "scn ");
		if (stroke)
			out += colourOps(e, state.stroke, "CS ", "SCN ");
		if (!state.clipOps.empty())
			out += matrixText(inverse(state.ctm)) + " cm " + state.clipOps + matrixText(state.ctm) + " cm ";
		return out;
	}

	std::string colourOps(Element& e, Colour c, const char* spaceOp, const char* colourOp)
	{
		int type = colorSpaceType(c.space);
		bool named = c.space.isName() && ((type >= 1 && type <= 3) || c.space.getName() == "/Pattern");
		std::string out = (named ? c.space.unparse() : e.use("/ColorSpace", c.space)) + " " + spaceOp;
		for (double v : c.values)
			out += num(v) + " ";
		if (c.pattern.isDictionary())
			out += e.use("/Pattern", c.pattern) + " ";
		return out + colourOp;
	}

	void setSpace(Colour& c, QPDFObjectHandle name)
	{
		QPDFObjectHandle named = resource("/ColorSpace", name);
		c.space = named.isNull() ? name : named;
		int components = c.space.isName() && c.space.getName() == "/Pattern" ? 0 : colorSpaceComponents(c.space);
		c.values.assign(size_t(components), 0);
		c.pattern = QPDFObjectHandle::newNull();
	}

	void setColour(Colour& c, std::vector<QPDFObjectHandle>& operands)
	{
		c.values.clear();
		c.pattern = QPDFObjectHandle::newNull();
		for (auto& o : operands)
			if (o.isNumber())
				c.values.push_back(o.getNumericValue());
			else
				c.pattern = resource("/Pattern", o);
	}

	void setDeviceColour(Colour& c, std::vector<QPDFObjectHandle>& operands)
	{
		c.space = deviceColorSpace(operands.size());
		setColour(c, operands);
	}

	void applyExtGState(QPDFObjectHandle gs)
	{
		if (!gs.isDictionary())
			return;
		state.extGStates.push_back(gs);
		if (gs.getKey("/ca").isNumber())
			state.fillAlpha = gs.getKey("/ca").getNumericValue();
		QPDFObjectHandle bm = gs.getKey("/BM").isArray() ? gs.getKey("/BM").getArrayItem(0) : gs.getKey("/BM");
		for (int i = 0; bm.isName() && i < 16; ++i)
			if (bm.getName() == blendModes[i])
				state.blendMode = i + 1;
		if (gs.hasKey("/SMask"))
			state.softMask = !(gs.getKey("/SMask").isName() && gs.getKey("/SMask").getName() == "/None");
		std::vector<QPDFObjectHandle> font = gs.getKey("/Font").isArray() ? gs.getKey("/Font").getArrayAsVector() : std::vector<QPDFObjectHandle>();
		if (font.size() == 2)
			setFont(font[0], n(font, 1));
	}

	void setFont(QPDFObjectHandle dict, double size)
	{
		state.fontSize = size;
		state.fontDict = dict;
		if (!dict.isDictionary())
			return state.font.reset();
		std::shared_ptr<Font>& font = fonts[dict.isIndirect() ? dict.getObjGen() : QPDFObjGen()];
		if (!font || !dict.isIndirect())
			font = std::make_shared<Font>(dict);
		state.font = font;
	}

	void addPathPoint(double x, double y)
	{
		QPDFObjectHandle::Rectangle p(x, y, x, y);
		pathBox = hasPathBox ? unite(pathBox, p) : p;
		hasPathBox = true;
	}

	void clipTo(QPDFObjectHandle::Rectangle box, const std::string& path)
	{
		state.clipOps += matrixText(state.ctm) + " cm " + path + "n " + matrixText(inverse(state.ctm)) + " cm ";
		box = state.ctm.transformRectangle(box);
		if (state.clipped)
			box = QPDFObjectHandle::Rectangle(std::max(box.llx, state.clip.llx), std::max(box.lly, state.clip.lly),
				std::min(box.urx, state.clip.urx), std::min(box.ury, state.clip.ury));
		state.clip = box;
		state.clipped = true;
	}

	void paintPath(const std::string& op)
	{
		if (op != "n" && hasPathBox)
		{
			bool stroke = op == "S" || op == "s" || op == "B" || op == "B*" || op == "b" || op == "b*";
			bool fill = op != "S" && op != "s";
			ElementPtr e = add(KindPath, pathBox);
			e->ops = stateOps(*e, fill, stroke) + pathOps + op;
		}
		if (pendingClip && hasPathBox)
			clipTo(pathBox, pathOps);
		pathOps.clear();
		hasPathBox = pendingClip = false;
	}

	void showText(QPDFObjectHandle text)
	{
		if (!state.font)
			return;
		ElementPtr e = add(KindText, QPDFObjectHandle::Rectangle());
		const Font& font = *state.font;
		double th = state.horizontalScaling / 100;
		e->ops = stateOps(*e, true, true) + "BT " + e->use("/Font", state.fontDict) + " " + num(state.fontSize) + " Tf " +
			num(state.charSpacing) + " Tc " + num(state.wordSpacing) + " Tw " + num(state.horizontalScaling) + " Tz " +
			num(state.leading) + " TL " + num(state.rise) + " Ts " + std::to_string(state.renderingMode) + " Tr " +
			matrixText(tm) + " Tm " + text.unparse() + (text.isArray() ? " TJ" : " Tj") + " ET";
		std::vector<QPDFObjectHandle> items = text.isArray() ? text.getArrayAsVector() : std::vector<QPDFObjectHandle>{text};
		for (auto& item : items)
		{
			if (item.isNumber())
			{
				tm.concat(QPDFMatrix(1, 0, 0, 1, -item.getNumericValue() / 1000 * state.fontSize * th, 0));
				continue;
			}
			std::string bytes = item.isString() ? item.getStringValue() : "";
			size_t step = font.composite ? 2 : 1;
			for (size_t i = 0; i + step <= bytes.size(); i += step)
			{
				uint32_t code = codeOf(bytes.substr(i, step));
				double w = font.widthOf(code);
				QPDFMatrix trm = tm;
				trm.concat(QPDFMatrix(state.fontSize * th, 0, 0, state.fontSize, 0, state.rise));
				GlyphData g{font.textOf(code), 0, 0, 0, 0};
				trm.transform(0, 0, g.x, g.y);
				trm.transform(w, 0, g.endX, g.endY);
				e->glyphs.push_back(g);
				QPDFObjectHandle::Rectangle box = trm.transformRectangle(QPDFObjectHandle::Rectangle(0, font.descent, w, font.ascent));
				e->box = e->glyphs.size() == 1 ? box : unite(e->box, box);
				double advance = w * state.fontSize + state.charSpacing + (step == 1 && code == 32 ? state.wordSpacing : 0);
				tm.concat(QPDFMatrix(1, 0, 0, 1, advance * th, 0));
			}
		}
		if (e->glyphs.empty())
			elements.pop_back();
	}

	void nextLine(double tx, double ty)
	{
		tlm.concat(QPDFMatrix(1, 0, 0, 1, tx, ty));
		tm = tlm;
	}

	void draw(QPDFObjectHandle name)
	{
		QPDFObjectHandle x = resource("/XObject", name);
		if (!x.isStream())
			return;
		QPDFObjectHandle dict = x.getDict();
		std::string subtype = dict.getKey("/Subtype").isName() ? dict.getKey("/Subtype").getName() : "";
		if (subtype == "/Image")
		{
			bool mask = dict.getKey("/ImageMask").isBool() && dict.getKey("/ImageMask").getBoolValue();
			ElementPtr e = add(mask ? KindImageMask : KindImage, QPDFObjectHandle::Rectangle(0, 0, 1, 1));
			e->object = x;
			e->ops = stateOps(*e, mask, false) + e->use("/XObject", x) + " Do";
			if (mask)
				e->paint = paintOf(state.fill);
		}
		else if (subtype == "/Form" && dict.getKey("/BBox").isRectangle() && !openForms.count(x.getObjGen()))
		{
			QPDFMatrix matrix = dict.getKey("/Matrix").isMatrix() ? QPDFMatrix(dict.getKey("/Matrix").getArrayAsMatrix()) : QPDFMatrix();
			bool safe = !dict.getKey("/Group").isDictionary() && !state.softMask;
			if (ungrouping == 3 || (ungrouping == 2 && safe))
				return ungroup(x, matrix);
			ElementPtr e = add(KindGroup, matrix.transformRectangle(rectangleOf(dict.getKey("/BBox"))));
			e->object = x;
			e->ops = stateOps(*e, true, true) + e->use("/XObject", x) + " Do";
		}
	}

	void ungroup(QPDFObjectHandle form, const QPDFMatrix& matrix)
	{
		State outer = state;
		std::vector<State> outerSaved;
		outerSaved.swap(saved);
		QPDFObjectHandle outerResources = resources;
		state.ctm.concat(matrix);
		QPDFObjectHandle::Rectangle b = rectangleOf(form.getDict().getKey("/BBox"));
		clipTo(b, num(b.llx) + " " + num(b.lly) + " " + num(b.urx - b.llx) + " " + num(b.ury - b.lly) + " re W ");
		if (form.getDict().getKey("/Resources").isDictionary())
			resources = form.getDict().getKey("/Resources");
		openForms.insert(form.getObjGen());
		parse(form);
		openForms.erase(form.getObjGen());
		resources = outerResources;
		saved.swap(outerSaved);
		state = outer;
	}

	Paint paintOf(Colour c)
	{
		Paint p;
		p.doc = doc;
		p.colorSpace = c.space;
		p.color = c.values;
		p.hasTransparency = state.fillAlpha < 1 || state.blendMode != 1;
		p.transparency.alpha = state.fillAlpha;
		p.transparency.blendMode = state.blendMode;
		return p;
	}

	void shade(QPDFObjectHandle name)
	{
		QPDFObjectHandle shading = resource("/Shading", name);
		if (!shading.isDictionary() && !shading.isStream())
			return;
		QPDFObjectHandle bbox = shading.isStream() ? shading.getDict().getKey("/BBox") : shading.getKey("/BBox");
		QPDFObjectHandle::Rectangle box = bbox.isRectangle() ? rectangleOf(bbox)
																 : inverse(state.ctm).transformRectangle(state.clipped ? state.clip : area);
		ElementPtr e = add(KindShading, box);
		e->object = shading;
		// sh paints everything inside the clip: the element keeps its box as its clip.
		e->ops = stateOps(*e, false, false) + num(box.llx) + " " + num(box.lly) + " " + num(box.urx - box.llx) + " " +
			num(box.ury - box.lly) + " re W n " + e->use("/Shading", shading) + " sh";
	}

	void op(const std::string& op, std::vector<QPDFObjectHandle>& o)
	{
		if (!inlineImage.empty() || op == "BI")
			return inlineImageOp(op, o);
		if (op == "q")
			saved.push_back(state);
		else if (op == "Q" && !saved.empty())
			state = saved.back(), saved.pop_back();
		else if (op == "cm")
			state.ctm.concat(matrixOf(o));
		else if (op == "w" || op == "J" || op == "j" || op == "M" || op == "d" || op == "ri" || op == "i")
			state.parameters[op] = operandText(o);
		else if (op == "gs" && !o.empty())
			applyExtGState(resource("/ExtGState", o[0]));
		else if ((op == "cs" || op == "CS") && !o.empty())
			setSpace(op == "cs" ? state.fill : state.stroke, o[0]);
		else if (op == "sc" || op == "scn")
			setColour(state.fill, o);
		else if (op == "SC" || op == "SCN")
			setColour(state.stroke, o);
		else if (op == "g" || op == "rg" || op == "k")
			setDeviceColour(state.fill, o);
		else if (op == "G" || op == "RG" || op == "K")
			setDeviceColour(state.stroke, o);
		else if (op == "m" || op == "l" || op == "c" || op == "v" || op == "y" || op == "re" || op == "h")
		{
			pathOps += operandText(o) + op + " ";
			if (op == "re")
				addPathPoint(n(o, 0), n(o, 1)), addPathPoint(n(o, 0) + n(o, 2), n(o, 1) + n(o, 3));
			else
				for (size_t i = 0; i + 1 < o.size(); i += 2)
					addPathPoint(n(o, i), n(o, i + 1));
		}
		else if (op == "W" || op == "W*")
			pendingClip = true, pathOps += op + " ";
		else if (op == "S" || op == "s" || op == "f" || op == "F" || op == "f*" || op == "B" || op == "B*" || op == "b" ||
			op == "b*" || op == "n")
			paintPath(op);
		else if (op == "BT")
			tm = tlm = QPDFMatrix();
		else if (op == "Tc")
			state.charSpacing = n(o, 0);
		else if (op == "Tw")
			state.wordSpacing = n(o, 0);
		else if (op == "Tz")
			state.horizontalScaling = n(o, 0);
		else if (op == "TL")
			state.leading = n(o, 0);
		else if (op == "Ts")
			state.rise = n(o, 0);
		else if (op == "Tr")
			state.renderingMode = int(n(o, 0));
		else if (op == "Tf" && !o.empty())
			setFont(resource("/Font", o[0]), n(o, 1));
		else if (op == "Tm")
			tm = tlm = matrixOf(o);
		else if (op == "Td" || op == "TD")
		{
			if (op == "TD")
				state.leading = -n(o, 1);
			nextLine(n(o, 0), n(o, 1));
		}
		else if (op == "T*" || op == "'" || op == "\"")
		{
			if (op == "\"")
				state.wordSpacing = n(o, 0), state.charSpacing = n(o, 1);
			nextLine(0, -state.leading);
			if (op != "T*" && !o.empty())
				showText(o.back());
		}
		else if ((op == "Tj" || op == "TJ") && !o.empty())
			showText(o[0]);
		else if (op == "Do" && !o.empty())
			draw(o[0]);
		else if (op == "sh" && !o.empty())
			shade(o[0]);
	}

	// An inline image (BI key value ... ID data EI) comes as an element of the other kind.
	void inlineImageOp(const std::string& op, std::vector<QPDFObjectHandle>& o)
	{
		if (op == "BI")
			inlineImage.assign(1, QPDFObjectHandle::newNull());
		else if (op == "ID")
			inlineImage.insert(inlineImage.end(), o.begin(), o.end());
		else if (op == "EI")
		{
			ElementPtr e = add(KindOther, QPDFObjectHandle::Rectangle(0, 0, 1, 1));
			std::vector<QPDFObjectHandle> entries(inlineImage.begin() + 1, inlineImage.end());
			std::string data = !o.empty() && o[0].isInlineImage() ? o[0].getInlineImageValue() : "";
			e->ops = stateOps(*e, true, false) + "BI " + operandText(entries) + "ID " + data + "\nEI";
			inlineImage.clear();
		}
	}
};

// ---- handles

struct ExtractorObject : Object
{
	DocPtr doc;
	QPDFObjectHandle owner;
	int32_t ungrouping = 1; // UngroupingSelection.None
};

struct ElementObject : Object
{
	ElementPtr element;
	explicit ElementObject(ElementPtr e) : element(std::move(e)) {}
	bool equals(const Object* other) const override
	{
		auto o = dynamic_cast<const ElementObject*>(other);
		return o && o->element == element;
	}
	size_t hash() const override { return std::hash<const void*>()(element.get()); }
};

struct GlyphObject : Object
{
	ElementPtr element;
	size_t index;
};

// Iterates over an extractor's elements or a text element's glyphs.
struct IteratorObject : Object
{
	std::vector<ElementPtr> elements;
	ElementPtr text;
	long index = -1;
	long count() const { return long(text ? text->glyphs.size() : elements.size()); }
};

Element& elementOf(void* handle, int kind = -1)
{
	Element& e = *get<ElementObject>(handle, "content element").element;
	checkOpen(e.doc);
	if (kind >= 0 && e.kind != kind)
		fail(IllegalArgument, "The content element is not of the expected kind.");
	return e;
}

IteratorObject& iteratorAt(void* handle)
{
	IteratorObject& it = get<IteratorObject>(handle, "iterator");
	if (it.index < 0 || it.index >= it.count())
		fail(IllegalState, "The iterator is not on an item.");
	return it;
}

int32_t moveNext(void* handle)
{
	IteratorObject& it = get<IteratorObject>(handle, "iterator");
	if (it.index + 1 >= it.count())
		return 0;
	++it.index;
	return 1;
}

const GlyphData& glyphOf(void* handle, Point* position)
{
	GlyphObject& g = get<GlyphObject>(handle, "glyph");
	checkOpen(g.element->doc);
	const GlyphData& data = g.element->glyphs[g.index];
	g.element->transform.transform(data.x, data.y, position->x, position->y);
	return data;
}

ElementPtr copyElement(void* document, void* element)
{
	DocPtr target = docOf(document, "target document");
	const Element& e = elementOf(element);
	auto c = std::make_shared<Element>(e);
	c->doc = target;
	for (auto& r : c->resources)
		r.second = copyForeign(target, e.doc, r.second);
	c->object = copyForeign(target, e.doc, e.object);
	c->paint.doc = target;
	c->paint.colorSpace = copyForeign(target, e.doc, e.paint.colorSpace);
	return c;
}
} // namespace

// ---- ContentExtractor

PTX_API void* PtxPdfContent_ContentExtractor_New(void* content)
{
	return guard<void*>(nullptr, [&]() -> void* {
		ContentObject& c = get<ContentObject>(content, "content");
		checkOpen(c.doc);
		auto x = new ExtractorObject;
		x->doc = c.doc;
		x->owner = c.owner;
		return x;
	});
}

PTX_API int32_t PtxPdfContent_ContentExtractor_GetUngrouping(void* handle)
{
	return guard<int32_t>(0, [&]() -> int32_t { return get<ExtractorObject>(handle, "content extractor").ungrouping; });
}

PTX_API int32_t PtxPdfContent_ContentExtractor_SetUngrouping(void* handle, int32_t ungrouping)
{
	return guard<int32_t>(0, [&]() -> int32_t {
		ExtractorObject& x = get<ExtractorObject>(handle, "content extractor");
		if (ungrouping < 1 || ungrouping > 3)
			fail(IllegalArgument, "The ungrouping selection is not valid.");
		x.ungrouping = ungrouping;
		return 1;
	});
}

PTX_API void* PtxPdfContent_ContentExtractor_GetIterator(void* handle)
{
	return guard<void*>(nullptr, [&]() -> void* {
		ExtractorObject& x = get<ExtractorObject>(handle, "content extractor");
		checkOpen(x.doc);
		auto it = std::make_unique<IteratorObject>();
		it->elements = Extractor(x.doc, x.ungrouping).run(x.owner);
		return it.release();
	});
}

PTX_API int32_t PtxPdfContent_ContentExtractorIterator_MoveNext(void* handle)
{
	return guard<int32_t>(0, [&]() -> int32_t { return moveNext(handle); });
}

PTX_API void* PtxPdfContent_ContentExtractorIterator_GetValue(void* handle)
{
	return guard<void*>(nullptr, [&]() -> void* {
		IteratorObject& it = iteratorAt(handle);
		return new ElementObject(it.elements[size_t(it.index)]);
	});
}

// ---- ContentElement

PTX_API int32_t PtxPdfContent_ContentElement_GetType(void* handle)
{
	return guard<int32_t>(-1, [&]() -> int32_t { return elementOf(handle).kind; });
}

PTX_API int32_t PtxPdfContent_ContentElement_GetBoundingBox(void* handle, Rectangle* box)
{
	return guard<int32_t>(0, [&]() -> int32_t {
		const Element& e = elementOf(handle);
		QPDFObjectHandle::Rectangle r = e.transform.transformRectangle(e.box);
		*box = Rectangle{r.llx, r.lly, r.urx, r.ury};
		return 1;
	});
}

PTX_API int32_t PtxPdfContent_ContentElement_GetTransform(void* handle, AffineTransform* transform)
{
	return guard<int32_t>(0, [&]() -> int32_t {
		const QPDFMatrix& m = elementOf(handle).transform;
		*transform = AffineTransform{m.a, m.b, m.c, m.d, m.e, m.f};
		return 1;
	});
}

PTX_API int32_t PtxPdfContent_ContentElement_SetTransform(void* handle, const AffineTransform* transform)
{
	return guard<int32_t>(0, [&]() -> int32_t {
		Element& e = elementOf(handle);
		if (!transform)
			fail(IllegalArgument, "The transform must not be null.");
		e.transform = QPDFMatrix(transform->a, transform->b, transform->c, transform->d, transform->e, transform->f);
		return 1;
	});
}

PTX_API void* PtxPdfContent_ContentElement_Copy(void* targetDocument, void* element)
{
	return guard<void*>(nullptr, [&]() -> void* { return new ElementObject(copyElement(targetDocument, element)); });
}

// ---- TextElement and Glyph

PTX_API void* PtxPdfContent_TextElement_GetIterator(void* handle)
{
	return guard<void*>(nullptr, [&]() -> void* {
		auto it = new IteratorObject;
		it->text = get<ElementObject>(handle, "text element").element;
		elementOf(handle, KindText);
		return it;
	});
}

PTX_API int32_t PtxPdfContent_TextElementIterator_MoveNext(void* handle)
{
	return guard<int32_t>(0, [&]() -> int32_t { return moveNext(handle); });
}

PTX_API void* PtxPdfContent_TextElementIterator_GetValue(void* handle)
{
	return guard<void*>(nullptr, [&]() -> void* {
		IteratorObject& it = iteratorAt(handle);
		auto g = new GlyphObject;
		g->element = it.text;
		g->index = size_t(it.index);
		return g;
	});
}

PTX_API size_t PtxPdfContent_Glyph_GetTextW(void* handle, char16_t* buffer, size_t size)
{
	return guard<size_t>(0, [&]() -> size_t {
		Point position;
		return putString(glyphOf(handle, &position).text, buffer, size);
	});
}

PTX_API int32_t PtxPdfContent_Glyph_GetPosition(void* handle, Point* position)
{
	return guard<int32_t>(0, [&]() -> int32_t {
		glyphOf(handle, position);
		return 1;
	});
}

PTX_API double PtxPdfContent_Glyph_GetWidth(void* handle)
{
	return guard<double>(-1, [&]() -> double {
		Point start, end;
		const GlyphData& g = glyphOf(handle, &start);
		get<GlyphObject>(handle).element->transform.transform(g.endX, g.endY, end.x, end.y);
		return std::hypot(end.x - start.x, end.y - start.y);
	});
}

// ---- ImageElement, ImageMaskElement and GroupElement

PTX_API void* PtxPdfContent_ImageElement_GetImage(void* handle)
{
	return guard<void*>(nullptr, [&]() -> void* {
		const Element& e = elementOf(handle, KindImage);
		return new PdfObject(e.doc, e.object);
	});
}

PTX_API void* PtxPdfContent_ImageMaskElement_GetImageMask(void* handle)
{
	return guard<void*>(nullptr, [&]() -> void* {
		const Element& e = elementOf(handle, KindImageMask);
		return new PdfObject(e.doc, e.object);
	});
}

PTX_API void* PtxPdfContent_ImageMaskElement_GetPaint(void* handle)
{
	return guard<void*>(nullptr, [&]() -> void* {
		auto p = new PaintObject;
		p->paint = elementOf(handle, KindImageMask).paint;
		return p;
	});
}

PTX_API void* PtxPdfContent_GroupElement_GetGroup(void* handle)
{
	return guard<void*>(nullptr, [&]() -> void* {
		const Element& e = elementOf(handle, KindGroup);
		return new PdfObject(e.doc, e.object);
	});
}

PTX_API void* PtxPdfContent_GroupElement_CopyWithoutContent(void* targetDocument, void* groupElement)
{
	return guard<void*>(nullptr, [&]() -> void* {
		elementOf(groupElement, KindGroup);
		ElementPtr c = copyElement(targetDocument, groupElement);
		QPDFObjectHandle form = c->doc->q().newStream(std::string());
		for (auto& entry : c->object.getDict().ditems())
			if (entry.first != "/Length" && entry.first != "/Filter" && entry.first != "/DecodeParms" && entry.first != "/Resources")
				form.getDict().replaceKey(entry.first, entry.second);
		form.getDict().replaceKey("/Resources", QPDFObjectHandle::newDictionary());
		for (auto& r : c->resources)
			if (r.second.isSameObjectAs(c->object))
				r.second = form;
		c->object = form;
		return new ElementObject(c);
	});
}

// ---- ContentGenerator.AppendContentElement

PTX_API int32_t PtxPdfContent_ContentGenerator_AppendContentElement(void* handle, void* element)
{
	return guard<int32_t>(0, [&]() -> int32_t {
		ContentGeneratorObject& g = get<ContentGeneratorObject>(handle, "content generator");
		if (g.closed)
			fail(IllegalState, "The content generator has been closed.");
		const Element& e = elementOf(element);
		checkSameDocument(g.doc, e.doc, "content element");
		std::string ops = e.ops;
		for (size_t i = 0; i < e.resources.size(); ++i)
		{
			std::string placeholder = "\1" + std::to_string(i) + "\2";
			ops.replace(ops.find(placeholder), placeholder.size(), "/" + addResource(g, e.resources[i].first, e.resources[i].second));
		}
		g.operators += "q " + matrixText(e.transform) + " cm " + ops + " Q\n";
		return 1;
	});
}
