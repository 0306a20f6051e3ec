// Stand-in for the native PdfToolbox library: interactive forms (the AcroForm field tree, field nodes and
// their maps, every field kind with its values and flags, widgets, radio buttons, choice items, copying fields).
#include "ptx.h"

#include <qpdf/QPDFAnnotationObjectHelper.hh>
#include <qpdf/QPDFFormFieldObjectHelper.hh>
#include <qpdf/QUtil.hh>

#include <algorithm>
#include <cstdlib>
#include <map>
#include <sstream>

using namespace ptx;

namespace
{
// Field flags (/Ff), PDF 32000-1 tables 221, 226, 228 and 230.
const int FfReadOnly = 1, FfRequired = 2, FfNoExport = 4, FfMultiline = 1 << 12, FfPassword = 1 << 13, FfRadio = 1 << 15,
		  FfPushButton = 1 << 16, FfCombo = 1 << 17, FfEdit = 1 << 18, FfMultiSelect = 1 << 21, FfDoNotSpellCheck = 1 << 22,
		  FfDoNotScroll = 1 << 23, FfComb = 1 << 24;

// The codes of FieldNode_GetType.
enum NodeType
{
	NodeFieldNode = 0,
	NodeSubForm = 1,
	NodeGeneralText = 4,
	NodeCombText = 5,
	NodePushButton = 6,
	NodeCheckBox = 7,
	NodeRadioGroup = 8,
	NodeListBox = 10,
	NodeComboBox = 11,
};

PdfObject& nodeOf(void* handle, const char* what = "field")
{
	PdfObject& node = get<PdfObject>(handle, what);
	checkOpen(node.doc);
	return node;
}

// A field attribute, inherited from the ancestors when the field lacks it.
QPDFObjectHandle inherited(QPDFObjectHandle node, const std::string& key)
{
	for (int depth = 0; node.isDictionary() && depth < 100; ++depth, node = node.getKey("/Parent"))
		if (node.hasKey(key))
			return node.getKey(key);
	return QPDFObjectHandle::newNull();
}

std::string fieldType(QPDFObjectHandle node)
{
	QPDFObjectHandle ft = inherited(node, "/FT");
	return ft.isName() ? ft.getName() : "";
}

int flagsOf(QPDFObjectHandle node)
{
	QPDFObjectHandle ff = inherited(node, "/Ff");
	return ff.isInteger() ? ff.getIntValueAsInt() : 0;
}

int32_t hasFlag(void* handle, int flag)
{
	return guard<int32_t>(0, [&]() -> int32_t { return (flagsOf(nodeOf(handle).oh) & flag) != 0; });
}


std::vector<QPDFObjectHandle> kidsOf(QPDFObjectHandle node)
{
	QPDFObjectHandle kids = node.getKey("/Kids");
	return kids.isArray() ? kids.getArrayAsVector() : std::vector<QPDFObjectHandle>();
}

// The child fields of a node: its kids that have a partial name (the others are widgets).
std::vector<QPDFObjectHandle> childFields(QPDFObjectHandle node)
{
	std::vector<QPDFObjectHandle> fields;
	for (auto& kid : kidsOf(node))
		if (kid.isDictionary() && kid.hasKey("/T"))
			fields.push_back(kid);
	return fields;
}

// The widgets of a terminal field: the field itself when merged with its widget, or its kids without a name.
std::vector<QPDFObjectHandle> widgetsOf(QPDFObjectHandle field)
{
	if (field.getKey("/Subtype").isNameAndEquals("/Widget"))
		return {field};
	std::vector<QPDFObjectHandle> widgets;
	for (auto& kid : kidsOf(field))
		if (kid.isDictionary() && !kid.hasKey("/T"))
			widgets.push_back(kid);
	return widgets;
}

int nodeType(QPDFObjectHandle node)
{
	std::string ft = fieldType(node);
	if (ft.empty() || !childFields(node).empty())
		return NodeSubForm;
	int flags = flagsOf(node);
	if (ft == "/Tx")
		return flags & FfComb ? NodeCombText : NodeGeneralText;
	if (ft == "/Btn")
		return flags & FfPushButton ? NodePushButton : flags & FfRadio ? NodeRadioGroup : NodeCheckBox;
	if (ft == "/Ch")
		return flags & FfCombo ? NodeComboBox : NodeListBox;
	return NodeFieldNode;
}

// Signature fields belong to Document.SignatureFields, not to the field node maps.
bool isSignature(QPDFObjectHandle node)
{
	return fieldType(node) == "/Sig" && childFields(node).empty();
}

PdfObject& fieldOf(void* handle, int type, const char* what)
{
	PdfObject& field = nodeOf(handle, what);
	if (nodeType(field.oh) != type)
		fail(IllegalArgument, std::string("The ") + what + " is not of the expected kind.");
	return field;
}

// The document's /AcroForm with /Fields, a default appearance and the Helvetica font it names, made as needed.
QPDFObjectHandle acroForm(Doc& doc)
{
	QPDFObjectHandle root = doc.q().getRoot();
	QPDFObjectHandle form = root.getKey("/AcroForm");
	if (!form.isDictionary())
	{
		form = doc.q().makeIndirectObject(QPDFObjectHandle::newDictionary());
		root.replaceKey("/AcroForm", form);
	}
	if (!form.getKey("/Fields").isArray())
		form.replaceKey("/Fields", QPDFObjectHandle::newArray());
	if (!form.getKey("/DA").isString())
		form.replaceKey("/DA", QPDFObjectHandle::newString("/Helv 0 Tf 0 g"));
	if (!form.getKey("/DR").isDictionary())
		form.replaceKey("/DR", QPDFObjectHandle::newDictionary());
	QPDFObjectHandle resources = form.getKey("/DR");
	if (!resources.getKey("/Font").isDictionary())
		resources.replaceKey("/Font", QPDFObjectHandle::newDictionary());
	if (!resources.getKey("/Font").hasKey("/Helv"))
		resources.getKey("/Font").replaceKey("/Helv", doc.q().makeIndirectObject(QPDFObjectHandle::parse(
			"<< /Type /Font /Subtype /Type1 /BaseFont /Helvetica /Encoding /WinAnsiEncoding >>")));
	return form;
}

void* createField(void* document, const std::string& dictionary)
{
	return guard<void*>(nullptr, [&]() -> void* {
		DocPtr doc = docOf(document, "target document");
		acroForm(*doc);
		return new PdfObject(doc, doc->q().makeIndirectObject(QPDFObjectHandle::parse(dictionary)));
	});
}

void setChoiceAppearance(Doc& doc, QPDFObjectHandle field, QPDFObjectHandle widget);

// Regenerates the appearances of a text field's widgets through qpdf (a password gets none) and of a choice field's.
void refreshAppearances(Doc& doc, QPDFObjectHandle field)
{
	std::string ft = fieldType(field);
	if (ft != "/Tx" && ft != "/Ch")
		return;
	acroForm(doc);
	for (auto& widget : widgetsOf(field))
	{
		widget.removeKey("/AP");
		QPDFAnnotationObjectHelper annotation(widget);
		if (ft == "/Ch")
			setChoiceAppearance(doc, field, widget);
		else if (!(flagsOf(field) & FfPassword))
			QPDFFormFieldObjectHelper(widget).generateAppearance(annotation);
	}
}

// Sets or clears a field flag; a text field's appearance follows its multiline and password flags.
int32_t setFlag(void* handle, int flag, int32_t on)
{
	return guard<int32_t>(0, [&]() -> int32_t {
		PdfObject& node = nodeOf(handle);
		int flags = flagsOf(node.oh);
		node.oh.replaceKey("/Ff", QPDFObjectHandle::newInteger(on ? flags | flag : flags & ~flag));
		if (flag & (FfMultiline | FfPassword))
			refreshAppearances(*node.doc, node.oh);
		return 1;
	});
}

size_t getText(void* handle, const char* key, char16_t* buffer, size_t size)
{
	return guard<size_t>(0, [&]() -> size_t {
		QPDFObjectHandle value = nodeOf(handle).oh.getKey(key);
		return value.isString() ? putString(textOf(value), buffer, size) : 0;
	});
}

int32_t setText(void* handle, const char* key, const char16_t* value)
{
	return guard<int32_t>(0, [&]() -> int32_t {
		QPDFObjectHandle node = nodeOf(handle).oh;
		if (value)
			node.replaceKey(key, textString(toUtf8(value)));
		else
			node.removeKey(key);
		return 1;
	});
}

// ---- field node maps: the document's /Fields or a sub form's /Kids, keyed by partial name.

struct FieldMapObject : Object
{
	DocPtr doc;
	mutable QPDFObjectHandle owner; // a sub form; uninitialized for the document's form
	// The array holding the nodes; null if the document has no form and create is false.
	QPDFObjectHandle array(bool create) const
	{
		if (owner.isInitialized())
		{
			if (create && !owner.getKey("/Kids").isArray())
				owner.replaceKey("/Kids", QPDFObjectHandle::newArray());
			return owner.getKey("/Kids");
		}
		if (create)
			return acroForm(*doc).getKey("/Fields");
		return doc->q().getRoot().getKeyIfDict("/AcroForm").getKeyIfDict("/Fields");
	}
	std::vector<QPDFObjectHandle> nodes() const
	{
		QPDFObjectHandle a = array(false);
		std::vector<QPDFObjectHandle> result;
		if (a.isArray())
			for (auto& node : a.aitems())
				if (node.isDictionary() && node.hasKey("/T") && !isSignature(node))
					result.push_back(node);
		return result;
	}
};

FieldMapObject& mapOf(void* handle)
{
	FieldMapObject& map = get<FieldMapObject>(handle, "field map");
	checkOpen(map.doc);
	return map;
}

void* newMap(const DocPtr& doc, QPDFObjectHandle owner)
{
	auto map = new FieldMapObject;
	map->doc = doc;
	map->owner = owner;
	return map;
}

int find(std::vector<QPDFObjectHandle> nodes, const std::string& name)
{
	for (size_t i = 0; i < nodes.size(); ++i)
		if (textOf(nodes[i].getKey("/T")) == name)
			return int(i);
	return -1;
}

QPDFObjectHandle nodeAt(FieldMapObject& map, int32_t it)
{
	auto nodes = map.nodes();
	if (it < 0 || size_t(it) >= nodes.size())
		fail(IllegalArgument, "The iterator is not valid.");
	return nodes[size_t(it)];
}

// ---- widgets

// Adds a new widget for the rectangle as a kid of the field.
QPDFObjectHandle addWidget(Doc& doc, QPDFObjectHandle field, const Rectangle* box)
{
	if (!box)
		fail(IllegalArgument, "The bounding box must not be null.");
	if (field.getKey("/Subtype").isNameAndEquals("/Widget"))
		fail(Unsupported, "The field is merged with its widget; the stand-in can't add another widget to it.");
	QPDFObjectHandle widget = doc.q().makeIndirectObject(QPDFObjectHandle::parse("<< /Type /Annot /Subtype /Widget /F 4 >>"));
	widget.replaceKey("/Rect", rectangleArray(*box));
	widget.replaceKey("/Parent", field);
	if (!field.getKey("/Kids").isArray())
		field.replaceKey("/Kids", QPDFObjectHandle::newArray());
	field.getKey("/Kids").appendItem(widget);
	return widget;
}

std::string number(double v)
{
	std::ostringstream s;
	s << v;
	return s.str();
}

// Gives a check box or radio button widget on and off appearances: a cross or a dot, and nothing.
void setButtonAppearance(Doc& doc, QPDFObjectHandle widget, const std::string& onState, bool dot)
{
	Rectangle r = toRectangle(widget.getKey("/Rect"));
	double w = r.right - r.left, h = r.top - r.bottom;
	std::string on;
	if (dot)
	{
		double x = w / 2, y = h / 2, d = std::min(w, h) / 4, k = d * 0.5523;
		auto c = [&](double x1, double y1, double x2, double y2, double x3, double y3) {
			return number(x1) + " " + number(y1) + " " + number(x2) + " " + number(y2) + " " + number(x3) + " " + number(y3) + " c\n";
		};
		on = "0 g\n" + number(x + d) + " " + number(y) + " m\n" + c(x + d, y + k, x + k, y + d, x, y + d) +
			c(x - k, y + d, x - d, y + k, x - d, y) + c(x - d, y - k, x - k, y - d, x, y - d) + c(x + k, y - d, x + d, y - k, x + d, y) + "f\n";
	}
	else
		on = "0 G 1 w\n2 2 m " + number(w - 2) + " " + number(h - 2) + " l S\n2 " + number(h - 2) + " m " + number(w - 2) + " 2 l S\n";
	auto form = [&](const std::string& content) {
		QPDFObjectHandle s = doc.q().newStream(content);
		s.getDict().replaceKey("/Type", QPDFObjectHandle::newName("/XObject"));
		s.getDict().replaceKey("/Subtype", QPDFObjectHandle::newName("/Form"));
		s.getDict().replaceKey("/BBox", rectangleArray(Rectangle{0, 0, w, h}));
		return s;
	};
	QPDFObjectHandle normal = QPDFObjectHandle::newDictionary();
	normal.replaceKey(onState, form(on));
	normal.replaceKey("/Off", form(""));
	QPDFObjectHandle ap = QPDFObjectHandle::newDictionary();
	ap.replaceKey("/N", normal);
	widget.replaceKey("/AP", ap);
	QPDFObjectHandle v = inherited(widget, "/V");
	widget.replaceKey("/AS", QPDFObjectHandle::newName(v.isName() && v.getName() == onState ? onState : "/Off"));
}

// The names of a widget's normal appearance states other than /Off.
std::vector<std::string> onStates(QPDFObjectHandle widget)
{
	std::vector<std::string> states;
	QPDFObjectHandle normal = widget.getKey("/AP").getKeyIfDict("/N");
	if (normal.isDictionary())
		for (auto& key : normal.getKeys())
			if (key != "/Off")
				states.push_back(key);
	return states;
}

// Sets a button field's state (/V) and the appearance state of each widget that has it.
void setButtonState(QPDFObjectHandle field, const std::string& state)
{
	field.replaceKey("/V", QPDFObjectHandle::newName(state));
	for (auto& widget : widgetsOf(field))
	{
		auto states = onStates(widget);
		bool has = std::find(states.begin(), states.end(), state) != states.end();
		widget.replaceKey("/AS", QPDFObjectHandle::newName(has ? state : "/Off"));
	}
}

std::string checkedState(QPDFObjectHandle checkBox)
{
	for (auto& widget : widgetsOf(checkBox))
		for (auto& state : onStates(widget))
			return state;
	return "";
}

enum WidgetListKind
{
	PageWidgets,
	FieldWidgets,
	ButtonWidgets,
};

struct WidgetListObject : Object
{
	DocPtr doc;
	mutable QPDFObjectHandle owner; // the page, field or radio button group
	WidgetListKind kind;
	std::string state; // the radio button's on state
	std::vector<QPDFObjectHandle> items() const
	{
		std::vector<QPDFObjectHandle> result;
		if (kind == PageWidgets)
		{
			QPDFObjectHandle annots = owner.getKey("/Annots");
			if (annots.isArray())
				for (auto& annot : annots.aitems())
					if (annot.isDictionary() && annot.getKey("/Subtype").isNameAndEquals("/Widget"))
						result.push_back(annot);
			return result;
		}
		for (auto& widget : widgetsOf(owner))
		{
			auto states = onStates(widget);
			if (kind == FieldWidgets || std::find(states.begin(), states.end(), state) != states.end())
				result.push_back(widget);
		}
		return result;
	}
};

void* newWidgetList(const DocPtr& doc, QPDFObjectHandle owner, WidgetListKind kind, const std::string& state = "")
{
	auto list = new WidgetListObject;
	list->doc = doc;
	list->owner = owner;
	list->kind = kind;
	list->state = state;
	return list;
}

WidgetListObject& widgetListOf(void* handle)
{
	WidgetListObject& list = get<WidgetListObject>(handle, "widget list");
	checkOpen(list.doc);
	return list;
}

// ---- radio buttons: a button is a group and the on state its widgets share.

struct RadioButtonObject : Object
{
	DocPtr doc;
	mutable QPDFObjectHandle group;
	std::string state;
	bool equals(const Object* other) const override
	{
		auto o = dynamic_cast<const RadioButtonObject*>(other);
		return o && o->doc == doc && o->group.isSameObjectAs(group) && o->state == state;
	}
	size_t hash() const override { return std::hash<std::string>()(state) ^ size_t(group.getObjectID()); }
};

// Buttons added to a group that have no widget yet, by document and group.
std::map<std::weak_ptr<Doc>, std::map<QPDFObjGen, std::vector<std::string>>, std::owner_less<std::weak_ptr<Doc>>> newButtons;

std::vector<std::string>& buttonsWithoutWidgets(const DocPtr& doc, QPDFObjectHandle group)
{
	for (auto i = newButtons.begin(); i != newButtons.end();)
		i = i->first.expired() ? newButtons.erase(i) : std::next(i);
	return newButtons[doc][group.getObjGen()];
}

std::vector<std::string> buttonStates(const DocPtr& doc, QPDFObjectHandle group)
{
	std::vector<std::string> states;
	for (auto& widget : widgetsOf(group))
		for (auto& state : onStates(widget))
			if (std::find(states.begin(), states.end(), state) == states.end())
				states.push_back(state);
	for (auto& state : buttonsWithoutWidgets(doc, group))
		if (std::find(states.begin(), states.end(), state) == states.end())
			states.push_back(state);
	return states;
}

void* newButton(const DocPtr& doc, QPDFObjectHandle group, const std::string& state)
{
	auto button = new RadioButtonObject;
	button->doc = doc;
	button->group = group;
	button->state = state;
	return button;
}

RadioButtonObject& buttonOf(void* handle)
{
	RadioButtonObject& button = get<RadioButtonObject>(handle, "radio button");
	checkOpen(button.doc);
	return button;
}

// ---- choice items: the entries of /Opt, by position; the chosen ones are given by /V (export names) and /I.

struct ChoiceItemObject : Object
{
	DocPtr doc;
	mutable QPDFObjectHandle field;
	int index;
	bool equals(const Object* other) const override
	{
		auto o = dynamic_cast<const ChoiceItemObject*>(other);
		return o && o->doc == doc && o->field.isSameObjectAs(field) && o->index == index;
	}
	size_t hash() const override { return size_t(field.getObjectID()) * 31 + size_t(index); }
};

void* newItem(const DocPtr& doc, QPDFObjectHandle field, int index)
{
	auto item = new ChoiceItemObject;
	item->doc = doc;
	item->field = field;
	item->index = index;
	return item;
}

// The field's own /Opt array (made from the inherited one if need be).
QPDFObjectHandle options(QPDFObjectHandle field)
{
	if (!field.getKey("/Opt").isArray())
	{
		QPDFObjectHandle opt = inherited(field, "/Opt");
		field.replaceKey("/Opt", opt.isArray() ? opt.shallowCopy() : QPDFObjectHandle::newArray());
	}
	return field.getKey("/Opt");
}

int optionCount(QPDFObjectHandle field)
{
	QPDFObjectHandle opt = inherited(field, "/Opt");
	return opt.isArray() ? opt.getArrayNItems() : 0;
}

// An option's export and display names.
std::pair<std::string, std::string> option(QPDFObjectHandle field, int index)
{
	QPDFObjectHandle entry = inherited(field, "/Opt").getArrayItem(index);
	if (entry.isArray())
		return {textOf(entry.getArrayItem(0)), textOf(entry.getArrayItem(1))};
	return {textOf(entry), textOf(entry)};
}

void setOption(QPDFObjectHandle field, int index, const std::string& exportName, const std::string& displayName)
{
	QPDFObjectHandle entry = textString(displayName);
	if (exportName != displayName)
		entry = QPDFObjectHandle::newArray({textString(exportName), entry});
	options(field).setArrayItem(index, entry);
}

std::vector<int> chosenIndices(QPDFObjectHandle field)
{
	int count = optionCount(field);
	std::vector<int> chosen;
	QPDFObjectHandle indices = field.getKey("/I");
	if (indices.isArray())
	{
		for (auto& i : indices.aitems())
			if (i.isInteger() && i.getIntValue() >= 0 && i.getIntValue() < count)
				chosen.push_back(i.getIntValueAsInt());
		if (!chosen.empty())
			return chosen;
	}
	QPDFObjectHandle v = inherited(field, "/V");
	std::vector<std::string> values;
	if (v.isArray())
		for (auto& value : v.aitems())
			values.push_back(textOf(value));
	else if (v.isString())
		values.push_back(textOf(v));
	for (int i = 0; i < count; ++i)
		if (std::find(values.begin(), values.end(), option(field, i).first) != values.end())
			chosen.push_back(i);
	return chosen;
}

// Sets the chosen items: /V holds their export names, /I their positions (list boxes only).
void setChosen(Doc& doc, QPDFObjectHandle field, std::vector<int> chosen)
{
	std::sort(chosen.begin(), chosen.end());
	chosen.erase(std::unique(chosen.begin(), chosen.end()), chosen.end());
	QPDFObjectHandle values = QPDFObjectHandle::newArray(), indices = QPDFObjectHandle::newArray();
	for (int i : chosen)
	{
		values.appendItem(textString(option(field, i).first));
		indices.appendItem(QPDFObjectHandle::newInteger(i));
	}
	if (chosen.empty())
		field.removeKey("/V");
	else
		field.replaceKey("/V", chosen.size() == 1 ? values.getArrayItem(0) : values);
	if (chosen.empty() || (flagsOf(field) & FfCombo))
		field.removeKey("/I");
	else
		field.replaceKey("/I", indices);
	refreshAppearances(doc, field);
}

struct ChoiceItemListObject : Object
{
	DocPtr doc;
	mutable QPDFObjectHandle field;
	bool chosen; // ListBox.ChosenItems rather than ChoiceField.Items
	std::vector<int> indices() const
	{
		if (chosen)
			return chosenIndices(field);
		std::vector<int> all(size_t(optionCount(field)));
		for (size_t i = 0; i < all.size(); ++i)
			all[i] = int(i);
		return all;
	}
};

void* newItemList(const DocPtr& doc, QPDFObjectHandle field, bool chosen)
{
	auto list = new ChoiceItemListObject;
	list->doc = doc;
	list->field = field;
	list->chosen = chosen;
	return list;
}

ChoiceItemListObject& itemListOf(void* handle)
{
	ChoiceItemListObject& list = get<ChoiceItemListObject>(handle, "choice item list");
	checkOpen(list.doc);
	return list;
}

ChoiceItemObject& itemOf(void* handle)
{
	ChoiceItemObject& item = get<ChoiceItemObject>(handle, "choice item");
	checkOpen(item.doc);
	if (item.index >= optionCount(item.field))
		fail(ItemNotFound, "The choice item has been removed.");
	return item;
}

// ---- text fields: the font size is the Tf operand of the default appearance (/DA); 0 means automatic.

std::string defaultAppearance(Doc& doc, QPDFObjectHandle field)
{
	QPDFObjectHandle da = inherited(field, "/DA");
	return da.isString() ? da.getStringValue() : acroForm(doc).getKey("/DA").getStringValue();
}

// The tokens of a default appearance and the position of the font size (before Tf), -1 if none.
std::vector<std::string> appearanceTokens(const std::string& da, int* sizeAt)
{
	std::istringstream in(da);
	std::vector<std::string> tokens;
	for (std::string token; in >> token;)
		tokens.push_back(token);
	*sizeAt = -1;
	for (size_t i = 2; i < tokens.size(); ++i)
		if (tokens[i] == "Tf")
			*sizeAt = int(i) - 1;
	return tokens;
}

// Draws a choice field's widget in the default appearance's font and size (0 drawn at 11, as qpdf does): a combo box
// shows its chosen item's display text (or its typed value), a list box its items' display texts one a row, the chosen
// ones highlighted.
void setChoiceAppearance(Doc& doc, QPDFObjectHandle field, QPDFObjectHandle widget)
{
	int at;
	auto tokens = appearanceTokens(defaultAppearance(doc, widget), &at);
	if (at < 0)
	{
		tokens.insert(tokens.begin(), {"/Helv", "0", "Tf"});
		at = 1;
	}
	double size = std::atof(tokens[size_t(at)].c_str());
	if (size <= 0)
		size = 11;
	tokens[size_t(at)] = number(size);
	std::string da;
	for (auto& token : tokens)
		da += token + " ";
	Rectangle r = toRectangle(widget.getKey("/Rect"));
	double w = r.right - r.left, h = r.top - r.bottom, row = 1.2 * size, top = h;
	auto chosen = chosenIndices(field);
	std::vector<std::string> lines;
	std::string highlights;
	if (flagsOf(field) & FfCombo)
	{
		QPDFObjectHandle v = inherited(field, "/V");
		lines.push_back(!chosen.empty() ? option(field, chosen[0]).second : v.isString() ? textOf(v) : "");
		top = (h + row) / 2;
	}
	else
		for (int i = 0; i < optionCount(field); ++i)
		{
			lines.push_back(option(field, i).second);
			if (std::find(chosen.begin(), chosen.end(), i) != chosen.end())
				highlights += "0 " + number(h - (i + 1) * row) + " " + number(w) + " " + number(row) + " re f\n";
		}
	std::string content = "/Tx BMC\nq\n0 0 " + number(w) + " " + number(h) + " re W n\n";
	if (!highlights.empty())
		content += "q 0.6 0.75 0.85 rg\n" + highlights + "Q\n";
	content += "BT\n" + da + "\n";
	for (size_t i = 0; i < lines.size(); ++i)
		content += (i ? "0 " + number(-row) : "2 " + number(top - size)) + " Td " +
			QPDFObjectHandle::newString(QUtil::utf8_to_win_ansi(lines[i])).unparse() + " Tj\n";
	QPDFObjectHandle form = doc.q().newStream(content + "ET\nQ\nEMC\n"), fonts = QPDFObjectHandle::newDictionary();
	fonts.replaceKey(tokens[size_t(at) - 1], acroForm(doc).getKey("/DR").getKey("/Font").getKey(tokens[size_t(at) - 1]));
	form.getDict().replaceKey("/Type", QPDFObjectHandle::newName("/XObject"));
	form.getDict().replaceKey("/Subtype", QPDFObjectHandle::newName("/Form"));
	form.getDict().replaceKey("/BBox", rectangleArray(Rectangle{0, 0, w, h}));
	form.getDict().replaceKey("/Resources", QPDFObjectHandle::newDictionary({{"/Font", fonts}}));
	widget.replaceKey("/AP", QPDFObjectHandle::newDictionary({{"/N", form}}));
}

// ---- copying: a field node and its kids, without the page (/P) and parent links.

QPDFObjectHandle copyNode(const DocPtr& to, const DocPtr& from, QPDFObjectHandle node, QPDFObjectHandle parent)
{
	QPDFObjectHandle copy = to->q().makeIndirectObject(QPDFObjectHandle::newDictionary());
	for (auto& entry : node.ditems())
		if (entry.first != "/Parent" && entry.first != "/P" && entry.first != "/Kids")
			copy.replaceKey(entry.first, copyForeign(to, from, entry.second));
	if (parent.isInitialized())
		copy.replaceKey("/Parent", parent);
	if (node.getKey("/Kids").isArray())
	{
		QPDFObjectHandle kids = QPDFObjectHandle::newArray();
		for (auto& kid : kidsOf(node))
			if (kid.isDictionary())
				kids.appendItem(copyNode(to, from, kid, copy));
		copy.replaceKey("/Kids", kids);
	}
	return copy;
}
} // namespace

