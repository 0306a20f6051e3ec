// Stand-in for the native PdfToolbox library: the core (errors, handles, strings, streams, dates),
// the Sdk entry points and the quadrilateral list.
#include "ptx.h"

#include <qpdf/QUtil.hh>

#include <algorithm>
#include <cstdio>
#include <cstring>
#include <ctime>

namespace ptx
{
namespace
{
thread_local int lastCode = 0;
thread_local std::string lastMessage;
} // namespace

void fail(int code, const std::string& message)
{
	throw Failure{code, message};
}

void setError(int code, const std::string& message)
{
	lastCode = code;
	lastMessage = message;
}

std::recursive_mutex& lock()
{
	static std::recursive_mutex m;
	return m;
}

// ---- strings

std::string toUtf8(const std::u16string& s)
{
	std::string out;
	for (size_t i = 0; i < s.size(); ++i)
	{
		uint32_t c = s[i];
		if (c >= 0xD800 && c < 0xDC00 && i + 1 < s.size() && s[i + 1] >= 0xDC00 && s[i + 1] < 0xE000)
			c = 0x10000 + ((c - 0xD800) << 10) + (s[++i] - 0xDC00);
		out += QUtil::toUTF8(c);
	}
	return out;
}

std::string toUtf8(const char16_t* s)
{
	return s ? toUtf8(std::u16string(s)) : std::string();
}

std::u16string toUtf16(const std::string& utf8)
{
	std::u16string out;
	for (size_t i = 0; i < utf8.size();)
	{
		unsigned char b = utf8[i];
		uint32_t c;
		int n;
		if (b < 0x80)
			c = b, n = 1;
		else if ((b >> 5) == 6)
			c = b & 0x1F, n = 2;
		else if ((b >> 4) == 14)
			c = b & 0x0F, n = 3;
		else
			c = b & 0x07, n = 4;
		for (int k = 1; k < n && i + k < utf8.size(); ++k)
			c = (c << 6) | (utf8[i + k] & 0x3F);
		i += n;
		if (c >= 0x10000)
		{
			c -= 0x10000;
			out += char16_t(0xD800 + (c >> 10));
			out += char16_t(0xDC00 + (c & 0x3FF));
		}
		else
			out += char16_t(c);
	}
	return out;
}

size_t putString(const std::string& utf8, char16_t* buffer, size_t size)
{
	std::u16string s = toUtf16(utf8);
	if (buffer && size > 0)
	{
		size_t n = std::min(s.size(), size - 1);
		std::memcpy(buffer, s.data(), n * sizeof(char16_t));
		buffer[n] = 0;
	}
	return s.size() + 1;
}

std::string textOf(QPDFObjectHandle o)
{
	return o.isString() ? o.getUTF8Value() : std::string();
}

QPDFObjectHandle textString(const std::string& utf8)
{
	return QPDFObjectHandle::newUnicodeString(utf8);
}

// ---- streams

std::string readAll(const StreamDescriptor* d)
{
	if (!d || !d->read)
		fail(IllegalArgument, "The stream must not be null.");
	std::string out;
	std::vector<char> buffer(1 << 16);
	bool ok = true;
	for (;;)
	{
		int64_t n = d->read(d->context, buffer.data(), int64_t(buffer.size()));
		if (n < 0)
			ok = false;
		if (n <= 0)
			break;
		out.append(buffer.data(), size_t(n));
	}
	if (d->release)
		d->release(d->context);
	if (!ok)
		fail(IO, "Reading the stream failed.");
	return out;
}

namespace
{
struct Bytes
{
	std::string data;
	size_t position = 0;
};
int64_t bytesRead(void* c, void* buffer, int64_t size)
{
	Bytes* b = static_cast<Bytes*>(c);
	size_t n = std::min(size_t(size), b->data.size() - std::min(b->position, b->data.size()));
	std::memcpy(buffer, b->data.data() + b->position, n);
	b->position += n;
	return int64_t(n);
}
int32_t bytesWrite(void*, const void*, int64_t)
{
	return 0;
}
int32_t bytesSeek(void* c, int64_t position)
{
	Bytes* b = static_cast<Bytes*>(c);
	if (position < 0 || size_t(position) > b->data.size())
		return 0;
	b->position = size_t(position);
	return 1;
}
int64_t bytesTell(void* c)
{
	return int64_t(static_cast<Bytes*>(c)->position);
}
int64_t bytesLength(void* c)
{
	return int64_t(static_cast<Bytes*>(c)->data.size());
}
void bytesRelease(void* c)
{
	delete static_cast<Bytes*>(c);
}
} // namespace

void fillStream(StreamDescriptor* d, std::string bytes)
{
	if (!d)
		fail(IllegalArgument, "The stream descriptor must not be null.");
	Bytes* b = new Bytes;
	b->data = std::move(bytes);
	*d = StreamDescriptor{bytesRead, bytesWrite, bytesSeek, bytesTell, bytesLength, bytesRelease, b};
}

OutputStream::OutputStream(const StreamDescriptor* descriptor)
{
	if (!descriptor || !descriptor->write)
		fail(IllegalArgument, "The stream must not be null.");
	d = *descriptor;
}

OutputStream::~OutputStream()
{
	if (d.release)
		d.release(d.context);
}

void OutputStream::write(const unsigned char* data, size_t size)
{
	if (size && !d.write(d.context, data, int64_t(size)))
		fail(IO, "Writing the output stream failed.");
}

// ---- dates

bool parsePdfDate(const std::string& text, Date* date)
{
	std::string s = text.compare(0, 2, "D:") == 0 ? text.substr(2) : text;
	auto num = [&](size_t at, size_t len, int fallback) {
		if (s.size() < at + len)
			return fallback;
		int v = 0;
		for (size_t i = at; i < at + len; ++i)
		{
			if (s[i] < '0' || s[i] > '9')
				return fallback;
			v = v * 10 + (s[i] - '0');
		}
		return v;
	};
	if (s.size() < 4 || num(0, 4, -1) < 0)
		return false;
	*date = Date{num(0, 4, 0), num(4, 2, 1), num(6, 2, 1), num(8, 2, 0), num(10, 2, 0), num(12, 2, 0), 0};
	if (s.size() > 14 && (s[14] == '+' || s[14] == '-'))
	{
		int minutes = num(15, 2, 0) * 60 + num(18, 2, 0);
		date->offsetMinutes = s[14] == '-' ? -minutes : minutes;
	}
	return true;
}

std::string formatPdfDate(const Date& d)
{
	char buffer[64];
	int offset = d.offsetMinutes < 0 ? -d.offsetMinutes : d.offsetMinutes;
	if (d.offsetMinutes == 0)
		std::snprintf(buffer, sizeof buffer, "D:%04d%02d%02d%02d%02d%02dZ", d.year, d.month, d.day, d.hour, d.minute, d.second);
	else
		std::snprintf(buffer, sizeof buffer, "D:%04d%02d%02d%02d%02d%02d%c%02d'%02d'", d.year, d.month, d.day, d.hour,
			d.minute, d.second, d.offsetMinutes < 0 ? '-' : '+', offset / 60, offset % 60);
	return buffer;
}

std::string nowPdfDate()
{
	std::time_t t = std::time(nullptr);
	std::tm utc;
	gmtime_r(&t, &utc);
	return formatPdfDate(Date{utc.tm_year + 1900, utc.tm_mon + 1, utc.tm_mday, utc.tm_hour, utc.tm_min, utc.tm_sec, 0});
}

// ---- geometry

Rectangle toRectangle(QPDFObjectHandle array)
{
	if (!array.isRectangle())
		fail(Corrupt, "A rectangle is missing or malformed.");
	QPDFObjectHandle::Rectangle r = array.getArrayAsRectangle();
	return Rectangle{std::min(r.llx, r.urx), std::min(r.lly, r.ury), std::max(r.llx, r.urx), std::max(r.lly, r.ury)};
}

QPDFObjectHandle rectangleArray(const Rectangle& r)
{
	return QPDFObjectHandle::newArray(QPDFObjectHandle::Rectangle(r.left, r.bottom, r.right, r.top));
}

// ---- handles

bool DocumentObject::equals(const Object* other) const
{
	auto o = dynamic_cast<const DocumentObject*>(other);
	return o && o->doc == doc;
}

size_t DocumentObject::hash() const
{
	return std::hash<const void*>()(doc.get());
}

bool PdfObject::equals(const Object* other) const
{
	auto o = dynamic_cast<const PdfObject*>(other);
	return o && o->doc == doc && o->oh.isSameObjectAs(oh);
}

size_t PdfObject::hash() const
{
	return std::hash<const void*>()(doc.get()) ^ size_t(oh.getObjectID());
}

DocPtr docOf(void* documentHandle, const char* what)
{
	DocPtr doc = get<DocumentObject>(documentHandle, what).doc;
	checkOpen(doc);
	return doc;
}

void checkOpen(const DocPtr& doc)
{
	if (!doc || doc->closed)
		fail(IllegalState, "The document has been closed.");
}

QPDFObjectHandle copyForeign(const DocPtr& target, const DocPtr& source, QPDFObjectHandle object)
{
	if (!object.isInitialized() || object.isNull() || (object.isIndirect() && target == source))
		return object;
	if (object.isIndirect())
	{
		if (std::find(target->sources.begin(), target->sources.end(), source) == target->sources.end())
			target->sources.push_back(source);
		return target->q().copyForeignObject(object);
	}
	if (object.isArray())
	{
		QPDFObjectHandle a = QPDFObjectHandle::newArray();
		for (auto& item : object.aitems())
			a.appendItem(copyForeign(target, source, item));
		return a;
	}
	if (object.isDictionary())
	{
		QPDFObjectHandle d = QPDFObjectHandle::newDictionary();
		for (auto& entry : object.ditems())
			d.replaceKey(entry.first, copyForeign(target, source, entry.second));
		return d;
	}
	return object.shallowCopy();
}

std::string addResource(ContentGeneratorObject& generator, const std::string& category, QPDFObjectHandle value)
{
	QPDFObjectHandle owner = generator.owner;
	QPDFObjectHandle holder = owner.isStream() ? owner.getDict() : owner;
	if (!holder.getKey("/Resources").isDictionary())
		holder.replaceKey("/Resources", QPDFObjectHandle::newDictionary());
	QPDFObjectHandle resources = holder.getKey("/Resources");
	if (!resources.getKey(category).isDictionary())
		resources.replaceKey(category, QPDFObjectHandle::newDictionary());
	QPDFObjectHandle entries = resources.getKey(category);
	for (auto& entry : entries.ditems())
		if (entry.second.isSameObjectAs(value) || (!value.isIndirect() && entry.second.unparse() == value.unparse()))
			return entry.first.substr(1);
	std::string prefix = category == "/Font" ? "/F" : category == "/XObject" ? "/X" : category == "/ExtGState" ? "/GS" : "/R";
	std::string name;
	for (int i = 1; entries.hasKey(name = prefix + std::to_string(i)); ++i)
	{
	}
	entries.replaceKey(name, value);
	return name.substr(1);
}

void checkSameDocument(const DocPtr& doc, const DocPtr& other, const char* what)
{
	checkOpen(other);
	if (doc != other)
		fail(IllegalArgument, std::string("The ") + what + " belongs to another document.");
}
} // namespace ptx

