// Stand-in for the native PdfToolbox library: images (JPEG kept DCT-encoded, PNG through libpng with
// alpha as a soft mask) and image masks (1-bit images).
#include "content_shared.h"

#include <png.h>

using namespace ptx;

namespace
{
struct Raster
{
	int width = 0, height = 0, components = 0;
	std::string samples; // rows padded to whole bytes
	std::string alpha; // 8-bit, empty when opaque
};

bool isJpeg(const std::string& data)
{
	return data.size() > 3 && data.compare(0, 3, "\xFF\xD8\xFF") == 0;
}

bool isPng(const std::string& data)
{
	return data.size() > 8 && png_sig_cmp(reinterpret_cast<png_const_bytep>(data.data()), 0, 8) == 0;
}

// A PNG of 1-bit samples (gray, or a palette when palette is set), read from its IHDR chunk.
bool isOneBitPng(const std::string& data, bool palette)
{
	return isPng(data) && data.size() > 25 && data[24] == 1 && (data[25] == 0 || (palette && data[25] == 3));
}

int be16(const std::string& d, size_t at)
{
	return (static_cast<unsigned char>(d[at]) << 8) | static_cast<unsigned char>(d[at + 1]);
}

// The JPEG's size and components from its SOF marker; Adobe CMYK JPEGs store inverted values.
QPDFObjectHandle jpegImage(QPDF& q, const std::string& data)
{
	bool adobe = false;
	for (size_t at = 2; at + 4 <= data.size();)
	{
		unsigned char marker = static_cast<unsigned char>(data[at + 1]);
		if (static_cast<unsigned char>(data[at]) != 0xFF)
			break;
		if (marker == 0xFF || marker == 0x01 || (marker >= 0xD0 && marker <= 0xD8))
		{
			at += marker == 0xFF ? 1 : 2;
			continue;
		}
		int length = be16(data, at + 2);
		if (marker == 0xEE && data.compare(at + 4, 5, "Adobe") == 0)
			adobe = true;
		if (marker >= 0xC0 && marker <= 0xCF && marker != 0xC4 && marker != 0xC8 && marker != 0xCC && at + 10 <= data.size())
		{
			int components = static_cast<unsigned char>(data[at + 9]);
			if (components != 1 && components != 3 && components != 4)
				fail(Unsupported, "JPEG images with " + std::to_string(components) + " components are not supported.");
			QPDFObjectHandle image = QPDFObjectHandle::newStream(&q, data);
			QPDFObjectHandle dict = image.getDict();
			dict.replaceKey("/Height", QPDFObjectHandle::newInteger(be16(data, at + 5)));
			dict.replaceKey("/Width", QPDFObjectHandle::newInteger(be16(data, at + 7)));
			dict.replaceKey("/BitsPerComponent", QPDFObjectHandle::newInteger(static_cast<unsigned char>(data[at + 4])));
			dict.replaceKey("/ColorSpace", deviceColorSpace(size_t(components)));
			if (components == 4 && adobe)
				dict.replaceKey("/Decode", QPDFObjectHandle::parse("[1 0 1 0 1 0 1 0]"));
			dict.replaceKey("/Filter", QPDFObjectHandle::newName("/DCTDecode"));
			return image;
		}
		at += 2 + size_t(length);
	}
	fail(Corrupt, "The JPEG image has no frame header.");
}

// Packs 8-bit gray samples into 1-bit rows (dark samples become 0).
std::string packBits(const std::string& gray, int width, int height)
{
	size_t stride = size_t(width + 7) / 8;
	std::string out(stride * size_t(height), '\0');
	for (int y = 0; y < height; ++y)
		for (int x = 0; x < width; ++x)
			if (static_cast<unsigned char>(gray[size_t(y) * size_t(width) + size_t(x)]) >= 128)
				out[size_t(y) * stride + size_t(x / 8)] |= char(0x80 >> (x % 8));
	return out;
}

// Decodes a PNG to 8-bit gray (always when gray is set) or RGB samples and 8-bit alpha.
Raster decodePng(const std::string& data, bool gray = false)
{
	png_image image{};
	image.version = PNG_IMAGE_VERSION;
	if (!png_image_begin_read_from_memory(&image, data.data(), data.size()))
		fail(Corrupt, std::string("The PNG image cannot be read: ") + image.message);
	bool colour = !gray && (image.format & PNG_FORMAT_FLAG_COLOR), alpha = image.format & PNG_FORMAT_FLAG_ALPHA;
	image.format = colour ? (alpha ? PNG_FORMAT_RGBA : PNG_FORMAT_RGB) : (alpha ? PNG_FORMAT_GA : PNG_FORMAT_GRAY);
	Raster r;
	r.width = int(image.width);
	r.height = int(image.height);
	std::string pixels(PNG_IMAGE_SIZE(image), '\0');
	if (!png_image_finish_read(&image, nullptr, &pixels[0], 0, nullptr))
		fail(Corrupt, std::string("The PNG image cannot be read: ") + image.message);
	r.components = colour ? 3 : 1;
	size_t channels = size_t(r.components) + (alpha ? 1 : 0), count = size_t(r.width) * size_t(r.height);
	if (!alpha)
		r.samples = std::move(pixels);
	else
		for (size_t i = 0; i < count; ++i)
		{
			r.samples.append(pixels, i * channels, size_t(r.components));
			r.alpha += pixels[i * channels + channels - 1];
		}
	return r;
}

QPDFObjectHandle imageStream(QPDF& q, int width, int height, int bits, const std::string& samples)
{
	QPDFObjectHandle image = QPDFObjectHandle::newStream(&q, samples);
	QPDFObjectHandle dict = image.getDict();
	dict.replaceKey("/Type", QPDFObjectHandle::newName("/XObject"));
	dict.replaceKey("/Subtype", QPDFObjectHandle::newName("/Image"));
	dict.replaceKey("/Width", QPDFObjectHandle::newInteger(width));
	dict.replaceKey("/Height", QPDFObjectHandle::newInteger(height));
	dict.replaceKey("/BitsPerComponent", QPDFObjectHandle::newInteger(bits));
	return image;
}

void* create(void* document, const StreamDescriptor* stream, const std::function<QPDFObjectHandle(QPDF&, const std::string&)>& make)
{
	return guard<void*>(nullptr, [&]() -> void* {
		DocPtr doc = docOf(document);
		std::string data = readAll(stream);
		if (!isJpeg(data) && !isPng(data))
			fail(Unsupported, "The image format is not supported: only JPEG and PNG images can be read.");
		return new PdfObject(doc, make(doc->q(), data));
	});
}

QPDFObjectHandle imageOf(void* handle, const char* what)
{
	PdfObject& image = get<PdfObject>(handle, what);
	checkOpen(image.doc);
	if (!image.oh.isStream() || !image.oh.getDict().getKey("/Subtype").isNameAndEquals("/Image"))
		fail(IllegalArgument, std::string("The ") + what + " is not an image XObject.");
	return image.oh.getDict();
}

int32_t getSize(void* handle, const char* what, IntSize* size)
{
	return guard<int32_t>(0, [&]() -> int32_t {
		QPDFObjectHandle dict = imageOf(handle, what);
		if (!dict.getKey("/Width").isInteger() || !dict.getKey("/Height").isInteger())
			fail(Corrupt, std::string("The ") + what + " has no valid size.");
		*size = IntSize{int32_t(dict.getKey("/Width").getIntValue()), int32_t(dict.getKey("/Height").getIntValue())};
		return 1;
	});
}
} // namespace