// ---- Document and Page

PTX_API void* PtxPdf_Document_GetFormFields(void* document)
{
	return guard<void*>(nullptr, [&]() -> void* { return newMap(docOf(document), QPDFObjectHandle()); });
}

PTX_API void* PtxPdf_Page_GetWidgets(void* page)
{
	return guard<void*>(nullptr, [&]() -> void* {
		PdfObject& p = nodeOf(page, "page");
		return newWidgetList(p.doc, p.oh, PageWidgets);
	});
}

// ---- FieldNodeMap

PTX_API void* PtxPdfForms_FieldNodeMap_LookupW(void* handle, const char16_t* identifierPath)
{
	return guard<void*>(nullptr, [&]() -> void* {
		FieldMapObject& map = mapOf(handle);
		if (!identifierPath)
			fail(IllegalArgument, "The identifier path must not be null.");
		std::string path = toUtf8(identifierPath);
		FieldMapObject level = map;
		QPDFObjectHandle node;
		for (size_t start = 0; start <= path.size();)
		{
			size_t end = std::min(path.find('.', start), path.size());
			auto nodes = level.nodes();
			int i = find(nodes, path.substr(start, end - start));
			if (i < 0)
				fail(ItemNotFound, "No form field is named " + path + ".");
			level.owner = node = nodes[size_t(i)];
			start = end + 1;
		}
		return new PdfObject(map.doc, node);
	});
}