using namespace ptx;

PTX_API void Ptx_Release(void* handle)
{
	std::lock_guard<std::recursive_mutex> held(lock());
	delete static_cast<Object*>(handle);
}

PTX_API int32_t Ptx_Equals(void* handle, void* other)
{
	return guard<int32_t>(0, [&]() -> int32_t { return get<Object>(handle).equals(&get<Object>(other)); });
}

PTX_API int32_t Ptx_GetHashCode(void* handle)
{
	return guard<int32_t>(0, [&]() -> int32_t { return int32_t(get<Object>(handle).hash()); });
}

PTX_API int32_t Ptx_GetLastError()
{
	return lastCode;
}

PTX_API size_t Ptx_GetLastErrorMessageW(char16_t* buffer, size_t size)
{
	return lastMessage.empty() ? 0 : putString(lastMessage, buffer, size);
}

PTX_API size_t Ptx_Sdk_GetVersionW(char16_t* buffer, size_t size)
{
	return guard<size_t>(0, [&]() -> size_t { return putString(PTX_VERSION, buffer, size); });
}

PTX_API size_t Ptx_Sdk_GetProducerFullNameW(char16_t* buffer, size_t size)
{
	return guard<size_t>(0, [&]() -> size_t {
		return putString(std::string("PdfToolbox stand-in ") + PTX_VERSION + " (qpdf " + QPDF::QPDFVersion() + ")", buffer, size);
	});
}

