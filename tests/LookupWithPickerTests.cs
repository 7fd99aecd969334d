/*
 * Runs the example program as its own mono process and checks its printed lines, then tests the
 * editor, dialog and column directly against an in-memory site. The constructor builds that site
 * and sets the static SPContext.Current before any test body runs. xUnit makes a new instance for
 * each test, so each test gets fresh lists and a fresh editor.
 */
using System;
using System.Data;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Web.UI;
using Microsoft.SharePoint;
using Microsoft.SharePoint.WebControls;
using Xunit;

namespace LookupWithPicker.Tests
{
	/// <summary>
	/// The example run as README starts it, then the rules the jobs rest on, on a site built here:
	/// a target list of "Alpha", "Alps" and "Beta & Co".
	/// </summary>
	public class LookupWithPickerTests
	{
		private readonly SPWeb web;
		private readonly SPList list;
		private readonly CustomLookupEntityEditor editor;

		public LookupWithPickerTests()
		{
			// AddItem numbers items by count, so Alpha, Alps and "Beta & Co" get IDs 1, 2 and 3,
			// which the expected descriptions below depend on.
			SPSite site = new SPSite();
			web = site.RootWeb;
			list = new SPList(web);
			foreach (string title in new[] { "Alpha", "Alps", "Beta & Co" })
			{
				list.AddItem()["Title"] = title;
			}
			// BaseFieldControl.Field resolves its field through this static context, so it must be
			// set before any field control is used.
			SPContext.Current = new SPContext { Site = site, List = list };
			// CustomProperty packs the target as "listId#Title#webId", the same form the second
			// dialog in DialogSearchesByColumn is given.
			editor = new CustomLookupEntityEditor { CustomProperty = list.ID + "#Title#" + web.ID };
		}

		[Fact]
		public void ExampleRunsEveryFormJob()
		{
			string root = AppDomain.CurrentDomain.BaseDirectory;
			// Walks up from the test binary's folder until a folder holding "example" is found.
			// TrimEnd('/') makes GetDirectoryName drop a folder rather than just the trailing
			// slash.
			while (!Directory.Exists(Path.Combine(root, "example")))
			{
				root = Path.GetDirectoryName(root.TrimEnd('/'));
			}
			string items = Path.GetTempFileName();
			// "Beta & 2" makes the search for "2" differ by column: it matches only item 3 in
			// Title, but only item 2 by ID.
			File.WriteAllText(items, "Alpha\nAlps\nBeta & 2\n");
			// In the typed text, Alpha resolves by title, "3" resolves by ID, and "Al" stays
			// unresolved with prefix suggestions; "multi" turns on multiple values.
			ProcessStartInfo start = new ProcessStartInfo("mono", "example/bin/site/bin/LookupWithPicker.Example.exe \"" + items + "\" \"Alpha; 3; Al\" 2 multi")
			{
				WorkingDirectory = root,
				UseShellExecute = false,
				RedirectStandardOutput = true
			};
			using (Process example = Process.Start(start))
			{
				// Output is read to the end before WaitForExit, so a full output pipe can't stall
				// the child process.
				string output = example.StandardOutput.ReadToEnd();
				example.WaitForExit();
				File.Delete(items);
				Assert.Equal(0, example.ExitCode);
				foreach (string line in new[]
				{
					"2. column: <Field Type=\"LookupWithPicker\"",
					"   settings control: LookupWithPicker.LookupWithPickerFieldEditor",
					"3. new form: rows 3, buttons under True, multi True",
					"   entity: 1. Alpha\n   entity: 3. Beta & 2\n   unresolved: Al, suggestions: 1. Alpha, 2. Alps\n   value: 1;#1. Alpha;#3;#3. Beta & 2\n",
					"4. dialog, Title \"2\": header ID 30% | Title 70%\n   row: 3 | Beta & 2 -> entity 3 \"Beta & 2\"\n",
					"4. dialog, ID \"2\": header ID 30% | Title 70%\n   row: 2 | Alps -> entity 2 \"Alps\"\n",
					"5. edit form: 1. Alpha, 3. Beta & 2\n"
				})
				{
					Assert.Contains(line, output);
				}
			}
		}

		[Fact]
		public void ValidateEntityMatchesTextThenId()
		{
			// Matching ignores case, and a number matches by ID; a resolved Description reads "ID.
			// Title".
			Assert.Equal("2. Alps", editor.ValidateEntity(new PickerEntity { Key = "alps", DisplayText = "alps" }).Description);
			Assert.Equal("3. Beta & Co", editor.ValidateEntity(new PickerEntity { Key = "3", DisplayText = "3" }).Description);
			PickerEntity unknown = new PickerEntity { Key = "Zed", DisplayText = "Zed" };
			// An entity that matches nothing, even an empty one, comes back as the same instance,
			// still unresolved.
			Assert.Same(unknown, editor.ValidateEntity(unknown));
			Assert.False(unknown.IsResolved);
			PickerEntity empty = new PickerEntity { Key = "", DisplayText = "" };
			Assert.Same(empty, editor.ValidateEntity(empty));
		}

		[Fact]
		public void UnresolvedTextGetsPrefixSuggestions()
		{
			editor.PostTypedText("Al; Beta &");
			Assert.Equal(new[] { "1. Alpha", "2. Alps" }, Suggestions(0));
			Assert.Equal(new[] { "3. Beta & Co" }, Suggestions(1));
		}