PTX_API int32_t PtxPdfForms_FieldNodeMap_GetCount(void* handle)
{
	return guard<int32_t>(-1, [&]() -> int32_t { return int32_t(mapOf(handle).nodes().size()); });
}

PTX_API int32_t PtxPdfForms_FieldNodeMap_GetBegin(void* handle)
{
	return guard<int32_t>(-1, [&]() -> int32_t {
		mapOf(handle);
		return 0;
	});
}

PTX_API int32_t PtxPdfForms_FieldNodeMap_GetEnd(void* handle)
{
	return PtxPdfForms_FieldNodeMap_GetCount(handle);
}

PTX_API int32_t PtxPdfForms_FieldNodeMap_GetNext(void* handle, int32_t it)
{
	return guard<int32_t>(-1, [&]() -> int32_t {
		nodeAt(mapOf(handle), it);
		return it + 1;
	});
}

PTX_API int32_t PtxPdfForms_FieldNodeMap_GetW(void* handle, const char16_t* key)
{
	return guard<int32_t>(-1, [&]() -> int32_t {
		FieldMapObject& map = mapOf(handle);
		if (!key)
			fail(IllegalArgument, "The key must not be null.");
		int i = find(map.nodes(), toUtf8(key));
		if (i < 0)
			fail(ItemNotFound, "No form field is named " + toUtf8(key) + ".");
		return i;
	});
}

