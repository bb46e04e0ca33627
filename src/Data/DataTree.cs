using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;

namespace TorvoTro.OFE.Data
{
	///<summary>One node of an OFEdata tree: a name, a value and child nodes. Names compare without case.</summary>
	public class DataTree : ILoadable
	{
		private EventHandler onLoaded;
		private bool isLoaded;
		private readonly object loadLock = new object();

		public DataTree() { }

		public DataTree(string name)
		{
			Name = name;
		}

		public string Name = string.Empty;
		public string Value = string.Empty;
		public List<DataTree> Children = new List<DataTree>();
		public DataTree Parent;

		public string NameToLower { get { return Name.ToLowerInvariant(); } }

		public bool NameIs(string name)
		{
			return string.Equals(Name, name, StringComparison.OrdinalIgnoreCase);
		}

		///<summary>The value split at commas, each part trimmed.</summary>
		public List<string> ValueToList()
		{
			return Value.Split(',').Select(s => s.Trim()).ToList();
		}

#region Typed values: read in the invariant culture, 0 or false where the text does not read
		public int IntValue { get { return toInt(Value); } }
		public long LongIntValue { get { return toLong(Value); } }
		public float FloatValue { get { return toFloat(Value); } }
		public double DoubleValue { get { return toDouble(Value); } }
		public decimal DecimalValue { get { return toDecimal(Value); } }
		public bool BoolValue { get { return toBool(Value); } }

		public int IntName { get { return toInt(Name); } }
		public long LongIntName { get { return toLong(Name); } }
		public float FloatName { get { return toFloat(Name); } }
		public double DoubleName { get { return toDouble(Name); } }
		public decimal DecimalName { get { return toDecimal(Name); } }
		public bool BoolName { get { return toBool(Name); } }

		private static int toInt(string s) { int v; int.TryParse(s, NumberStyles.Integer, CultureInfo.InvariantCulture, out v); return v; }
		private static long toLong(string s) { long v; long.TryParse(s, NumberStyles.Integer, CultureInfo.InvariantCulture, out v); return v; }
		private static float toFloat(string s) { float v; float.TryParse(s, NumberStyles.Float, CultureInfo.InvariantCulture, out v); return v; }
		private static double toDouble(string s) { double v; double.TryParse(s, NumberStyles.Float, CultureInfo.InvariantCulture, out v); return v; }
		private static decimal toDecimal(string s) { decimal v; decimal.TryParse(s, NumberStyles.Number, CultureInfo.InvariantCulture, out v); return v; }
		private static bool toBool(string s) { bool v; bool.TryParse(s, out v); return v; }
#endregion

		///<summary>The first node of that name below this one, searching down the tree; null if none.</summary>
		public DataTree GetNode(string name)
		{
			return GetNode(name, null);
		}

		///<summary>The first node of that name below this one whose parent is named parentName (any parent if null).</summary>
		public DataTree GetNode(string name, string parentName)
		{
			foreach(DataTree child in Children)
			{
				if(child.NameIs(name) && (parentName == null || NameIs(parentName)))
					return child;
				DataTree found = child.GetNode(name, parentName);
				if(found != null)
					return found;
			}
			return null;
		}

#region Loading
		public string PathAndFilename { get; set; }

		public bool IsLoaded { get { return isLoaded; } }

		///<summary>Set after loading, the handler runs at once.</summary>
		public EventHandler OnLoaded
		{
			get { lock(loadLock) return onLoaded; }
			set
			{
				lock(loadLock)
					if(isLoaded)
						value(this, EventArgs.Empty);
					else
						onLoaded = value;
			}
		}

		///<summary>Reads an OFEdata file into this node: its nodes become this node's children.</summary>
		///<param name="path">Relative to Grunt.FullPath. With no extension, the first of OFEdata.Extensions that exists is added.</param>
		///<exception cref="FileNotFoundException">No such file.</exception>
		public void Load(string path)
		{
			path = Path.Combine(Grunt.FullPath, path);
			if(!Path.HasExtension(path))
				foreach(string ext in OFEdata.Extensions)
					if(File.Exists(path + ext))
					{
						path += ext;
						break;
					}

			DataTree data = OFEdata.FromFile(path);
			foreach(DataTree child in data.Children)
				child.Parent = this;

			lock(loadLock)
			{
				Name = data.Name;
				Children = data.Children;
				isLoaded = true;
			}
		}

		///<summary>Loads the file through Grunt; OnLoaded is called once it is in.</summary>
		public void LoadInBackground(string path)
		{
			PathAndFilename = path;
			Grunt.Enqueue(this);
		}

		public void LoadNow()
		{
			Load(PathAndFilename);
		}

		///<summary>A new node holding the file's nodes.</summary>
		public static DataTree LoadFrom(string path)
		{
			DataTree tree = new DataTree();
			tree.Load(path);
			return tree;
		}
#endregion
	}
}
