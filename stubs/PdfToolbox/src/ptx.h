// Stand-in for the native PdfToolbox library: the core shared by every area
// (handles, the per-thread last error, UTF-16 strings, stream descriptors, dates, geometry, documents).
#pragma once

#include <qpdf/QPDF.hh>
#include <qpdf/QPDFObjectHandle.hh>

#include <cstddef>
#include <cstdint>
#include <functional>
#include <memory>
#include <mutex>
#include <string>
#include <vector>

#define PTX_API extern "C" __attribute__((visibility("default")))

namespace ptx
{
// The error codes; the same numbers as the C# ErrorCode enum.
enum ErrorCode
{
	Success = 0,
	Generic = 1,
	Unsupported = 2,
	IllegalArgument = 3,
	IllegalState = 4,
	ItemNotFound = 5,
	IO = 6,
	Password = 7,
	Corrupt = 8,
	License = 9,
	Conformance = 10,
	Exists = 11,
};

// Thrown inside an entry point; guard() turns it into the last error.
struct Failure
{
	int code;
	std::string message;
};
[[noreturn]] void fail(int code, const std::string& message);
void setError(int code, const std::string& message);
std::recursive_mutex& lock();

// Runs an entry point's body: locks, clears the last error, and turns any exception into
// the last error and the C# side's failure value.
template <class R, class F> R guard(R failValue, F&& body)
{
	std::lock_guard<std::recursive_mutex> held(lock());
	setError(Success, "");
	try
	{
		return body();
	}
	catch (const Failure& e)
	{
		setError(e.code, e.message);
	}
	catch (const QPDFExc& e)
	{
		setError(e.getErrorCode() == qpdf_e_password ? Password : Corrupt, e.what());
	}
	catch (const std::exception& e)
	{
		setError(Generic, e.what());
	}
	return failValue;
}

// ---- strings: C# passes and takes UTF-16; PDF text is handled as UTF-8 here.
std::string toUtf8(const char16_t* s); // NULL gives ""
std::string toUtf8(const std::u16string& s);
std::u16string toUtf16(const std::string& utf8);
// Writes a string getter's result: returns the size in UTF-16 units including the NUL.
size_t putString(const std::string& utf8, char16_t* buffer, size_t size);
// The text of a PDF string (PDFDocEncoding or UTF-16BE) as UTF-8; "" if it is not a string.
std::string textOf(QPDFObjectHandle o);
// A PDF text string for UTF-8 text.
QPDFObjectHandle textString(const std::string& utf8);

// ---- streams: the same struct as the C# NativeStreamDescriptor.
struct StreamDescriptor
{
	int64_t (*read)(void* context, void* buffer, int64_t size);
	int32_t (*write)(void* context, const void* buffer, int64_t size);
	int32_t (*seek)(void* context, int64_t position);
	int64_t (*tell)(void* context);
	int64_t (*length)(void* context);
	void (*release)(void* context);
	void* context;
};
// Reads the whole managed stream from its current position and releases it.
std::string readAll(const StreamDescriptor* d);
// Fills a descriptor with a readable stream over native-owned bytes (C# NativeStream reads it).
void fillStream(StreamDescriptor* d, std::string bytes);
// A managed stream that native keeps past the call and writes to; releases it when destroyed.
class OutputStream
{
public:
	explicit OutputStream(const StreamDescriptor* d);
	~OutputStream();
	void write(const unsigned char* data, size_t size);
private:
	StreamDescriptor d;
};

// ---- dates: the same struct as the C# DateNative; offset in minutes east of UTC.
struct Date
{
	int32_t year, month, day, hour, minute, second, offsetMinutes;
};
bool parsePdfDate(const std::string& text, Date* date); // "D:YYYYMMDDHHmmSSOHH'mm'"
std::string formatPdfDate(const Date& date);
std::string nowPdfDate();

// ---- geometry: the same layouts as the C# structs.
struct Point
{
	double x, y;
};
struct Size
{
	double width, height;
};
struct Rectangle
{
	double left, bottom, right, top;
};
struct AffineTransform
{
	double a, b, c, d, e, f;
};
struct IntSize
{
	int32_t width, height;
};
struct Quadrilateral
{
	Point p1, p2, p3, p4;
};
Rectangle toRectangle(QPDFObjectHandle array); // normalized (left <= right, bottom <= top)
QPDFObjectHandle rectangleArray(const Rectangle& r);

// ---- handles: every handle given to C# is an Object that Ptx_Release deletes.
struct Object
{
	virtual ~Object() = default;
	virtual bool equals(const Object* other) const { return other == this; }
	virtual size_t hash() const { return std::hash<const void*>()(this); }
};

struct QuadrilateralListObject : Object
{
	std::vector<Quadrilateral> items;
};

// A document: the QPDF it reads or builds, and what is written when it is closed.
struct Doc
{
	std::shared_ptr<QPDF> pdf;
	std::string input; // the bytes an opened document was read from (QPDF reads them in place)
	std::unique_ptr<OutputStream> output; // set for created documents
	std::unique_ptr<OutputStream> fdfOutput; // set for CreateWithFdf
	int conformance = 0; // the C# Conformance value; 0 until known
	bool encrypt = false;
	std::string userPassword, ownerPassword;
	int32_t permissions = 0; // the C# Permission bits, when encrypt is set
	bool closed = false;
	// Work done just before a created document is written, added by the areas that need it.
	std::vector<std::function<void(Doc&)>> beforeWrite;
	// Documents objects were copied from: QPDF reads copied stream data from them when this one is written.
	std::vector<std::shared_ptr<Doc>> sources;
	QPDF& q() const { return *pdf; }
};
using DocPtr = std::shared_ptr<Doc>;

struct DocumentObject : Object
{
	DocPtr doc;
	explicit DocumentObject(DocPtr d) : doc(std::move(d)) {}
	bool equals(const Object* other) const override;
	size_t hash() const override;
};

// An object of a document's PDF: pages, annotations, fields, images, groups, fonts, file specs...
// Two handles are equal when they name the same PDF object of the same document.
struct PdfObject : Object
{
	DocPtr doc;
	mutable QPDFObjectHandle oh;
	PdfObject(DocPtr d, QPDFObjectHandle o) : doc(std::move(d)), oh(std::move(o)) {}
	bool equals(const Object* other) const override;
	size_t hash() const override;
};

// The object a handle stands for; fails with IllegalArgument if it is NULL or of another type.
template <class T> T& get(void* handle, const char* what = "argument")
{
	if (!handle)
		fail(IllegalArgument, std::string("The ") + what + " must not be null.");
	T* t = dynamic_cast<T*>(static_cast<Object*>(handle));
	if (!t)
		fail(IllegalArgument, std::string("The ") + what + " is not of the expected type.");
	return *t;
}
// The document of a document handle; fails if it is closed.
DocPtr docOf(void* documentHandle, const char* what = "document");
void checkOpen(const DocPtr& doc);
// Fails with IllegalArgument unless the object belongs to the document.
void checkSameDocument(const DocPtr& doc, const DocPtr& other, const char* what);
// A copy in target of an object of source: indirect objects of another document through
// QPDF::copyForeignObject (the target keeps the source in Doc::sources until it is closed), those of the
// same document as they are, direct arrays and dictionaries item by item.
QPDFObjectHandle copyForeign(const DocPtr& target, const DocPtr& source, QPDFObjectHandle object);
// The target's copy of a source page made by page copying, or null (doc_pagecopy.cpp).
QPDFObjectHandle copiedPage(const DocPtr& target, QPDF& source, QPDFObjectHandle page);

// ---- shared by the content, annotation and navigation areas (defined in paint.cpp).
// A colour space of a document: a name (/DeviceRGB) or an array (indirect for ICC, Separation...).
struct ColorSpaceObject : Object
{
	DocPtr doc;
	mutable QPDFObjectHandle cs;
	ColorSpaceObject(DocPtr d, QPDFObjectHandle c) : doc(std::move(d)), cs(std::move(c)) {}
	bool equals(const Object* other) const override;
	size_t hash() const override;
};
int colorSpaceComponents(QPDFObjectHandle cs);
int colorSpaceType(QPDFObjectHandle cs); // the codes of ColorSpace_GetType
QPDFObjectHandle deviceColorSpace(size_t components); // /DeviceGray, /DeviceRGB or /DeviceCMYK

struct TransparencyObject : Object
{
	double alpha = 1;
	int blendMode = 1; // BlendMode.Normal
};

struct Paint
{
	DocPtr doc;
	QPDFObjectHandle colorSpace;
	std::vector<double> color;
	bool hasTransparency = false;
	TransparencyObject transparency;
};
struct PaintObject : Object
{
	Paint paint;
};
// A Paint for a PDF colour array such as an annotation's /C (0, 1, 3 or 4 numbers); NULL when empty.
void* newPaintFromArray(const DocPtr& doc, QPDFObjectHandle array);
// The numbers of a paint's colour, as a PDF array.
QPDFObjectHandle colorArray(const Paint& paint);

struct FillObject : Object
{
	Paint paint;
	int insideRule = 1; // InsideRule.NonZeroWindingNumber
};
struct StrokeObject : Object
{
	Paint paint;
	double lineWidth = 1;
};

// Paths: straight lines only (PathGenerator has MoveTo, LineTo and CloseSubpath).
struct Subpath
{
	std::vector<Point> points;
	bool closed = false;
};
struct PathData
{
	std::vector<Subpath> subpaths;
};
struct PathObject : Object
{
	std::shared_ptr<PathData> data = std::make_shared<PathData>();
	bool equals(const Object* other) const override;
	size_t hash() const override;
};

// The content of a page or a group (form XObject), for generators and extractors.
struct ContentObject : Object
{
	DocPtr doc;
	mutable QPDFObjectHandle owner; // a page dictionary or a form XObject stream
	ContentObject(DocPtr d, QPDFObjectHandle o) : doc(std::move(d)), owner(std::move(o)) {}
	bool isPage() const { return owner.isDictionary() && !owner.isStream(); }
};

// A content generator: the operators it has written so far go into a new content stream of the
// owner (a page, prepended or appended, or a group's form XObject) when it is closed.
struct ContentGeneratorObject : Object
{
	DocPtr doc;
	mutable QPDFObjectHandle owner;
	bool prepend = false;
	std::string operators;
	bool closed = false;
};
// Puts value into the owner's /Resources under category ("/XObject", "/Font", "/ExtGState",
// "/ColorSpace", "/Shading", "/Pattern") and returns its name there without the slash (reusing the
// name the value already has).
std::string addResource(ContentGeneratorObject& generator, const std::string& category, QPDFObjectHandle value);
} // namespace ptx