PTX_API size_t PtxPdfForms_FieldNodeMap_GetKeyW(void* handle, int32_t it, char16_t* buffer, size_t size)
{
	return guard<size_t>(0, [&]() -> size_t { return putString(textOf(nodeAt(mapOf(handle), it).getKey("/T")), buffer, size); });
}

PTX_API void* PtxPdfForms_FieldNodeMap_GetValue(void* handle, int32_t it)
{
	return guard<void*>(nullptr, [&]() -> void* {
		FieldMapObject& map = mapOf(handle);
		return new PdfObject(map.doc, nodeAt(map, it));
	});
}

// Puts the field into the map under the name (its partial name /T), replacing a node of that name.
PTX_API int32_t PtxPdfForms_FieldNodeMap_SetW(void* handle, const char16_t* key, void* fieldNode)
{
	return guard<int32_t>(0, [&]() -> int32_t {
		FieldMapObject& map = mapOf(handle);
		PdfObject& field = nodeOf(fieldNode, "field node");
		checkSameDocument(map.doc, field.doc, "field node");
		std::string name = toUtf8(key);
		if (name.empty() || name.find('.') != std::string::npos)
			fail(IllegalArgument, "A field name must not be empty nor contain a period.");
		for (QPDFObjectHandle up = map.owner; up.isDictionary(); up = up.getKey("/Parent"))
			if (up.isSameObjectAs(field.oh))
				fail(IllegalArgument, "A sub form can't be put into itself.");
		QPDFObjectHandle fields = acroForm(*map.doc).getKey("/Fields");
		bool topLevel = false;
		for (auto& f : fields.aitems())
			topLevel = topLevel || f.isSameObjectAs(field.oh);
		if (topLevel || field.oh.getKey("/Parent").isDictionary())
			fail(IllegalState, "The field is already part of the form.");
		QPDFObjectHandle array = map.array(true);
		auto nodes = map.nodes();
		int existing = find(nodes, name);
		field.oh.replaceKey("/T", textString(name));
		if (map.owner.isInitialized())
			field.oh.replaceKey("/Parent", map.owner);
		if (existing < 0)
		{
			array.appendItem(field.oh);
			return 1;
		}
		nodes[size_t(existing)].removeKey("/Parent");
		for (int i = 0; i < array.getArrayNItems(); ++i)
			if (array.getArrayItem(i).isSameObjectAs(nodes[size_t(existing)]))
				array.setArrayItem(i, field.oh);
		return 1;
	});
}

