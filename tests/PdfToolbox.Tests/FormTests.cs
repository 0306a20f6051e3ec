/*
 * Exercises interactive form fields. The tests read a sample file's field tree and signature
 * fields, build forms field by field, and check values, appearances and error codes after writing
 * and reopening. CreateForm drives most tests: the callback creates fields and returns them by
 * name. CreateForm then gives every field that has no widget, radio groups excepted, one
 * row-placed widget, puts every widget on the single page and registers the field under its key.
 * Written output is checked through the library and also through qpdf's JSON and QDF output and
 * pdftotext, so the PDF itself is tested, not only the round trip.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.Json;
using TalvoDor.BraviRen.PdfToolbox.Geometry;
using TalvoDor.BraviRen.PdfToolbox.Geometry.Real;
using TalvoDor.BraviRen.PdfToolbox.Internal;
using TalvoDor.BraviRen.PdfToolbox.Pdf;
using TalvoDor.BraviRen.PdfToolbox.Pdf.Forms;
using Xunit;

namespace TalvoDor.BraviRen.PdfToolbox.Tests
{
	public class FormTests
	{
		/// <summary>
		/// A fixed widget box for fields whose widget is not placed by row.
		/// </summary>
		static readonly Rectangle Box = new Rectangle { Left = 10, Bottom = 10, Right = 110, Top = 30 };

		static Document OpenSample()
		{
			return Document.Open(File.OpenRead(TestPdf.DataPath("forms_sample.pdf")), null);
		}

		static Rectangle Below(int row)
		{
			// Rows are 20-unit strips stepping down by 30 from 360–380: row 0 covers 360–380 and
			// row 8 covers 120–140.
			return new Rectangle { Left = 10, Bottom = 360 - 30 * row, Right = 110, Top = 380 - 30 * row };
		}

		// Creates a one-page document; fill adds fields and returns them by name, each widget going onto the page.
		static byte[] CreateForm(Func<Document, IDictionary<string, Field>> fill)
		{
			return TestPdf.Create(doc =>
			{
				Page page = Page.Create(doc, new Size { Width = 400, Height = 400 });
				doc.Pages.Add(page);
				int row = 0;
				foreach (var entry in fill(doc))
				{
					// Radio groups are skipped because their widgets belong to their buttons, and
					// adding a widget to the group itself is refused. A field that already has a
					// widget keeps it and uses up no row.
					if (!(entry.Value is RadioButtonGroup) && entry.Value.Widgets.Count == 0)
						entry.Value.AddNewWidget(Below(row++));
					foreach (Widget widget in entry.Value.Widgets)
						page.Widgets.Add(widget);
					doc.FormFields.Add(entry.Key, entry.Value);
				}
			});
		}

		[Fact]
		public void FieldTreeOfAFormReadsAsTheRightKinds()
		{
			using (Document doc = OpenSample())
			{
				FieldNodeMap fields = doc.FormFields;
				// Keys keep the order of the file's field list, and Keys, enumeration and Values
				// all agree on it.
				Assert.Equal(new[] { "person", "ok", "agree", "size", "colors", "city" }, fields.Keys);
				Assert.Equal(6, fields.Count);
				Assert.Equal(fields.Keys, fields.Select(entry => entry.Key));
				Assert.IsType<SubForm>(fields.Values.First());
				Assert.True(fields.ContainsKey("agree"));
				Assert.False(fields.ContainsKey("sig1"));
				Assert.True(fields.TryGetValue("ok", out FieldNode ok));
				Assert.False(fields.TryGetValue("nothing", out _));
				// Contains on a pair needs both the key and the node to match, so the same node
				// under an unknown name is not found.
				Assert.True(fields.Contains(new KeyValuePair<string, FieldNode>("ok", ok)));
				Assert.False(fields.Contains(new KeyValuePair<string, FieldNode>("nothing", ok)));

				// Lookup follows a dotted path through sub-forms and returns the same node as
				// indexing the parent's Children.
				var name = Assert.IsType<GeneralTextField>(fields.Lookup("person.name"));
				Assert.Equal(("Full name", "fullName", "Ada"), (name.DisplayName, name.ExportName, name.Text));
				Assert.True(name.Required);
				Assert.False(name.ReadOnly);
				Assert.Equal(HorizontalAlignment.Center, name.Alignment);
				Assert.Equal(12, name.FontSize);
				var person = Assert.IsType<SubForm>(fields["person"]);
				Assert.Equal(name, person.Children["name"]);
				Assert.Equal(4, Assert.IsType<CombTextField>(person.Children["pin"]).MaxLength);

				Widget okWidget = Assert.Single(Assert.IsType<PushButton>(ok).Widgets);
				Assert.True(okWidget.Hidden);
				Assert.True(okWidget.NoPrint);
				Assert.Equal(new Rectangle { Left = 10, Bottom = 290, Right = 60, Top = 310 }, okWidget.BoundingBox);
				var agree = Assert.IsType<CheckBox>(fields["agree"]);
				Assert.True(agree.Checked && agree.ReadOnly);
				Assert.Equal("On", agree.CheckedExportName);
				var size = Assert.IsType<RadioButtonGroup>(fields["size"]);
				Assert.Equal(new[] { "S", "L" }, size.Buttons.Select(b => b.ExportName).ToArray());
				Assert.Equal(size.Buttons[1], size.ChosenButton);
				Assert.Single(size.Buttons[0].Widgets);
				var colors = Assert.IsType<ListBox>(fields["colors"]);
				Assert.True(colors.DoNotExport);
				// An item's export name can differ from its display name ("Red" and "r") or be
				// equal to it ("Green").
				Assert.Equal(new[] { "Red/r", "Green/Green" }, colors.Items.Select(i => i.DisplayName + "/" + i.ExportName).ToArray());
				Assert.Equal(colors.Items[1], Assert.Single(colors.ChosenItems));
				var city = Assert.IsType<ComboBox>(fields["city"]);
				Assert.True(city.CanEdit);
				// An editable combo box holding typed text has no chosen item; the text sits in
				// EditableItemName instead.
				Assert.Null(city.ChosenItem);
				Assert.Equal("Zug", city.EditableItemName);

				// Page widgets include every radio button's widget, so the page holds 12 widgets
				// against 6 top-level fields.
				Assert.Equal(12, doc.Pages[0].Widgets.Count);
				Assert.Contains(okWidget, doc.Pages[0].Widgets);
			}
		}

		[Fact]
		public void CreatedFormIsWrittenAsAWorkingAcroForm()
		{
			byte[] pdf = CreateForm(doc =>
			{
				var radio = RadioButtonGroup.Create(doc);
				// The buttons are placed by hand at rows 6 and 7, clear of rows 0–4, which
				// CreateForm gives to the five dictionary fields that have no widget.
				radio.AddNewButton("a").AddNewWidget(Below(6));
				radio.AddNewButton("b").AddNewWidget(Below(7));
				// The sub-form is registered inside the callback, before CreateForm adds the
				// returned fields, which is why SubForm comes first in the order asserted after
				// reopening.
				var sub = SubForm.Create(doc);
				sub.Children.Add("inner", GeneralTextField.Create(doc));
				((Field)sub.Children["inner"]).AddNewWidget(Below(8));
				// CreateForm does not reach nested fields, so this widget is put on the page here.
				doc.Pages[0].Widgets.Add(((Field)sub.Children["inner"]).Widgets[0]);
				doc.FormFields.Add("sub", sub);
				return new Dictionary<string, Field>
				{
					["text"] = GeneralTextField.Create(doc),
					["comb"] = CombTextField.Create(doc, 5),
					["check"] = CheckBox.Create(doc),
					["list"] = ListBox.Create(doc),
					["combo"] = ComboBox.Create(doc),
					["radio"] = radio,
				};
			});

			// qpdf reads the written AcroForm on its own. Distinct collapses repeated
			// name-and-type pairs so each field is expected once, with nested fields under their
			// dotted full names.
			using (JsonDocument json = JsonDocument.Parse(TestPdf.Tool("qpdf", pdf, "--json", "--json-key=acroform", "FILE")))
			{
				var types = json.RootElement.GetProperty("acroform").GetProperty("fields").EnumerateArray()
					.Select(f => f.GetProperty("fullname").GetString() + " " + f.GetProperty("fieldtype").GetString()).Distinct();
				Assert.Equal(new[] { "sub.inner /Tx", "text /Tx", "comb /Tx", "check /Btn", "list /Ch", "combo /Ch", "radio /Btn" }, types);
			}
			using (Document doc = TestPdf.Open(pdf))
			{
				Assert.Equal(new[] { typeof(SubForm), typeof(GeneralTextField), typeof(CombTextField), typeof(CheckBox), typeof(ListBox),
					typeof(ComboBox), typeof(RadioButtonGroup) }, doc.FormFields.Values.Select(f => f.GetType()));
				// Five row widgets, two radio buttons and the nested text field make 8.
				Assert.Equal(8, doc.Pages[0].Widgets.Count);
				Assert.Equal(Below(8), ((Field)doc.FormFields.Lookup("sub.inner")).Widgets[0].BoundingBox);
			}
		}

		[Fact]
		public void FilledValuesAreWrittenAndReadBack()
		{
			byte[] pdf = CreateForm(doc =>
			{
				var text = GeneralTextField.Create(doc);
				text.Text = "Hello form";
				text.Alignment = HorizontalAlignment.Right;
				text.FontSize = 9;
				text.MaxLength = 20;
				text.Multiline = text.DoNotSpellCheck = text.DoNotScroll = true;
				var secret = GeneralTextField.Create(doc);
				// With its own widget at Box, this field takes no row, so the rows go text 0,
				// check 1, list 2, combo 3 and empty 4.
				secret.AddNewWidget(Box);
				secret.Text = "hidden";
				secret.Password = true;
				var check = CheckBox.Create(doc);
				check.Checked = true;
				var radio = RadioButtonGroup.Create(doc);
				// Rows 5 and 6 keep the radio buttons clear of rows 0–4 used by the other fields.
				radio.AddNewButton("x").AddNewWidget(Below(5));
				radio.AddNewButton("y").AddNewWidget(Below(6));
				radio.ChosenButton = radio.Buttons[1];
				var list = ListBox.Create(doc);
				list.AllowMultiSelect = true;
				foreach (string item in new[] { "one", "two", "three", "four" })
					list.AddNewItem(item);
				list.Items[0].ExportName = "1";
				list.ChosenItems.Add(list.Items[0]);
				list.ChosenItems.Add(list.Items[2]);
				list.ChosenItems.Add(list.Items[3]);
				// Item 3 is chosen and then unchosen, and item 1 ("two") is removed. Items 0 and 2
				// stay chosen and read back with the exports "1" and "three".
				list.ChosenItems.Remove(list.Items[3]);
				list.Items.RemoveAt(1);
				var combo = ComboBox.Create(doc);
				// Setting only the display name leaves the export name as the text given to
				// AddNewItem, "Bern".
				combo.AddNewItem("Bern").DisplayName = "Berne";
				combo.AddNewItem("Basel");
				combo.ChosenItem = combo.Items[1];
				var empty = ComboBox.Create(doc);
				empty.AddNewItem("gone");
				empty.CanEdit = true;
				empty.EditableItemName = "typed";
				// Clearing the items still leaves the typed editable text in place, as the
				// read-back below shows.
				empty.Items.Clear();
				return new Dictionary<string, Field>
				{
					["text"] = text, ["secret"] = secret, ["check"] = check, ["radio"] = radio, ["list"] = list, ["combo"] = combo, ["empty"] = empty,
				};
			});

			using (Document doc = TestPdf.Open(pdf))
			{
				var text = (GeneralTextField)doc.FormFields["text"];
				Assert.Equal(("Hello form", HorizontalAlignment.Right, 9.0, 20), (text.Text, text.Alignment, text.FontSize.Value, text.MaxLength.Value));
				Assert.True(text.Multiline && text.DoNotSpellCheck && text.DoNotScroll && !text.Password);
				Assert.True(((GeneralTextField)doc.FormFields["secret"]).Password);
				var check = (CheckBox)doc.FormFields["check"];
				Assert.True(check.Checked);
				// This check box was created without an export name and reads back "Yes" as its
				// checked value, while the sample file's check box uses "On".
				Assert.Equal("Yes", check.CheckedExportName);
				Assert.Equal("y", ((RadioButtonGroup)doc.FormFields["radio"]).ChosenButton.ExportName);
				var list = (ListBox)doc.FormFields["list"];
				Assert.True(list.AllowMultiSelect);
				Assert.Equal(new[] { "one", "three", "four" }, list.Items.Select(i => i.DisplayName));
				Assert.Equal(new[] { "1", "three" }, list.ChosenItems.Select(i => i.ExportName));
				var combo = (ComboBox)doc.FormFields["combo"];
				Assert.Equal(("Berne", "Bern"), (combo.Items[0].DisplayName, combo.Items[0].ExportName));
				Assert.Equal("Basel", combo.ChosenItem.DisplayName);
				// A combo box that cannot be edited reports no editable text, even though it has a
				// chosen item.
				Assert.Null(combo.EditableItemName);
				var empty = (ComboBox)doc.FormFields["empty"];
				Assert.Empty(empty.Items);
				Assert.Equal("typed", empty.EditableItemName);
			}

			string shown = TestPdf.Tool("pdftotext", pdf, "FILE", "-");
			Assert.Contains("Hello form", shown);
			Assert.Contains("Basel", shown);
			// The password field's value is absent from the extracted text, while the plain text
			// field's value is present.
			Assert.DoesNotContain("hidden", shown);
		}

		[Fact]
		public void ChoiceFieldsShowTheDisplayTextsOfTheirItems()
		{
			byte[] pdf = CreateForm(doc =>
			{
				var combo = ComboBox.Create(doc);
				combo.AddNewItem("Basel").ExportName = "BS";
				combo.AddNewItem("Genf").ExportName = "GE";
				combo.ChosenItem = combo.Items[0];
				var list = ListBox.Create(doc);
				list.AddNewWidget(new Rectangle { Left = 200, Bottom = 300, Right = 300, Top = 360 });
				list.AllowMultiSelect = true;
				foreach (string name in new[] { "Red", "Green", "Blue" })
					list.AddNewItem(name).ExportName = name.Substring(0, 1).ToLower();
				list.ChosenItems.Add(list.Items[0]);
				list.ChosenItems.Add(list.Items[2]);
				return new Dictionary<string, Field> { ["combo"] = combo, ["list"] = list };
			});

			// QDF output leaves content streams uncompressed, so appearance operators can be
			// searched as plain text.
			string qdf = TestPdf.Qdf(pdf);
			foreach (string shown in new[] { "(Basel) Tj", "(Red) Tj", "(Green) Tj", "(Blue) Tj" })
				Assert.Contains(shown, qdf);
			// Appearances show display texts, not export names such as "BS".
			Assert.DoesNotContain("(BS) Tj", qdf);
			// Two filled rectangles appear, one per chosen list item.
			Assert.Equal(2, System.Text.RegularExpressions.Regex.Matches(qdf, " re f").Count);
		}

		[Fact]
		public void NullChosenButtonAndCheckedFalseClearTheValues()
		{
			byte[] pdf = CreateForm(doc =>
			{
				var radio = RadioButtonGroup.Create(doc);
				radio.AddNewButton("x").AddNewWidget(Box);
				radio.ChosenButton = radio.Buttons[0];
				// Clearing a value after setting it must leave nothing of the earlier value in the
				// written file, for both the radio group and the check box.
				radio.ChosenButton = null;
				var check = CheckBox.Create(doc);
				check.Checked = true;
				check.Checked = false;
				return new Dictionary<string, Field> { ["radio"] = radio, ["check"] = check };
			});

			using (Document doc = TestPdf.Open(pdf))
			{
				Assert.Null(((RadioButtonGroup)doc.FormFields["radio"]).ChosenButton);
				Assert.False(((CheckBox)doc.FormFields["check"]).Checked);
			}
		}

		[Fact]
		public void CopiedFieldKeepsItsValueAndWidgets()
		{
			byte[] pdf;
			using (Document source = OpenSample())
			{
				pdf = TestPdf.Create(doc =>
				{
					Page page = Page.Create(doc, new Size { Width = 400, Height = 400 });
					doc.Pages.Add(page);
					foreach (string name in new[] { "size", "person" })
					{
						// FieldNode.Copy brings each field over from the open sample, but the
						// widgets still have to be put on a page by hand.
						FieldNode copy = FieldNode.Copy(doc, source.FormFields[name]);
						doc.FormFields.Add(name, copy);
					}
					var size = (RadioButtonGroup)doc.FormFields["size"];
					foreach (Widget widget in size.Widgets)
						page.Widgets.Add(widget);
					// The size group's two button widgets plus the name field's widget make the 3
					// widgets on the reopened page.
					page.Widgets.Add(((Field)doc.FormFields.Lookup("person.name")).Widgets[0]);
				});
			}

			using (Document doc = TestPdf.Open(pdf))
			{
				var size = (RadioButtonGroup)doc.FormFields["size"];
				Assert.Equal("L", size.ChosenButton.ExportName);
				Assert.Equal(2, size.Buttons.Count);
				Assert.Equal("Ada", ((TextField)doc.FormFields.Lookup("person.name")).Text);
				Assert.Equal(3, doc.Pages[0].Widgets.Count);
				// The second button keeps the rectangle it had in the source document.
				Assert.Equal(new Rectangle { Left = 40, Bottom = 230, Right = 60, Top = 250 }, size.Buttons[1].Widgets[0].BoundingBox);
			}
		}

		[Fact]
		public void SignatureFieldsReadAsTheirKinds()
		{
			using (Document doc = OpenSample())
			{
				SignatureFieldList fields = doc.SignatureFields;
				Assert.Equal(new[] { typeof(SignatureField), typeof(DocumentSignature), typeof(DocMdpSignature), typeof(DocumentTimeStamp) },
					fields.Select(f => f.GetType()));
				// Only the second signature field is visible.
				Assert.Equal(new[] { false, true, false, false }, fields.Select(f => f.IsVisible));
				var signed = (DocumentSignature)fields[1];
				Assert.Equal(("Ada Lovelace", "London", "Approved", "ada@example.org"), (signed.Name, signed.Location, signed.Reason, signed.ContactInfo));
				Assert.Equal(new DateTimeOffset(2024, 1, 31, 12, 0, 0, TimeSpan.FromHours(1)), signed.Date);
				var mdp = (DocMdpSignature)fields[2];
				Assert.Equal(MdpPermissions.NoChanges, mdp.Permissions);
				Assert.Null(mdp.Location);
				Assert.Equal(new DateTimeOffset(2023, 6, 15, 8, 30, 0, TimeSpan.Zero), mdp.Date);
				// A time stamp without a date reads as null rather than failing.
				Assert.Null(((DocumentTimeStamp)fields[3]).Date);
			}
		}

		[Fact]
		public void InvalidFormChangesAreRefused()
		{
			using (Document other = OpenSample())
				TestPdf.Create(doc =>
				{
					// Lookup reports a missing path as ItemNotFound, while the dictionary indexer
					// follows the IDictionary rule and throws KeyNotFoundException.
					var e = Assert.Throws<PdfToolboxException>(() => doc.FormFields.Lookup("missing.name"));
					Assert.Equal(ErrorCode.ItemNotFound, e.ErrorCode);
					Assert.Throws<KeyNotFoundException>(() => doc.FormFields["missing"]);
					var text = GeneralTextField.Create(doc);
					doc.FormFields.Add("text", text);
					// A duplicate key is refused with the standard ArgumentException.
					Assert.Throws<ArgumentException>(() => doc.FormFields.Add("text", CheckBox.Create(doc)));
					// A node can be registered only once, so adding it under a second name is an
					// illegal state.
					e = Assert.Throws<PdfToolboxException>(() => doc.FormFields.Add("again", text));
					Assert.Equal(ErrorCode.IllegalState, e.ErrorCode);
					// Dots separate path parts in Lookup, so a top-level name may not contain one.
					e = Assert.Throws<PdfToolboxException>(() => doc.FormFields.Add("a.b", CheckBox.Create(doc)));
					Assert.Equal(ErrorCode.IllegalArgument, e.ErrorCode);
					// A node from another document must be copied with FieldNode.Copy before it
					// can be added.
					e = Assert.Throws<PdfToolboxException>(() => doc.FormFields.Add("foreign", other.FormFields["ok"]));
					Assert.Equal(ErrorCode.IllegalArgument, e.ErrorCode);
					Assert.Throws<ArgumentNullException>(() => FieldNode.Copy(doc, null));

					text.MaxLength = 3;
					// "four" has 4 characters, one more than MaxLength 3.
					e = Assert.Throws<PdfToolboxException>(() => text.Text = "four");
					Assert.Equal(ErrorCode.IllegalArgument, e.ErrorCode);
					var list = ListBox.Create(doc);
					e = Assert.Throws<PdfToolboxException>(() => list.AddNewItem(null));
					Assert.Equal(ErrorCode.IllegalArgument, e.ErrorCode);
					list.ChosenItems.Add(list.AddNewItem("a"));
					// The list box is single-select unless AllowMultiSelect is set, so a second
					// chosen item is refused.
					e = Assert.Throws<PdfToolboxException>(() => list.ChosenItems.Add(list.AddNewItem("b")));
					Assert.Equal(ErrorCode.IllegalState, e.ErrorCode);
					// Indexing past the item count gives ItemNotFound, not
					// ArgumentOutOfRangeException.
					e = Assert.Throws<PdfToolboxException>(() => list.Items[5]);
					Assert.Equal(ErrorCode.ItemNotFound, e.ErrorCode);
					var radio = RadioButtonGroup.Create(doc);
					radio.AddNewButton("a");
					Assert.Single(radio.Buttons);
					// Export names within one radio group must be unique.
					e = Assert.Throws<PdfToolboxException>(() => radio.AddNewButton("a"));
					Assert.Equal(ErrorCode.Exists, e.ErrorCode);
					e = Assert.Throws<PdfToolboxException>(() => radio.AddNewWidget(Box));
					Assert.Equal(ErrorCode.IllegalState, e.ErrorCode);
					// EditableItemName requires CanEdit, which a new combo box does not have.
					e = Assert.Throws<PdfToolboxException>(() => ComboBox.Create(doc).EditableItemName = "x");
					Assert.Equal(ErrorCode.IllegalState, e.ErrorCode);
					// A comb count of zero is refused.
					e = Assert.Throws<PdfToolboxException>(() => CombTextField.Create(doc, 0));
					Assert.Equal(ErrorCode.IllegalArgument, e.ErrorCode);
				});
		}
	}
}
