// Stands in for SharePoint's object model (Microsoft.SharePoint.dll), the host program, which can't be had here:
// only the members that the project and its example call, each doing the plain thing its callers need.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;

namespace Microsoft.SharePoint
{
	public enum SPFieldType
	{
		Invalid,
		Counter,
		Text,
		Lookup,
		User,
		Calculated
	}

	/// <summary>
	/// The site and list of the page being served; the host sets it.
	/// </summary>
	public class SPContext
	{
		public static SPContext Current { get; set; }
		public SPSite Site { get; set; }
		public SPList List { get; set; }
	}

	public class SPSite
	{
		public SPWeb RootWeb { get; } = new SPWeb();

		public SPWeb OpenWeb(Guid id)
		{
			if (id != RootWeb.ID)
			{
				throw new ArgumentException("No web with id " + id);
			}
			return RootWeb;
		}
	}

	public class SPWeb : IDisposable
	{
		public Guid ID { get; } = Guid.NewGuid();
		public Dictionary<Guid, SPList> Lists { get; } = new Dictionary<Guid, SPList>();

		public void Dispose()
		{
		}
	}

	public class SPList
	{
		private readonly List<SPListItem> items = new List<SPListItem>();

		/// <summary>
		/// Adds the list to the web, with the ID and Title fields every list has.
		/// </summary>
		public SPList(SPWeb web)
		{
			ParentWeb = web;
			Fields.Add(new SPField(Fields, "Counter", "ID"));
			Fields.Add(new SPField(Fields, "Text", "Title"));
			web.Lists.Add(ID, this);
		}

		public Guid ID { get; } = Guid.NewGuid();
		public SPWeb ParentWeb { get; }
		public SPFieldCollection Fields { get; } = new SPFieldCollection();

		public SPListItem AddItem()
		{
			SPListItem item = new SPListItem(this);
			item["ID"] = items.Count + 1;
			items.Add(item);
			return item;
		}

		/// <summary>
		/// Evaluates the query's Where (Eq, BeginsWith or Contains on one field), compared
		/// case-insensitively with the string form of each item's value; no query gives every item.
		/// A number value that isn't a number fails, as in SharePoint.
		/// </summary>
		public SPListItemCollection GetItems(SPQuery query)
		{
			XElement condition = string.IsNullOrEmpty(query.Query) ? null
				: XElement.Parse("<Query>" + query.Query + "</Query>").Element("Where").Elements().Single();
			double number;
			if (condition != null && new[] { "Integer", "Number" }.Contains((string)condition.Element("Value").Attribute("Type"))
				&& !double.TryParse(condition.Element("Value").Value, out number))
			{
				throw new FormatException("Not a number: " + condition.Element("Value").Value);
			}
			SPListItemCollection result = new SPListItemCollection();
			result.AddRange(items.Where(item => condition == null || Matches(condition, item)));
			return result;
		}

		private static bool Matches(XElement condition, SPListItem item)
		{
			string value = Convert.ToString(item[condition.Element("FieldRef").Attribute("Name").Value]);
			string wanted = condition.Element("Value").Value;
			switch (condition.Name.LocalName)
			{
				case "Eq":
					return string.Equals(value, wanted, StringComparison.OrdinalIgnoreCase);
				case "BeginsWith":
					return value.StartsWith(wanted, StringComparison.OrdinalIgnoreCase);
				case "Contains":
					return value.IndexOf(wanted, StringComparison.OrdinalIgnoreCase) >= 0;
			}
			throw new NotSupportedException("CAML " + condition.Name);
		}
	}

	public class SPQuery
	{
		public string Query { get; set; }
	}

	public class SPListItemCollection : List<SPListItem>
	{
	}

	public class SPListItem
	{
		private readonly Dictionary<string, object> values = new Dictionary<string, object>();
		private readonly SPList list;

		public SPListItem(SPList list)
		{
			this.list = list;
		}

		public object this[string fieldName]
		{
			get
			{
				object value;
				return values.TryGetValue(fieldName, out value) ? value : null;
			}
			set
			{
				values[fieldName] = value;
			}
		}

		public SPFieldCollection Fields
		{
			get
			{
				return list.Fields;
			}
		}

		public SPWeb Web
		{
			get
			{
				return list.ParentWeb;
			}
		}
	}

	public class SPFieldCollection : List<SPField>
	{
		public bool ContainsField(string fieldName)
		{
			return this.Any(field => field.InternalName == fieldName || field.Title == fieldName);
		}

		public SPField GetFieldByInternalName(string internalName)
		{
			SPField found = this.FirstOrDefault(field => field.InternalName == internalName);
			if (found == null)
			{
				throw new ArgumentException("No field " + internalName);
			}
			return found;
		}
	}