// ---- FieldNode

PTX_API int32_t PtxPdfForms_FieldNode_GetType(void* handle)
{
	return guard<int32_t>(-1, [&]() -> int32_t { return nodeType(nodeOf(handle).oh); });
}

PTX_API int32_t PtxPdfForms_Field_GetType(void* handle)
{
	return guard<int32_t>(-1, [&]() -> int32_t { return nodeType(nodeOf(handle).oh) - 2; });
}

PTX_API int32_t PtxPdfForms_TextField_GetType(void* handle)
{
	return guard<int32_t>(-1, [&]() -> int32_t { return nodeType(nodeOf(handle).oh) - 3; });
}

PTX_API int32_t PtxPdfForms_ChoiceField_GetType(void* handle)
{
	return guard<int32_t>(-1, [&]() -> int32_t { return nodeType(nodeOf(handle).oh) - 9; });
}

PTX_API size_t PtxPdfForms_FieldNode_GetDisplayNameW(void* handle, char16_t* buffer, size_t size)
{
	return getText(handle, "/TU", buffer, size);
}

PTX_API int32_t PtxPdfForms_FieldNode_SetDisplayNameW(void* handle, const char16_t* value)
{
	return setText(handle, "/TU", value);
}

PTX_API size_t PtxPdfForms_FieldNode_GetExportNameW(void* handle, char16_t* buffer, size_t size)
{
	return getText(handle, "/TM", buffer, size);
}

PTX_API int32_t PtxPdfForms_FieldNode_SetExportNameW(void* handle, const char16_t* value)
{
	return setText(handle, "/TM", value);
}

// Copies a field node and its kids into the target; the copy is in no form and its widgets on no page until added.
PTX_API void* PtxPdfForms_FieldNode_Copy(void* targetDocument, void* fieldNode)
{
	return guard<void*>(nullptr, [&]() -> void* {
		DocPtr target = docOf(targetDocument, "target document");
		PdfObject& field = nodeOf(fieldNode, "field node");
		acroForm(*target);
		QPDFObjectHandle copy = copyNode(target, field.doc, field.oh, QPDFObjectHandle());
		for (const char* key : {"/FT", "/Ff", "/V", "/DV", "/DA", "/Q", "/MaxLen", "/Opt"})
			if (!copy.hasKey(key) && !inherited(field.oh, key).isNull())
				copy.replaceKey(key, copyForeign(target, field.doc, inherited(field.oh, key)));
		return new PdfObject(target, copy);
	});
}

// ---- SubForm

PTX_API void* PtxPdfForms_SubForm_Create(void* targetDocument)
{
	return createField(targetDocument, "<< /Kids [ ] >>");
}

PTX_API void* PtxPdfForms_SubForm_GetChildren(void* handle)
{
	return guard<void*>(nullptr, [&]() -> void* {
		PdfObject& subForm = fieldOf(handle, NodeSubForm, "sub form");
		return newMap(subForm.doc, subForm.oh);
	});
}

// ---- Field

PTX_API void* PtxPdfForms_Field_GetWidgets(void* handle)
{
	return guard<void*>(nullptr, [&]() -> void* {
		PdfObject& field = nodeOf(handle);
		return newWidgetList(field.doc, field.oh, FieldWidgets);
	});
}

PTX_API int32_t PtxPdfForms_Field_GetReadOnly(void* handle)
{
	return hasFlag(handle, FfReadOnly);
}

PTX_API int32_t PtxPdfForms_Field_SetReadOnly(void* handle, int32_t value)
{
	return setFlag(handle, FfReadOnly, value);
}

PTX_API int32_t PtxPdfForms_Field_GetRequired(void* handle)
{
	return hasFlag(handle, FfRequired);
}

PTX_API int32_t PtxPdfForms_Field_SetRequired(void* handle, int32_t value)
{
	return setFlag(handle, FfRequired, value);
}

PTX_API int32_t PtxPdfForms_Field_GetDoNotExport(void* handle)
{
	return hasFlag(handle, FfNoExport);
}

PTX_API int32_t PtxPdfForms_Field_SetDoNotExport(void* handle, int32_t value)
{
	return setFlag(handle, FfNoExport, value);
}

PTX_API void* PtxPdfForms_Field_AddNewWidget(void* handle, const Rectangle* boundingBox)
{
	return guard<void*>(nullptr, [&]() -> void* {
		PdfObject& field = nodeOf(handle);
		int type = nodeType(field.oh);
		if (type == NodeRadioGroup)
			fail(IllegalState, "The widgets of a radio button group are added to its buttons.");
		if (type == NodeSubForm)
			fail(IllegalArgument, "A sub form has no widgets.");
		QPDFObjectHandle widget = addWidget(*field.doc, field.oh, boundingBox);
		if (type == NodeCheckBox)
		{
			std::string state = checkedState(field.oh);
			setButtonAppearance(*field.doc, widget, state.empty() ? "/Yes" : state, false);
		}
		refreshAppearances(*field.doc, field.oh);
		return new PdfObject(field.doc, widget);
	});
}

// ---- WidgetList and Widget

PTX_API int32_t PtxPdfForms_WidgetList_GetCount(void* handle)
{
	return guard<int32_t>(-1, [&]() -> int32_t { return int32_t(widgetListOf(handle).items().size()); });
}

PTX_API void* PtxPdfForms_WidgetList_Get(void* handle, int32_t index)
{
	return guard<void*>(nullptr, [&]() -> void* {
		WidgetListObject& list = widgetListOf(handle);
		auto items = list.items();
		if (index < 0 || size_t(index) >= items.size())
			fail(ItemNotFound, "The widget index is out of range.");
		return new PdfObject(list.doc, items[size_t(index)]);
	});
}

// Puts a widget on the page (Page.Widgets); widgets are added to fields with AddNewWidget.
PTX_API int32_t PtxPdfForms_WidgetList_Add(void* handle, void* widgetHandle)
{
	return guard<int32_t>(0, [&]() -> int32_t {
		WidgetListObject& list = widgetListOf(handle);
		PdfObject& widget = nodeOf(widgetHandle, "widget");
		checkSameDocument(list.doc, widget.doc, "widget");
		if (list.kind != PageWidgets)
			fail(IllegalState, "Widgets are added to a field with AddNewWidget.");
		if (!widget.oh.getKey("/Subtype").isNameAndEquals("/Widget"))
			fail(IllegalArgument, "The object is not a widget.");
		if (widget.oh.getKey("/P").isDictionary())
			fail(IllegalState, "The widget is already on a page.");
		if (!list.owner.getKey("/Annots").isArray())
			list.owner.replaceKey("/Annots", QPDFObjectHandle::newArray());
		list.owner.getKey("/Annots").appendItem(widget.oh);
		widget.oh.replaceKey("/P", list.owner);
		return 1;
	});
}