PTX_API void* PtxPdfContent_Image_Create(void* document, const StreamDescriptor* stream)
{
	return create(document, stream, [](QPDF& q, const std::string& data) {
		if (isJpeg(data))
		{
			QPDFObjectHandle image = jpegImage(q, data);
			image.getDict().replaceKey("/Type", QPDFObjectHandle::newName("/XObject"));
			image.getDict().replaceKey("/Subtype", QPDFObjectHandle::newName("/Image"));
			return image;
		}
		Raster r = decodePng(data);
		bool oneBit = isOneBitPng(data, false) && r.alpha.empty();
		QPDFObjectHandle image = imageStream(q, r.width, r.height, oneBit ? 1 : 8, oneBit ? packBits(r.samples, r.width, r.height) : r.samples);
		image.getDict().replaceKey("/ColorSpace", deviceColorSpace(size_t(r.components)));
		if (!r.alpha.empty())
		{
			QPDFObjectHandle mask = imageStream(q, r.width, r.height, 8, r.alpha);
			mask.getDict().replaceKey("/ColorSpace", deviceColorSpace(1));
			image.getDict().replaceKey("/SMask", mask);
		}
		return image;
	});
}

PTX_API void* PtxPdfContent_ImageMask_Create(void* document, const StreamDescriptor* stream)
{
	return create(document, stream, [](QPDF& q, const std::string& data) {
		Raster r = isOneBitPng(data, true) ? decodePng(data, true) : Raster();
		if (r.samples.empty() || !r.alpha.empty())
			fail(IllegalArgument, "An image mask needs an opaque 1-bit image.");
		QPDFObjectHandle mask = imageStream(q, r.width, r.height, 1, packBits(r.samples, r.width, r.height));
		mask.getDict().replaceKey("/ImageMask", QPDFObjectHandle::newBool(true));
		return mask;
	});
}

PTX_API int32_t PtxPdfContent_Image_GetSize(void* handle, IntSize* size)
{
	return getSize(handle, "image", size);
}

PTX_API int32_t PtxPdfContent_ImageMask_GetSize(void* handle, IntSize* size)
{
	return getSize(handle, "image mask", size);
}

PTX_API int32_t PtxPdfContent_Image_GetBitsPerComponent(void* handle)
{
	return guard<int32_t>(0, [&]() -> int32_t {
		QPDFObjectHandle bits = imageOf(handle, "image").getKey("/BitsPerComponent");
		return bits.isInteger() ? int32_t(bits.getIntValue()) : 0;
	});
}

PTX_API void* PtxPdfContent_Image_GetColorSpace(void* handle)
{
	return guard<void*>(nullptr, [&]() -> void* {
		QPDFObjectHandle cs = imageOf(handle, "image").getKey("/ColorSpace");
		if (cs.isNull())
			fail(Unsupported, "The image has no /ColorSpace: its colours come from the JPEG 2000 data, which the stand-in does not read.");
		return new ColorSpaceObject(get<PdfObject>(handle).doc, cs);
	});
}
