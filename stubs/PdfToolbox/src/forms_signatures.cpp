// Stand-in for the native PdfToolbox library: signature fields (Document.SignatureFields), read from the
// AcroForm's /Sig fields and their signature dictionaries (/V). No signature's cryptography is checked.
#include "ptx.h"

using namespace ptx;

namespace
{
// The codes of SignatureField_GetType.
enum SignatureType
{
	Unsigned = 0,
	UsageRightsSignature = 2,
	DocumentSignature = 3,
	DocMdpSignature = 4,
	DocumentTimeStamp = 5,
};

// Collects the terminal /Sig fields below a node, in the order of the field tree.
void collect(QPDFObjectHandle node, std::string type, std::vector<QPDFObjectHandle>& fields, int depth)
{
	if (!node.isDictionary() || depth > 100)
		return;
	if (node.getKey("/FT").isName())
		type = node.getKey("/FT").getName();
	bool terminal = true;
	QPDFObjectHandle kids = node.getKey("/Kids");
	if (kids.isArray())
		for (auto& kid : kids.aitems())
			if (kid.isDictionary() && kid.hasKey("/T"))
			{
				terminal = false;
				collect(kid, type, fields, depth + 1);
			}
	if (terminal && type == "/Sig")
		fields.push_back(node);
}

std::vector<QPDFObjectHandle> signatureFields(QPDF& q)
{
	std::vector<QPDFObjectHandle> fields;
	QPDFObjectHandle top = q.getRoot().getKeyIfDict("/AcroForm").getKeyIfDict("/Fields");
	if (top.isArray())
		for (auto& field : top.aitems())
			collect(field, "", fields, 0);
	return fields;
}

PdfObject& fieldOf(void* handle)
{
	PdfObject& field = get<PdfObject>(handle, "signature field");
	checkOpen(field.doc);
	return field;
}

// The signature dictionary of a signed field.
QPDFObjectHandle signatureOf(void* handle)
{
	QPDFObjectHandle v = fieldOf(handle).oh.getKey("/V");
	if (!v.isDictionary())
		fail(IllegalState, "The signature field is not signed.");
	return v;
}

// The /TransformParams of the signature's DocMDP reference, null if it has none.
QPDFObjectHandle docMdpParams(QPDFObjectHandle signature)
{
	QPDFObjectHandle references = signature.getKey("/Reference");
	if (references.isArray())
		for (auto& reference : references.aitems())
			if (reference.isDictionary() && reference.getKey("/TransformMethod").isNameAndEquals("/DocMDP"))
				return reference.getKey("/TransformParams").isDictionary() ? reference.getKey("/TransformParams")
																		  : QPDFObjectHandle::newDictionary();
	return QPDFObjectHandle::newNull();
}

int signatureType(PdfObject& field)
{
	QPDFObjectHandle v = field.oh.getKey("/V");
	if (!v.isDictionary())
		return Unsigned;
	if (v.getKey("/Type").isNameAndEquals("/DocTimeStamp"))
		return DocumentTimeStamp;
	QPDFObjectHandle perms = field.doc->q().getRoot().getKey("/Perms");
	if (perms.getKeyIfDict("/DocMDP").isSameObjectAs(v) || !docMdpParams(v).isNull())
		return DocMdpSignature;
	if (perms.getKeyIfDict("/UR3").isSameObjectAs(v))
		return UsageRightsSignature;
	return DocumentSignature;
}

size_t getText(void* handle, const char* key, char16_t* buffer, size_t size)
{
	return guard<size_t>(0, [&]() -> size_t {
		QPDFObjectHandle value = signatureOf(handle).getKey(key);
		return value.isString() ? putString(textOf(value), buffer, size) : 0;
	});
}

struct SignatureFieldListObject : Object
{
	DocPtr doc;
};

SignatureFieldListObject& listOf(void* handle)
{
	SignatureFieldListObject& list = get<SignatureFieldListObject>(handle, "signature field list");
	checkOpen(list.doc);
	return list;
}
} // namespace

PTX_API void* PtxPdf_Document_GetSignatureFields(void* document)
{
	return guard<void*>(nullptr, [&]() -> void* {
		auto list = new SignatureFieldListObject;
		list->doc = docOf(document);
		return list;
	});
}