// The licence check stays in force: the stand-in has no licence to grant, so it always refuses.
PTX_API int32_t Ptx_Sdk_InitializeW(const char16_t* license, const char16_t* producerSuffix)
{
	return guard<int32_t>(0, [&]() -> int32_t {
		fail(License, "The licence is not valid: the PdfToolbox stand-in accepts no licence key.");
	});
}

PTX_API void* PtxGeomReal_QuadrilateralList_New()
{
	return guard<void*>(nullptr, [&]() -> void* { return new QuadrilateralListObject; });
}

PTX_API int32_t PtxGeomReal_QuadrilateralList_GetCount(void* handle)
{
	return guard<int32_t>(-1, [&]() -> int32_t { return int32_t(get<QuadrilateralListObject>(handle).items.size()); });
}

PTX_API int32_t PtxGeomReal_QuadrilateralList_Get(void* handle, int32_t index, Quadrilateral* value)
{
	return guard<int32_t>(0, [&]() -> int32_t {
		auto& items = get<QuadrilateralListObject>(handle).items;
		if (index < 0 || size_t(index) >= items.size())
			fail(ItemNotFound, "The index is out of range.");
		*value = items[size_t(index)];
		return 1;
	});
}

PTX_API int32_t PtxGeomReal_QuadrilateralList_Add(void* handle, const Quadrilateral* value)
{
	return guard<int32_t>(0, [&]() -> int32_t {
		if (!value)
			fail(IllegalArgument, "The quadrilateral must not be null.");
		get<QuadrilateralListObject>(handle).items.push_back(*value);
		return 1;
	});
}