		[Fact]
		public void GetEntityByIdGivesNullForZeroAndMissingIds()
		{
			Assert.Null(editor.GetEntityById(0));
			// Items hold IDs 1 to 3, so neither 0 nor 4 finds one.
			Assert.Null(editor.GetEntityById(4));
		}

		[Fact]
		public void DialogSearchesByColumn()
		{
			// Empty text gives every row; "& c" matches "Beta & Co" ignoring case. The test
			// expects the column "Other", which the list lacks, to give all rows, and "x" in ID to
			// give none.
			Assert.Equal(new[] { "1", "2", "3" }, Search("Title", ""));
			Assert.Equal(new[] { "2" }, Search("ID", "2"));
			Assert.Equal(new[] { "3" }, Search("Title", "& c"));
			Assert.Equal(new[] { "1", "2", "3" }, Search("Other", "Alps"));
			Assert.Empty(Search("ID", "x"));
			// Two dialogs loaded together, on lists whose fields differ, keep their own column names.
			SPList other = new SPList(web);
			other.Fields.Add(new SPField(other.Fields, "Text", "Ref"));
			other.AddItem()["Ref"] = "Alps";
			// The other list's only item has ID 1 and Ref "Alps", so its row reads "1 Alps Alps"
			// while the first reads ID 2, Title Alps.
			CustomLookupPickerDialog[] dialogs = { LoadDialog(editor.CustomProperty), LoadDialog(other.ID + "#Ref#" + web.ID) };
			Assert.Equal(new[] { 1, 1 }, dialogs.Select(dialog => dialog.QueryControl.Search("Alps")));
			Assert.Equal(new[] { "2 Alps Alps", "1 Alps Alps" }, dialogs.Select(dialog => string.Join(" ", dialog.ResultControl.ColumnNames.Cast<string>()
				.Select(name => dialog.Results.Rows[0][name]).Append(dialog.QueryControl.GetEntity(dialog.Results.Rows[0]).DisplayText))));
		}

		[Fact]
		public void GetFieldValueGivesDisplayTextByFieldType()
		{
			// Values are stored raw, "id;#text" for lookup, user and calculated fields; the
			// expected result is the text after the separator.
			list.Fields.Add(new SPField(list.Fields, "Lookup", "Ref"));
			list.Fields.Add(new SPField(list.Fields, "User", "Owner"));
			list.Fields.Add(new SPField(list.Fields, "Calculated", "Sum"));
			SPListItem item = list.AddItem();
			item["Title"] = "Delta";
			item["Ref"] = "7;#Seven";
			item["Owner"] = "5;#Ann Lee";
			item["Sum"] = "string;#Total";
			Assert.Equal("Delta", SPFieldLookupWithPicker.GetFieldValue(item, "Title"));
			Assert.Equal("Seven", SPFieldLookupWithPicker.GetFieldValue(item, "Ref"));
			Assert.Equal("Ann Lee", SPFieldLookupWithPicker.GetFieldValue(item, "Owner"));
			Assert.Equal("Total", SPFieldLookupWithPicker.GetFieldValue(item, "Sum"));
			// An absent field and a null value both give an empty string.
			Assert.Equal("", SPFieldLookupWithPicker.GetFieldValue(item, "Missing"));
			item["Title"] = null;
			Assert.Equal("", SPFieldLookupWithPicker.GetFieldValue(item, "Title"));
		}

		[Fact]
		public void MultiKeepsTypeAndGrowsTheEditor()
		{
			SPFieldLookupWithPicker field = new SPFieldLookupWithPicker(list.Fields, "LookupWithPicker", "Target");
			// The base setter writes Type "LookupMulti", yet the schema must keep
			// "LookupWithPicker".
			field.AllowMultipleValues = true;
			Assert.Contains("Type=\"LookupWithPicker\"", field.SchemaXml);
			Assert.Equal(1, editor.Rows);
			Assert.False(editor.PlaceButtonsUnderEntityEditor);
			editor.MultiSelect = true;
			Assert.Equal(3, editor.Rows);
			Assert.True(editor.PlaceButtonsUnderEntityEditor);
		}

		private string[] Suggestions(int index)
		{
			return ((PickerEntity)editor.Entities[index]).MultipleMatches.Cast<PickerEntity>().Select(entity => entity.Description).ToArray();
		}

		/// <summary>
		/// The dialog's search in one column; gives the IDs of the rows.
		/// </summary>
		private string[] Search(string column, string text)
		{
			// The one column added becomes the list's selected value, which Search passes as the
			// column to query.
			CustomLookupPickerDialog dialog = new CustomLookupPickerDialog { CustomProperty = editor.CustomProperty };
			dialog.QueryControl.ColumnList.Items.Add(column);
			dialog.QueryControl.Search(text);
			return dialog.Results.Rows.Cast<DataRow>().Select(row => row["ID"].ToString()).ToArray();
		}

		/// <summary>
		/// A dialog on a page, its query control loaded as the page loads it.
		/// </summary>
		private static CustomLookupPickerDialog LoadDialog(string customProperty)
		{
			CustomLookupPickerDialog dialog = new CustomLookupPickerDialog { CustomProperty = customProperty };
			new Page().Controls.Add(dialog);
			// OnLoad is protected on Control, so reflection calls it on the query control as the
			// page would.
			typeof(Control).GetMethod("OnLoad", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(dialog.QueryControl, new object[] { EventArgs.Empty });
			return dialog;
		}
	}
}