PTX_API int32_t PtxPdfForms_SignatureFieldList_GetCount(void* handle)
{
	return guard<int32_t>(-1, [&]() -> int32_t { return int32_t(signatureFields(listOf(handle).doc->q()).size()); });
}

PTX_API void* PtxPdfForms_SignatureFieldList_Get(void* handle, int32_t index)
{
	return guard<void*>(nullptr, [&]() -> void* {
		SignatureFieldListObject& list = listOf(handle);
		auto fields = signatureFields(list.doc->q());
		if (index < 0 || size_t(index) >= fields.size())
			fail(ItemNotFound, "The signature field index is out of range.");
		return new PdfObject(list.doc, fields[size_t(index)]);
	});
}

PTX_API int32_t PtxPdfForms_SignatureField_GetType(void* handle)
{
	return guard<int32_t>(-1, [&]() -> int32_t { return signatureType(fieldOf(handle)); });
}

PTX_API int32_t PtxPdfForms_SignedSignatureField_GetType(void* handle)
{
	return guard<int32_t>(-1, [&]() -> int32_t { return signatureType(fieldOf(handle)) - 1; });
}

PTX_API int32_t PtxPdfForms_Signature_GetType(void* handle)
{
	return guard<int32_t>(-1, [&]() -> int32_t { return signatureType(fieldOf(handle)) - 2; });
}

// Visible: a widget with an area that is neither hidden nor NoView.
PTX_API int32_t PtxPdfForms_SignatureField_IsVisible(void* handle)
{
	return guard<int32_t>(0, [&]() -> int32_t {
		QPDFObjectHandle field = fieldOf(handle).oh;
		std::vector<QPDFObjectHandle> widgets;
		if (field.getKey("/Subtype").isNameAndEquals("/Widget"))
			widgets.push_back(field);
		else if (field.getKey("/Kids").isArray())
			widgets = field.getKey("/Kids").getArrayAsVector();
		for (auto& widget : widgets)
		{
			QPDFObjectHandle flags = widget.getKey("/F");
			if (!widget.getKey("/Rect").isRectangle() || (flags.isInteger() && (flags.getIntValue() & (2 | 32))))
				continue;
			Rectangle r = toRectangle(widget.getKey("/Rect"));
			if (r.right > r.left && r.top > r.bottom)
				return 1;
		}
		return 0;
	});
}

PTX_API size_t PtxPdfForms_SignedSignatureField_GetNameW(void* handle, char16_t* buffer, size_t size)
{
	return getText(handle, "/Name", buffer, size);
}

PTX_API int32_t PtxPdfForms_SignedSignatureField_GetDate(void* handle, Date* date)
{
	return guard<int32_t>(0, [&]() -> int32_t {
		QPDFObjectHandle m = signatureOf(handle).getKey("/M");
		if (!date)
			fail(IllegalArgument, "The date must not be null.");
		return m.isString() && parsePdfDate(m.getStringValue(), date);
	});
}

PTX_API size_t PtxPdfForms_Signature_GetLocationW(void* handle, char16_t* buffer, size_t size)
{
	return getText(handle, "/Location", buffer, size);
}

PTX_API size_t PtxPdfForms_Signature_GetReasonW(void* handle, char16_t* buffer, size_t size)
{
	return getText(handle, "/Reason", buffer, size);
}

PTX_API size_t PtxPdfForms_Signature_GetContactInfoW(void* handle, char16_t* buffer, size_t size)
{
	return getText(handle, "/ContactInfo", buffer, size);
}

// The DocMDP /P: 1 no changes, 2 form filling (the default), 3 annotations.
PTX_API int32_t PtxPdfForms_DocMdpSignature_GetPermissions(void* handle)
{
	return guard<int32_t>(0, [&]() -> int32_t {
		QPDFObjectHandle params = docMdpParams(signatureOf(handle));
		if (params.isNull())
			fail(IllegalState, "The signature has no DocMDP transform parameters.");
		QPDFObjectHandle p = params.getKey("/P");
		return p.isInteger() && p.getIntValue() >= 1 && p.getIntValue() <= 3 ? p.getIntValueAsInt() : 2;
	});
}
