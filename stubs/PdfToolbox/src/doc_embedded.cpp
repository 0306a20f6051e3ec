// Stand-in for the native PdfToolbox library: embedded files (file specifications with an
// embedded file stream), the /EmbeddedFiles name tree, associated files (/AF) and all of them.
#include "doc_shared.h"

#include <qpdf/QPDFEFStreamObjectHelper.hh>
#include <qpdf/QPDFEmbeddedFileDocumentHelper.hh>
#include <qpdf/QPDFFileSpecObjectHelper.hh>
#include <qpdf/QPDFPageObjectHelper.hh>

using namespace ptx;

namespace
{
enum Kind
{
	Plain,
	Associated,
	All
};

struct FileReferenceListObject : Object
{
	DocPtr doc;
	Kind kind;
	FileReferenceListObject(DocPtr d, Kind k) : doc(std::move(d)), kind(k) {}
};

void addOnce(std::vector<QPDFObjectHandle>& files, QPDFObjectHandle file)
{
	if (!file.isDictionary())
		return;
	for (auto& f : files)
		if (f.isSameObjectAs(file))
			return;
	files.push_back(file);
}

void addArray(std::vector<QPDFObjectHandle>& files, QPDFObjectHandle array)
{
	if (array.isArray())
		for (auto& file : array.aitems())
			addOnce(files, file);
}

// The file specifications of a list: the name tree's, the catalog's /AF, or these and the pages'
// /AF and file attachment annotations' /FS.
std::vector<QPDFObjectHandle> filesOf(const FileReferenceListObject& list)
{
	checkOpen(list.doc);
	QPDF& q = list.doc->q();
	std::vector<QPDFObjectHandle> files;
	if (list.kind != Associated)
		for (auto& entry : QPDFEmbeddedFileDocumentHelper(q).getEmbeddedFiles())
			addOnce(files, entry.second->getObjectHandle());
	if (list.kind != Plain)
		addArray(files, q.getRoot().getKey("/AF"));
	if (list.kind == All)
		for (QPDFObjectHandle page : q.getAllPages())
		{
			addArray(files, page.getKey("/AF"));
			for (auto& annot : QPDFPageObjectHelper(page).getAnnotations("/FileAttachment"))
				addOnce(files, annot.getObjectHandle().getKey("/FS"));
		}
	return files;
}

QPDFObjectHandle fileOf(void* handle)
{
	PdfObject& file = get<PdfObject>(handle, "file reference");
	checkOpen(file.doc);
	if (!file.oh.isDictionary())
		fail(IllegalArgument, "The object is not a file specification.");
	return file.oh;
}

// The embedded file stream's dictionary; fails if the file is not embedded.
QPDFObjectHandle streamDictOf(void* handle)
{
	QPDFObjectHandle stream = QPDFFileSpecObjectHelper(fileOf(handle)).getEmbeddedFileStream();
	if (!stream.isStream())
		fail(Corrupt, "The file specification has no embedded file stream.");
	return stream.getDict();
}

size_t putText(QPDFObjectHandle value, char16_t* buffer, size_t size)
{
	return value.isString() ? putString(textOf(value), buffer, size) : value.isName() ? putString(value.getName().substr(1), buffer, size) : 0;
}
} // namespace

// ---- Document

PTX_API void* PtxPdf_Document_GetPlainEmbeddedFiles(void* document)
{
	return guard<void*>(nullptr, [&]() -> void* { return new FileReferenceListObject(docOf(document), Plain); });
}

PTX_API void* PtxPdf_Document_GetAssociatedFiles(void* document)
{
	return guard<void*>(nullptr, [&]() -> void* { return new FileReferenceListObject(docOf(document), Associated); });
}

PTX_API void* PtxPdf_Document_GetAllEmbeddedFiles(void* document)
{
	return guard<void*>(nullptr, [&]() -> void* { return new FileReferenceListObject(docOf(document), All); });
}

// ---- FileReferenceList

PTX_API int32_t PtxPdf_FileReferenceList_GetCount(void* handle)
{
	return guard<int32_t>(-1, [&]() -> int32_t { return int32_t(filesOf(get<FileReferenceListObject>(handle, "list")).size()); });
}

PTX_API void* PtxPdf_FileReferenceList_Get(void* handle, int32_t index)
{
	return guard<void*>(nullptr, [&]() -> void* {
		FileReferenceListObject& list = get<FileReferenceListObject>(handle, "list");
		auto files = filesOf(list);
		if (index < 0 || size_t(index) >= files.size())
			fail(ItemNotFound, "The index is out of range.");
		return new PdfObject(list.doc, files[size_t(index)]);
	});
}