PTX_API int32_t PtxPdfForms_Widget_GetBoundingBox(void* handle, Rectangle* box)
{
	return guard<int32_t>(0, [&]() -> int32_t {
		*box = toRectangle(nodeOf(handle, "widget").oh.getKey("/Rect"));
		return 1;
	});
}

PTX_API int32_t PtxPdfForms_Widget_GetHidden(void* handle)
{
	return guard<int32_t>(0, [&]() -> int32_t { return (QPDFAnnotationObjectHelper(nodeOf(handle, "widget").oh).getFlags() & 2) != 0; });
}

PTX_API int32_t PtxPdfForms_Widget_GetNoPrint(void* handle)
{
	return guard<int32_t>(0, [&]() -> int32_t { return (QPDFAnnotationObjectHelper(nodeOf(handle, "widget").oh).getFlags() & 4) == 0; });
}

// ---- TextField, GeneralTextField, CombTextField

PTX_API void* PtxPdfForms_GeneralTextField_Create(void* targetDocument)
{
	return createField(targetDocument, "<< /FT /Tx /DA (/Helv 0 Tf 0 g) >>");
}

PTX_API void* PtxPdfForms_CombTextField_Create(void* targetDocument, int32_t maxLength)
{
	return guard<void*>(nullptr, [&]() -> void* {
		if (maxLength <= 0)
			fail(IllegalArgument, "The maximum length must be positive.");
		return createField(targetDocument,
			"<< /FT /Tx /Ff " + std::to_string(FfComb) + " /MaxLen " + std::to_string(maxLength) + " /DA (/Helv 0 Tf 0 g) >>");
	});
}

PTX_API size_t PtxPdfForms_TextField_GetTextW(void* handle, char16_t* buffer, size_t size)
{
	return guard<size_t>(0, [&]() -> size_t {
		QPDFObjectHandle v = inherited(nodeOf(handle).oh, "/V");
		return v.isString() ? putString(textOf(v), buffer, size) : 0;
	});
}

PTX_API int32_t PtxPdfForms_TextField_SetTextW(void* handle, const char16_t* text)
{
	return guard<int32_t>(0, [&]() -> int32_t {
		PdfObject& field = nodeOf(handle);
		QPDFObjectHandle maxLength = inherited(field.oh, "/MaxLen");
		if (text && maxLength.isInteger() && toUtf16(toUtf8(text)).size() > size_t(maxLength.getIntValue()))
			fail(IllegalArgument, "The text is longer than the field's maximum length.");
		if (text)
			field.oh.replaceKey("/V", textString(toUtf8(text)));
		else
			field.oh.removeKey("/V");
		refreshAppearances(*field.doc, field.oh);
		return 1;
	});
}

// Alignment: None (0, no /Q), Left, Center, Right = /Q + 1.
PTX_API int32_t PtxPdfForms_TextField_GetAlignment(void* handle)
{
	return guard<int32_t>(0, [&]() -> int32_t {
		QPDFObjectHandle q = inherited(nodeOf(handle).oh, "/Q");
		return q.isInteger() && q.getIntValue() >= 0 && q.getIntValue() <= 2 ? q.getIntValueAsInt() + 1 : 0;
	});
}

PTX_API int32_t PtxPdfForms_TextField_SetAlignment(void* handle, int32_t alignment)
{
	return guard<int32_t>(0, [&]() -> int32_t {
		PdfObject& field = nodeOf(handle);
		if (alignment < 0 || alignment > 3)
			fail(IllegalArgument, "The alignment is not valid.");
		if (alignment == 0)
			field.oh.removeKey("/Q");
		else
			field.oh.replaceKey("/Q", QPDFObjectHandle::newInteger(alignment - 1));
		refreshAppearances(*field.doc, field.oh);
		return 1;
	});
}

PTX_API int32_t PtxPdfForms_TextField_GetFontSize(void* handle, double* fontSize)
{
	return guard<int32_t>(0, [&]() -> int32_t {
		PdfObject& field = nodeOf(handle);
		int at;
		auto tokens = appearanceTokens(defaultAppearance(*field.doc, field.oh), &at);
		double size = at < 0 ? 0 : std::atof(tokens[size_t(at)].c_str());
		if (size <= 0)
			return 0;
		*fontSize = size;
		return 1;
	});
}

PTX_API int32_t PtxPdfForms_TextField_SetFontSize(void* handle, const double* fontSize)
{
	return guard<int32_t>(0, [&]() -> int32_t {
		PdfObject& field = nodeOf(handle);
		if (fontSize && !(*fontSize > 0))
			fail(IllegalArgument, "The font size must be positive.");
		int at;
		auto tokens = appearanceTokens(defaultAppearance(*field.doc, field.oh), &at);
		std::string size = number(fontSize ? *fontSize : 0);
		if (at < 0)
			tokens.insert(tokens.begin(), {"/Helv", size, "Tf"});
		else
			tokens[size_t(at)] = size;
		std::string da;
		for (auto& token : tokens)
			da += (da.empty() ? "" : " ") + token;
		field.oh.replaceKey("/DA", QPDFObjectHandle::newString(da));
		refreshAppearances(*field.doc, field.oh);
		return 1;
	});
}

PTX_API int32_t PtxPdfForms_GeneralTextField_GetMaxLength(void* handle, int32_t* maxLength)
{
	return guard<int32_t>(0, [&]() -> int32_t {
		QPDFObjectHandle value = inherited(nodeOf(handle).oh, "/MaxLen");
		if (!value.isInteger())
			return 0;
		*maxLength = value.getIntValueAsInt();
		return 1;
	});
}

PTX_API int32_t PtxPdfForms_GeneralTextField_SetMaxLength(void* handle, const int32_t* maxLength)
{
	return guard<int32_t>(0, [&]() -> int32_t {
		QPDFObjectHandle field = nodeOf(handle).oh;
		if (!maxLength)
			field.removeKey("/MaxLen");
		else if (*maxLength <= 0)
			fail(IllegalArgument, "The maximum length must be positive.");
		else
			field.replaceKey("/MaxLen", QPDFObjectHandle::newInteger(*maxLength));
		return 1;
	});
}

PTX_API int32_t PtxPdfForms_CombTextField_GetMaxLength(void* handle)
{
	int32_t maxLength = 0;
	return PtxPdfForms_GeneralTextField_GetMaxLength(handle, &maxLength) ? maxLength : 0;
}

PTX_API int32_t PtxPdfForms_CombTextField_SetMaxLength(void* handle, int32_t maxLength)
{
	return PtxPdfForms_GeneralTextField_SetMaxLength(handle, &maxLength);
}

PTX_API int32_t PtxPdfForms_GeneralTextField_GetMultiline(void* handle)
{
	return hasFlag(handle, FfMultiline);
}

PTX_API int32_t PtxPdfForms_GeneralTextField_SetMultiline(void* handle, int32_t value)
{
	return setFlag(handle, FfMultiline, value);
}

PTX_API int32_t PtxPdfForms_GeneralTextField_GetPassword(void* handle)
{
	return hasFlag(handle, FfPassword);
}

PTX_API int32_t PtxPdfForms_GeneralTextField_SetPassword(void* handle, int32_t value)
{
	return setFlag(handle, FfPassword, value);
}

PTX_API int32_t PtxPdfForms_GeneralTextField_GetDoNotSpellCheck(void* handle)
{
	return hasFlag(handle, FfDoNotSpellCheck);
}