	/// <summary>
	/// A field, kept as its schema XML.
	/// </summary>
	public class SPField
	{
		private readonly XElement schema;

		/// <summary>
		/// The field of that name in the collection.
		/// </summary>
		public SPField(SPFieldCollection fields, string fieldName)
		{
			schema = new XElement(fields.GetFieldByInternalName(fieldName).schema);
		}

		public SPField(SPFieldCollection fields, string typeName, string displayName)
		{
			schema = new XElement("Field", new XAttribute("Type", typeName),
				new XAttribute("DisplayName", displayName), new XAttribute("Name", displayName));
		}

		public string Title
		{
			get
			{
				return schema.Attribute("DisplayName").Value;
			}
		}

		public string InternalName
		{
			get
			{
				return schema.Attribute("Name").Value;
			}
		}

		/// <summary>
		/// Invalid for a type name that is not a built-in type.
		/// </summary>
		public SPFieldType Type
		{
			get
			{
				SPFieldType type;
				return Enum.TryParse(schema.Attribute("Type").Value, out type) ? type : SPFieldType.Invalid;
			}
		}

		public string SchemaXml
		{
			get
			{
				return schema.ToString(SaveOptions.DisableFormatting);
			}
		}

		public virtual WebControls.BaseFieldControl FieldRenderingControl
		{
			get
			{
				return null;
			}
		}

		public virtual object GetFieldValue(string value)
		{
			return value;
		}

		internal void SetFieldAttributeValue(string name, string value)
		{
			schema.SetAttributeValue(name, value);
		}
	}

	public class SPFieldLookup : SPField
	{
		public SPFieldLookup(SPFieldCollection fields, string fieldName)
			: base(fields, fieldName)
		{
		}

		public SPFieldLookup(SPFieldCollection fields, string typeName, string displayName)
			: base(fields, typeName, displayName)
		{
		}

		public string LookupList { get; set; }
		public string LookupField { get; set; }
		public Guid LookupWebId { get; set; }

		/// <summary>
		/// Setting it writes Mult and the lookup Type (LookupMulti or Lookup) into the schema.
		/// </summary>
		private bool allowMultipleValues;
		public virtual bool AllowMultipleValues
		{
			get
			{
				return allowMultipleValues;
			}
			set
			{
				allowMultipleValues = value;
				SetFieldAttributeValue("Mult", value ? "TRUE" : "FALSE");
				SetFieldAttributeValue("Type", value ? "LookupMulti" : "Lookup");
			}
		}

		/// <summary>
		/// Parses a stored "id;#text" value: a collection when multi, null when empty.
		/// </summary>
		public override object GetFieldValue(string value)
		{
			if (string.IsNullOrEmpty(value))
			{
				return null;
			}
			if (AllowMultipleValues)
			{
				return new SPFieldLookupValueCollection(value);
			}
			return new SPFieldLookupValue(value);
		}
	}

	public class SPFieldLookupValue
	{
		public SPFieldLookupValue(string fieldValue)
		{
			int separator = fieldValue.IndexOf(";#", StringComparison.Ordinal);
			LookupId = int.Parse(fieldValue.Substring(0, separator));
			LookupValue = fieldValue.Substring(separator + 2);
		}

		public int LookupId { get; }
		public string LookupValue { get; }
	}

	public class SPFieldLookupValueCollection : List<SPFieldLookupValue>
	{
		public SPFieldLookupValueCollection(string fieldValue)
		{
			string[] parts = fieldValue.Split(new[] { ";#" }, StringSplitOptions.None);
			for (int i = 0; i + 1 < parts.Length; i += 2)
			{
				Add(new SPFieldLookupValue(parts[i] + ";#" + parts[i + 1]));
			}
		}
	}

	public class SPUser
	{
		public string Name { get; set; }
	}

	/// <summary>
	/// A user value "id;#name"; the user is the one it names.
	/// </summary>
	public class SPFieldUserValue : SPFieldLookupValue
	{
		public SPFieldUserValue(SPWeb web, string fieldValue)
			: base(fieldValue)
		{
			User = new SPUser { Name = LookupValue };
		}

		public SPUser User { get; }
	}

	/// <summary>
	/// The parts of a ";#"-separated value, empty parts dropped.
	/// </summary>
	public class SPFieldMultiChoiceValue : List<string>
	{
		public SPFieldMultiChoiceValue(string fieldValue)
			: base(fieldValue.Split(new[] { ";#" }, StringSplitOptions.RemoveEmptyEntries))
		{
		}
	}
}

namespace Microsoft.SharePoint.ApplicationPages
{
	/// <summary>
	/// SharePoint's own lookup column settings control.
	/// </summary>
	public class LookupFieldEditor : System.Web.UI.UserControl
	{
	}
}