PTX_API int32_t PtxPdf_FileReferenceList_Add(void* handle, void* fileHandle)
{
	return guard<int32_t>(0, [&]() -> int32_t {
		FileReferenceListObject& list = get<FileReferenceListObject>(handle, "list");
		QPDFObjectHandle file = fileOf(fileHandle);
		checkSameDocument(list.doc, get<PdfObject>(fileHandle).doc, "file reference");
		for (auto& f : filesOf(list))
			if (f.isSameObjectAs(file))
				fail(Exists, "The file is already in the list.");
		QPDF& q = list.doc->q();
		if (list.kind == Plain)
		{
			QPDFEmbeddedFileDocumentHelper files(q);
			std::string name = QPDFFileSpecObjectHelper(file).getFilename();
			if (files.getEmbeddedFile(name))
				fail(Exists, "An embedded file named '" + name + "' already exists.");
			files.replaceEmbeddedFile(name, QPDFFileSpecObjectHelper(file));
		}
		else if (list.kind == Associated)
		{
			if (!q.getRoot().getKey("/AF").isArray())
				q.getRoot().replaceKey("/AF", QPDFObjectHandle::newArray());
			if (!file.hasKey("/AFRelationship"))
				file.replaceKey("/AFRelationship", QPDFObjectHandle::newName("/Unspecified"));
			q.getRoot().getKey("/AF").appendItem(file);
		}
		else
			fail(IllegalState, "The list of all embedded files is read-only; add to the plain or associated files.");
		return 1;
	});
}

// ---- FileReference

PTX_API void* PtxPdf_FileReference_CreateW(void* document, const StreamDescriptor* data, const char16_t* name,
	const char16_t* mediaType, const char16_t* description, const Date* modificationDate)
{
	return guard<void*>(nullptr, [&]() -> void* {
		DocPtr doc = docOf(document);
		if (!name || !*name)
			fail(IllegalArgument, "The file name must not be empty.");
		QPDFEFStreamObjectHelper stream = QPDFEFStreamObjectHelper::createEFStream(doc->q(), readAll(data));
		if (mediaType)
			stream.setSubtype(toUtf8(mediaType));
		if (modificationDate)
			stream.setModDate(formatPdfDate(*modificationDate));
		QPDFFileSpecObjectHelper file = QPDFFileSpecObjectHelper::createFileSpec(doc->q(), toUtf8(name), stream);
		if (description)
			file.setDescription(toUtf8(description));
		return new PdfObject(doc, file.getObjectHandle());
	});
}

PTX_API void* PtxPdf_FileReference_Copy(void* document, void* fileHandle)
{
	return guard<void*>(nullptr, [&]() -> void* {
		DocPtr doc = docOf(document);
		QPDFObjectHandle file = fileOf(fileHandle);
		return new PdfObject(doc, copyForeign(doc, get<PdfObject>(fileHandle).doc, file));
	});
}

PTX_API size_t PtxPdf_FileReference_GetNameW(void* handle, char16_t* buffer, size_t size)
{
	return guard<size_t>(0, [&]() -> size_t { return putString(QPDFFileSpecObjectHelper(fileOf(handle)).getFilename(), buffer, size); });
}

PTX_API size_t PtxPdf_FileReference_GetDescriptionW(void* handle, char16_t* buffer, size_t size)
{
	return guard<size_t>(0, [&]() -> size_t { return putText(fileOf(handle).getKey("/Desc"), buffer, size); });
}

PTX_API size_t PtxPdf_FileReference_GetMediaTypeW(void* handle, char16_t* buffer, size_t size)
{
	return guard<size_t>(0, [&]() -> size_t { return putText(streamDictOf(handle).getKey("/Subtype"), buffer, size); });
}

PTX_API int32_t PtxPdf_FileReference_GetModificationDate(void* handle, Date* date)
{
	return guard<int32_t>(0, [&]() -> int32_t {
		QPDFObjectHandle value = streamDictOf(handle).getKey("/Params").getKey("/ModDate");
		if (!value.isString())
			return 0;
		if (!date || !parsePdfDate(value.getUTF8Value(), date))
			fail(Corrupt, "The file's modification date is malformed.");
		return 1;
	});
}

PTX_API int32_t PtxPdf_FileReference_GetData(void* handle, StreamDescriptor* stream)
{
	return guard<int32_t>(0, [&]() -> int32_t {
		QPDFObjectHandle data = QPDFFileSpecObjectHelper(fileOf(handle)).getEmbeddedFileStream();
		if (!data.isStream())
			return 0;
		fillStream(stream, streamBytes(data));
		return 1;
	});
}

PTX_API size_t PtxPdf_FileReference_GetAssociationRelationshipW(void* handle, char16_t* buffer, size_t size)
{
	return guard<size_t>(0, [&]() -> size_t { return putText(fileOf(handle).getKey("/AFRelationship"), buffer, size); });
}

PTX_API int32_t PtxPdf_FileReference_SetAssociationRelationshipW(void* handle, const char16_t* relationship)
{
	return guard<int32_t>(0, [&]() -> int32_t {
		QPDFObjectHandle file = fileOf(handle);
		if (relationship)
			file.replaceKey("/AFRelationship", QPDFObjectHandle::newName("/" + toUtf8(relationship)));
		else
			file.removeKey("/AFRelationship");
		return 1;
	});
}