PTX_API int32_t PtxPdfForms_GeneralTextField_SetDoNotSpellCheck(void* handle, int32_t value)
{
	return setFlag(handle, FfDoNotSpellCheck, value);
}

PTX_API int32_t PtxPdfForms_GeneralTextField_GetDoNotScroll(void* handle)
{
	return hasFlag(handle, FfDoNotScroll);
}

PTX_API int32_t PtxPdfForms_GeneralTextField_SetDoNotScroll(void* handle, int32_t value)
{
	return setFlag(handle, FfDoNotScroll, value);
}

// ---- CheckBox

PTX_API void* PtxPdfForms_CheckBox_Create(void* targetDocument)
{
	return createField(targetDocument, "<< /FT /Btn /V /Off >>");
}

PTX_API int32_t PtxPdfForms_CheckBox_GetChecked(void* handle)
{
	return guard<int32_t>(0, [&]() -> int32_t {
		QPDFObjectHandle v = inherited(fieldOf(handle, NodeCheckBox, "check box").oh, "/V");
		return v.isName() && v.getName() != "/Off";
	});
}

PTX_API int32_t PtxPdfForms_CheckBox_SetChecked(void* handle, int32_t checked)
{
	return guard<int32_t>(0, [&]() -> int32_t {
		QPDFObjectHandle field = fieldOf(handle, NodeCheckBox, "check box").oh;
		std::string state = checkedState(field);
		setButtonState(field, checked ? (state.empty() ? "/Yes" : state) : "/Off");
		return 1;
	});
}

PTX_API size_t PtxPdfForms_CheckBox_GetCheckedExportNameW(void* handle, char16_t* buffer, size_t size)
{
	return guard<size_t>(0, [&]() -> size_t {
		std::string state = checkedState(fieldOf(handle, NodeCheckBox, "check box").oh);
		return state.empty() ? 0 : putString(state.substr(1), buffer, size);
	});
}

// ---- RadioButtonGroup, RadioButtonList, RadioButton

PTX_API void* PtxPdfForms_RadioButtonGroup_Create(void* targetDocument)
{
	return createField(targetDocument, "<< /FT /Btn /Ff " + std::to_string(FfRadio) + " /Kids [ ] /V /Off >>");
}

PTX_API void* PtxPdfForms_RadioButtonGroup_GetButtons(void* handle)
{
	return guard<void*>(nullptr, [&]() -> void* {
		PdfObject& group = fieldOf(handle, NodeRadioGroup, "radio button group");
		return new PdfObject(group.doc, group.oh);
	});
}

PTX_API void* PtxPdfForms_RadioButtonGroup_AddNewButtonW(void* handle, const char16_t* exportName)
{
	return guard<void*>(nullptr, [&]() -> void* {
		PdfObject& group = fieldOf(handle, NodeRadioGroup, "radio button group");
		std::string state = "/" + toUtf8(exportName);
		if (!exportName || state == "/" || state == "/Off")
			fail(IllegalArgument, "The export name must be given and must not be Off.");
		auto states = buttonStates(group.doc, group.oh);
		if (std::find(states.begin(), states.end(), state) != states.end())
			fail(Exists, "The group has a button of that name already.");
		buttonsWithoutWidgets(group.doc, group.oh).push_back(state);
		return newButton(group.doc, group.oh, state);
	});
}

PTX_API void* PtxPdfForms_RadioButtonGroup_GetChosenButton(void* handle)
{
	return guard<void*>(nullptr, [&]() -> void* {
		PdfObject& group = fieldOf(handle, NodeRadioGroup, "radio button group");
		QPDFObjectHandle v = inherited(group.oh, "/V");
		return v.isName() && v.getName() != "/Off" ? newButton(group.doc, group.oh, v.getName()) : nullptr;
	});
}

PTX_API int32_t PtxPdfForms_RadioButtonGroup_SetChosenButton(void* handle, void* button)
{
	return guard<int32_t>(0, [&]() -> int32_t {
		PdfObject& group = fieldOf(handle, NodeRadioGroup, "radio button group");
		if (button && !buttonOf(button).group.isSameObjectAs(group.oh))
			fail(IllegalArgument, "The radio button belongs to another group.");
		setButtonState(group.oh, button ? buttonOf(button).state : "/Off");
		return 1;
	});
}

PTX_API int32_t PtxPdfForms_RadioButtonList_GetCount(void* handle)
{
	return guard<int32_t>(-1, [&]() -> int32_t {
		PdfObject& group = fieldOf(handle, NodeRadioGroup, "radio button list");
		return int32_t(buttonStates(group.doc, group.oh).size());
	});
}

PTX_API void* PtxPdfForms_RadioButtonList_Get(void* handle, int32_t index)
{
	return guard<void*>(nullptr, [&]() -> void* {
		PdfObject& group = fieldOf(handle, NodeRadioGroup, "radio button list");
		auto states = buttonStates(group.doc, group.oh);
		if (index < 0 || size_t(index) >= states.size())
			fail(ItemNotFound, "The radio button index is out of range.");
		return newButton(group.doc, group.oh, states[size_t(index)]);
	});
}

PTX_API size_t PtxPdfForms_RadioButton_GetExportNameW(void* handle, char16_t* buffer, size_t size)
{
	return guard<size_t>(0, [&]() -> size_t { return putString(buttonOf(handle).state.substr(1), buffer, size); });
}

PTX_API void* PtxPdfForms_RadioButton_GetWidgets(void* handle)
{
	return guard<void*>(nullptr, [&]() -> void* {
		RadioButtonObject& button = buttonOf(handle);
		return newWidgetList(button.doc, button.group, ButtonWidgets, button.state);
	});
}

PTX_API void* PtxPdfForms_RadioButton_AddNewWidget(void* handle, const Rectangle* boundingBox)
{
	return guard<void*>(nullptr, [&]() -> void* {
		RadioButtonObject& button = buttonOf(handle);
		QPDFObjectHandle widget = addWidget(*button.doc, button.group, boundingBox);
		setButtonAppearance(*button.doc, widget, button.state, true);
		auto& pending = buttonsWithoutWidgets(button.doc, button.group);
		pending.erase(std::remove(pending.begin(), pending.end(), button.state), pending.end());
		return new PdfObject(button.doc, widget);
	});
}

// ---- ChoiceField, ListBox, ComboBox

PTX_API void* PtxPdfForms_ListBox_Create(void* targetDocument)
{
	return createField(targetDocument, "<< /FT /Ch /Opt [ ] /DA (/Helv 0 Tf 0 g) >>");
}

PTX_API void* PtxPdfForms_ComboBox_Create(void* targetDocument)
{
	return createField(targetDocument, "<< /FT /Ch /Ff " + std::to_string(FfCombo) + " /Opt [ ] /DA (/Helv 0 Tf 0 g) >>");
}

PTX_API void* PtxPdfForms_ChoiceField_GetItems(void* handle)
{
	return guard<void*>(nullptr, [&]() -> void* {
		PdfObject& field = nodeOf(handle);
		return newItemList(field.doc, field.oh, false);
	});
}

PTX_API void* PtxPdfForms_ChoiceField_AddNewItemW(void* handle, const char16_t* displayName)
{
	return guard<void*>(nullptr, [&]() -> void* {
		PdfObject& field = nodeOf(handle);
		if (!displayName)
			fail(IllegalArgument, "The display name must not be null.");
		options(field.oh).appendItem(textString(toUtf8(displayName)));
		refreshAppearances(*field.doc, field.oh);
		return newItem(field.doc, field.oh, optionCount(field.oh) - 1);
	});
}

PTX_API int32_t PtxPdfForms_ListBox_GetAllowMultiSelect(void* handle)
{
	return hasFlag(handle, FfMultiSelect);
}

PTX_API int32_t PtxPdfForms_ListBox_SetAllowMultiSelect(void* handle, int32_t value)
{
	return setFlag(handle, FfMultiSelect, value);
}

PTX_API void* PtxPdfForms_ListBox_GetChosenItems(void* handle)
{
	return guard<void*>(nullptr, [&]() -> void* {
		PdfObject& field = fieldOf(handle, NodeListBox, "list box");
		return newItemList(field.doc, field.oh, true);
	});
}

PTX_API int32_t PtxPdfForms_ComboBox_GetCanEdit(void* handle)
{
	return hasFlag(handle, FfEdit);
}

PTX_API int32_t PtxPdfForms_ComboBox_SetCanEdit(void* handle, int32_t value)
{
	return setFlag(handle, FfEdit, value);
}

PTX_API void* PtxPdfForms_ComboBox_GetChosenItem(void* handle)
{
	return guard<void*>(nullptr, [&]() -> void* {
		PdfObject& field = fieldOf(handle, NodeComboBox, "combo box");
		auto chosen = chosenIndices(field.oh);
		return chosen.empty() ? nullptr : newItem(field.doc, field.oh, chosen[0]);
	});
}

PTX_API int32_t PtxPdfForms_ComboBox_SetChosenItem(void* handle, void* item)
{
	return guard<int32_t>(0, [&]() -> int32_t {
		PdfObject& field = fieldOf(handle, NodeComboBox, "combo box");
		if (item && !itemOf(item).field.isSameObjectAs(field.oh))
			fail(IllegalArgument, "The choice item belongs to another field.");
		setChosen(*field.doc, field.oh, item ? std::vector<int>{itemOf(item).index} : std::vector<int>());
		return 1;
	});
}

// The editable item is a value (/V) that is none of the items' export names.
PTX_API size_t PtxPdfForms_ComboBox_GetEditableItemNameW(void* handle, char16_t* buffer, size_t size)
{
	return guard<size_t>(0, [&]() -> size_t {
		QPDFObjectHandle field = fieldOf(handle, NodeComboBox, "combo box").oh;
		QPDFObjectHandle v = inherited(field, "/V");
		return v.isString() && chosenIndices(field).empty() ? putString(textOf(v), buffer, size) : 0;
	});
}

PTX_API int32_t PtxPdfForms_ComboBox_SetEditableItemNameW(void* handle, const char16_t* name)
{
	return guard<int32_t>(0, [&]() -> int32_t {
		PdfObject& field = fieldOf(handle, NodeComboBox, "combo box");
		if (!(flagsOf(field.oh) & FfEdit))
			fail(IllegalState, "The combo box can't be edited.");
		if (name)
			field.oh.replaceKey("/V", textString(toUtf8(name)));
		else
			field.oh.removeKey("/V");
		field.oh.removeKey("/I");
		refreshAppearances(*field.doc, field.oh);
		return 1;
	});
}

// ---- ChoiceItemList and ChoiceItem

PTX_API int32_t PtxPdfForms_ChoiceItemList_GetCount(void* handle)
{
	return guard<int32_t>(-1, [&]() -> int32_t { return int32_t(itemListOf(handle).indices().size()); });
}

PTX_API void* PtxPdfForms_ChoiceItemList_Get(void* handle, int32_t index)
{
	return guard<void*>(nullptr, [&]() -> void* {
		ChoiceItemListObject& list = itemListOf(handle);
		auto indices = list.indices();
		if (index < 0 || size_t(index) >= indices.size())
			fail(ItemNotFound, "The choice item index is out of range.");
		return newItem(list.doc, list.field, indices[size_t(index)]);
	});
}

// Chooses an item of the list box (ChosenItems); the items of a field are added with AddNewItem.
PTX_API int32_t PtxPdfForms_ChoiceItemList_Add(void* handle, void* itemHandle)
{
	return guard<int32_t>(0, [&]() -> int32_t {
		ChoiceItemListObject& list = itemListOf(handle);
		ChoiceItemObject& item = itemOf(itemHandle);
		if (!list.chosen)
			fail(IllegalState, "Items are added to a choice field with AddNewItem.");
		if (!item.field.isSameObjectAs(list.field))
			fail(IllegalArgument, "The choice item belongs to another field.");
		auto chosen = list.indices();
		if (std::find(chosen.begin(), chosen.end(), item.index) != chosen.end())
			fail(IllegalState, "The item is chosen already.");
		if (!chosen.empty() && !(flagsOf(list.field) & FfMultiSelect))
			fail(IllegalState, "The list box allows one chosen item only.");
		chosen.push_back(item.index);
		setChosen(*list.doc, list.field, chosen);
		return 1;
	});
}

PTX_API int32_t PtxPdfForms_ChoiceItemList_Remove(void* handle, int32_t index)
{
	return guard<int32_t>(0, [&]() -> int32_t {
		ChoiceItemListObject& list = itemListOf(handle);
		auto indices = list.indices();
		if (index < 0 || size_t(index) >= indices.size())
			fail(ItemNotFound, "The choice item index is out of range.");
		int removed = indices[size_t(index)];
		auto chosen = chosenIndices(list.field);
		auto at = std::find(chosen.begin(), chosen.end(), removed);
		if (list.chosen)
		{
			chosen.erase(at);
			setChosen(*list.doc, list.field, chosen);
			return 1;
		}
		bool hadChosen = !chosen.empty();
		if (at != chosen.end())
			chosen.erase(at);
		for (int& i : chosen)
			i -= i > removed;
		options(list.field).eraseItem(removed);
		if (hadChosen)
			setChosen(*list.doc, list.field, chosen);
		else
			refreshAppearances(*list.doc, list.field);
		return 1;
	});
}

PTX_API int32_t PtxPdfForms_ChoiceItemList_Clear(void* handle)
{
	return guard<int32_t>(0, [&]() -> int32_t {
		ChoiceItemListObject& list = itemListOf(handle);
		bool hadChosen = !chosenIndices(list.field).empty();
		if (!list.chosen)
			list.field.replaceKey("/Opt", QPDFObjectHandle::newArray());
		if (hadChosen)
			setChosen(*list.doc, list.field, {});
		else
			refreshAppearances(*list.doc, list.field);
		return 1;
	});
}

PTX_API size_t PtxPdfForms_ChoiceItem_GetDisplayNameW(void* handle, char16_t* buffer, size_t size)
{
	return guard<size_t>(0, [&]() -> size_t {
		ChoiceItemObject& item = itemOf(handle);
		return putString(option(item.field, item.index).second, buffer, size);
	});
}

PTX_API int32_t PtxPdfForms_ChoiceItem_SetDisplayNameW(void* handle, const char16_t* displayName)
{
	return guard<int32_t>(0, [&]() -> int32_t {
		ChoiceItemObject& item = itemOf(handle);
		if (!displayName)
			fail(IllegalArgument, "The display name must not be null.");
		setOption(item.field, item.index, option(item.field, item.index).first, toUtf8(displayName));
		refreshAppearances(*item.doc, item.field);
		return 1;
	});
}

PTX_API size_t PtxPdfForms_ChoiceItem_GetExportNameW(void* handle, char16_t* buffer, size_t size)
{
	return guard<size_t>(0, [&]() -> size_t {
		ChoiceItemObject& item = itemOf(handle);
		return putString(option(item.field, item.index).first, buffer, size);
	});
}

// Sets the export name (null: the display name); the field's value follows when the item is chosen.
PTX_API int32_t PtxPdfForms_ChoiceItem_SetExportNameW(void* handle, const char16_t* exportName)
{
	return guard<int32_t>(0, [&]() -> int32_t {
		ChoiceItemObject& item = itemOf(handle);
		auto chosen = chosenIndices(item.field);
		std::string display = option(item.field, item.index).second;
		setOption(item.field, item.index, exportName ? toUtf8(exportName) : display, display);
		if (std::find(chosen.begin(), chosen.end(), item.index) != chosen.end())
			setChosen(*item.doc, item.field, chosen);
		return 1;
	});
}
