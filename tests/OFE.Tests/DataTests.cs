/*
 * Checks the OFEdata format and what is built on it. It covers parsing files and streams into
 * DataTree nodes, queries by name and parent, and loading by name with extensions tried in turn.
 * It also covers background loads on Grunt, the OFEdataSerializer round trip and its errors,
 * Localization's language fallback, and Playlist. Each instance works in its own temp directory
 * set as Core.Directory. Dispose restores the old directory and the default language, then deletes
 * the files.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using TorvoTro.OFE.Audio;
using TorvoTro.OFE.Data;
using Xunit;

namespace TorvoTro.OFE.Tests
{
	public class DataTests : IDisposable
	{
		readonly string dir = Path.Combine(Path.GetTempPath(), "ofedata-" + Guid.NewGuid());
		readonly string oldDir = Core.Directory;

		public DataTests() { Core.Directory = Directory.CreateDirectory(dir).FullName; }

		public void Dispose()
		{
			Core.Directory = oldDir;
			Language.Set = Language.Default;
			Directory.Delete(dir, true);
		}

		/// <summary>
		/// Writes text to a path under dir, creating its folders, and returns the full path.
		/// </summary>
		string W(string file, string text)
		{
			string path = Path.Combine(dir, file);
			Directory.CreateDirectory(Path.GetDirectoryName(path));
			File.WriteAllText(path, text);
			return path;
		}

		/// <summary>
		/// Fails the test if the event is not set within five seconds.
		/// </summary>
		static void Wait(ManualResetEventSlim e) { Assert.True(e.Wait(5000), "not loaded"); }

		[Fact]
		public void FromFileReadsEverySyntax()
		{
			W("sub/inc.ofe", "Extra: yes");
			// The text uses a version header, comments, '|' between pairs, nested braces, a <...>
			// literal over two lines and escapes. It also has $N used before and after its
			// !define, and an !include of a file beside it.
			var t = OFEdata.FromFile(W("sub/main.ofedata", "(OFEdata Version: 1.0)\n# a comment\nTitle: Hello # note\n" +
				"A: 1 | B: 2\nList {\n  one\n  Inner { x: 3 }\n}\nLit: <line one\n  line two>\nEsc: a\\nb\\sc\\td\n" +
				"Before: $N\n!define: $N, 5\nAfter: $N\n!include: inc.ofe"));
			Assert.Equal("main", t.Name);
			var names = new List<string>();
			foreach (var c in t.Children) names.Add(c.Name);
			// The header line makes no node. !define and !include remain as nodes, and the
			// included file's nodes follow under a node named for that file, inc.
			Assert.Equal("Title A B List Lit Esc Before !define After !include inc", string.Join(" ", names));
			Assert.Equal("Hello", t.Children[0].Value);
			Assert.Equal("2", t.Children[2].Value);
			Assert.Equal("one", t.Children[3].Children[0].Name);
			Assert.Equal("3", t.Children[3].Children[1].Children[0].Value);
			Assert.Same(t.Children[3], t.Children[3].Children[0].Parent);
			// The literal's line break becomes a single space, with the indent dropped.
			Assert.Equal("line one line two", t.Children[4].Value);
			// \n becomes Environment.NewLine, \s a space and \t a tab.
			Assert.Equal("a" + Environment.NewLine + "b c\td", t.Children[5].Value);
			// $N is replaced only after its !define, so Before keeps the text while After,
			// Children[8], reads 5.
			Assert.Equal("$N", t.Children[6].Value);
			Assert.Equal("5", t.Children[8].Value);
			// The include path is taken from the folder of the including file, sub.
			Assert.Equal("yes", t.Children[10].GetNode("Extra").Value);
			Assert.Throws<FileNotFoundException>(() => OFEdata.FromFile(Path.Combine(dir, "none.ofedata")));
		}

		[Fact]
		public void ParserIgnoresAStrayBraceAndRunsAnEmptyValueOnOnce()
		{
			// The leading } is skipped. A's empty value takes the next line, "value", while B's
			// next line is only spaces and gives "". The } after 2 is dropped, so D stays at the
			// top level.
			var t = OFEdata.FromFile(W("r.txt", "}\nA:\nvalue\nB:\n   \nC: 2 }\nD: 3"));
			Assert.Equal(4, t.Children.Count);
			// Names are matched regardless of case.
			Assert.Equal("value", t.GetNode("a").Value);
			Assert.Equal("", t.GetNode("B").Value);
			Assert.Equal("2", t.GetNode("C").Value);
			Assert.Equal("3", t.GetNode("D").Value);
		}

		[Fact]
		public void DataTreeQueries()
		{
			var t = OFEdata.FromStream(new MemoryStream(System.Text.Encoding.UTF8.GetBytes(
				"Outer { Inner { N: 1 }\n N: 2.5 | L: 12345678901 | B: True | D: 1.25 | S: x, y ,z | Bad: abc }\n-7\nfalse")), null);
			var outer = t.GetNode("OUTER");
			// A name alone finds the first match in document order, here the N inside Inner.
			Assert.Equal("1", t.GetNode("n").Value);
			// A second name picks the node whose parent has that name; called on outer itself, it
			// still finds outer's own child.
			Assert.Equal(2.5f, t.GetNode("N", "outer").FloatValue);
			Assert.Equal(2.5, outer.GetNode("N", "Outer").DoubleValue);
			Assert.Equal(2.5m, outer.GetNode("N", "Outer").DecimalValue);
			Assert.Equal(1, t.GetNode("N", "Inner").IntValue);
			Assert.Null(t.GetNode("N", "Nowhere"));
			Assert.Equal(12345678901L, t.GetNode("L").LongIntValue);
			Assert.True(t.GetNode("B").BoolValue);
			Assert.Equal(new List<string> { "x", "y", "z" }, t.GetNode("S").ValueToList());
			var bad = t.GetNode("Bad");
			// Values that do not parse give 0 or false, and "2,5" is not read as 2.5.
			Assert.Equal(0, bad.IntValue);
			Assert.Equal(0f, bad.FloatValue);
			Assert.Equal(0f, new DataTree { Value = "2,5" }.FloatValue);
			Assert.False(bad.BoolValue);
			// Names parse like values: "-7" as int and double, "false" as bool.
			Assert.Equal(-7, t.Children[1].IntName);
			Assert.Equal(-7.0, t.Children[1].DoubleName);
			Assert.False(t.Children[2].BoolName);
			Assert.Equal("outer", outer.NameToLower);
		}

		[Fact]
		public void LoadTakesRelativePathsFromCoreDirectoryAndTheFirstExtensionThatExists()
		{
			W("cfg.txt", "From: txt");
			W("cfg.ofe", "From: ofe");
			// With cfg.txt and cfg.ofe both present, the bare name loads cfg.ofe, so .ofe is tried
			// before .txt.
			var t = DataTree.LoadFrom("cfg");
			Assert.True(t.IsLoaded);
			Assert.Equal("ofe", t.GetNode("From").Value);
			Assert.Same(t, t.Children[0].Parent);
			Assert.Equal("txt", DataTree.LoadFrom(Path.Combine(dir, "cfg.txt")).GetNode("From").Value);
			Assert.Throws<FileNotFoundException>(() => DataTree.LoadFrom("missing"));
			// Another reader has the file open.
			using (File.OpenRead(Path.Combine(dir, "cfg.txt")))
				Assert.Equal("txt", DataTree.LoadFrom("cfg.txt").GetNode("From").Value);
		}

		[Fact]
		public void GruntLoadsInTheBackgroundSurvivesABadFileAndRestarts()
		{
			W("g.ofedata", "K: v");
			var bad = new DataTree();
			var good = new DataTree();
			var loaded = new ManualResetEventSlim();
			good.OnLoaded = (s, e) => loaded.Set();
			// These loads are queued before Grunt.Init, so nothing loads during the 200 ms wait.
			// Once Grunt runs, the missing file leaves bad unloaded and good still loads.
			bad.LoadInBackground("missing");
			good.LoadInBackground("g");
			Assert.False(loaded.Wait(200));
			Grunt.Init();
			try { Wait(loaded); }
			finally { Grunt.Shutdown(); }
			Assert.False(bad.IsLoaded);
			Assert.Equal("v", good.GetNode("K").Value);
			bool late = false;
			// Setting OnLoaded on a tree that has already loaded invokes it at once.
			good.OnLoaded = (s, e) => late = true;
			Assert.True(late);

			// Grunt can be started again after Shutdown and still loads.
			Grunt.Init();
			try
			{
				loaded.Reset();
				var again = new DataTree { OnLoaded = (s, e) => loaded.Set() };
				again.LoadInBackground("g");
				Wait(loaded);
			}
			finally { Grunt.Shutdown(); }
		}

		public enum Kind { A, B }
		[OFEdataSerialize] public class Part { public int N; public string S { get; set; } }
		/// <summary>
		/// Has fields and properties of many kinds for the round trip; Ignored and NotSerialized
		/// carry the two opt-out attributes.
		/// </summary>
		public class Thing
		{
			public string Name = "x";
			public int Count { get; set; }
			public float F; public double D; public decimal M; public long L; public bool B;
			public Kind K;
			public List<int> Nums = new List<int>();
			public List<string> Words { get; set; }
			public Part Inner = new Part();
			public List<Part> Parts = new List<Part>();
			public Part Held { get; set; }
			public long[] Longs;
			public System.Collections.ArrayList Bag;
			[OFEdataIgnore] public int Ignored;
			[NonSerialized] public int NotSerialized;
		}
		/// <summary>
		/// Has no parameterless constructor.
		/// </summary>
		public class NoDefault { public NoDefault(int a) { } }

		[Fact]
		public void SerializerRoundTripsPublicMembers()
		{
			// The string holds every character the format gives meaning to: #, braces, |, <, >, :
			// and backslash.
			const string syntax = "Ann #1 {x} | <y> : \\ z";
			var o = new Thing { Name = "", Count = 7, F = 1.5f, D = 2.25, M = 3.5m, L = 1L << 40, B = true, K = Kind.B,
				Nums = { 1, 2 }, Words = new List<string> { "a", syntax }, Inner = new Part { N = 5, S = syntax },
				Parts = { new Part { N = 1, S = "p1" }, new Part { N = 2 } }, Ignored = 9, NotSerialized = 8,
				Held = new Part { N = 4 }, Longs = new[] { 1L << 40, -1 }, Bag = new System.Collections.ArrayList { "b" } };
			var s = new OFEdataSerializer(typeof(Thing));
			var ms = new MemoryStream();
			var culture = Thread.CurrentThread.CurrentCulture;
			// Serializing under de-DE, where the decimal mark is a comma, checks that numbers
			// still read back the same.
			Thread.CurrentThread.CurrentCulture = new System.Globalization.CultureInfo("de-DE");
			try { s.Serialize(ms, o); }
			finally { Thread.CurrentThread.CurrentCulture = culture; }
			ms.Position = 0;
			var r = (Thing)s.Deserialize(ms);
			// Name comes back as "" rather than the initializer's "x".
			Assert.Equal(new object[] { "", 7, 1.5f, 2.25, 3.5m, 1L << 40, true, Kind.B }, new object[] { r.Name, r.Count, r.F, r.D, r.M, r.L, r.B, r.K });
			Assert.Equal(new[] { 1, 2 }, r.Nums);
			Assert.Equal(new[] { "a", syntax }, r.Words);
			Assert.Equal("5 " + syntax, r.Inner.N + " " + r.Inner.S);
			Assert.Equal("1 p1 2", r.Parts[0].N + " " + r.Parts[0].S + " " + r.Parts[1].N);
			// A property holding null in the new object, an array and a list of no element type.
			Assert.Equal(4, r.Held.N);
			Assert.Equal(new[] { 1L << 40, -1 }, r.Longs);
			Assert.Equal(new[] { "b" }, r.Bag.ToArray());
			Assert.Equal(0, r.Ignored);
			Assert.Equal(0, r.NotSerialized);
		}

		[Fact]
		public void SerializerErrorPaths()
		{
			var s = new OFEdataSerializer(typeof(Thing));
			// A stream whose root node does not match the type gives null.
			Assert.Null(s.Deserialize(new MemoryStream(System.Text.Encoding.UTF8.GetBytes("Other { }"))));
			// A type without a parameterless constructor fails with MissingMethodException, even
			// on an empty stream.
			Assert.Throws<MissingMethodException>(() => new OFEdataSerializer(typeof(NoDefault)).Deserialize(new MemoryStream()));
			// Writing to a read-only stream and reading a disposed one both surface as
			// IOException.
			Assert.Throws<IOException>(() => s.Serialize(new MemoryStream(new byte[0], false), new Thing()));
			var closed = new MemoryStream();
			closed.Dispose();
			Assert.Throws<IOException>(() => s.Deserialize(closed));
		}

		[Fact]
		public void LocalizationPicksTheSetLanguageThenEnglish()
		{
			W("text/en/generic/credits.ofedata", "Thanks: Thank you");
			W("text/en/only.ofedata", "Thanks: English only");
			W("text/de/generic/credits.ofedata", "Thanks: Danke");
			Language.Set = new Language("DE");
			// Files lie under text/<language>/. credits exists in de, but only exists just in en,
			// so the next lookup falls back to English.
			Assert.Equal("Danke", Localization.FromFile("generic/credits").GetNode("Thanks").Value);
			Assert.Equal("English only", Localization.FromFile("only").GetNode("Thanks").Value);
			// A name with its extension, and a file with none, are found in the set language too.
			Assert.Equal("Danke", Localization.FromFile("generic/credits.ofedata").GetNode("Thanks").Value);
			W("text/en/bare", "Thanks: Thank you");
			W("text/de/bare", "Thanks: Danke");
			Assert.Equal("Danke", Localization.FromFile("bare").GetNode("Thanks").Value);
			Language.Set = Language.Default;
			// Back on the default language, the English file is read.
			Assert.Equal("Thank you", Localization.FromFile("generic/credits").GetNode("Thanks").Value);

			Language.Set = new Language("de");
			var loaded = new ManualResetEventSlim();
			Grunt.Init();
			try
			{
				// FromFileInBackground returns at once and fills the tree on Grunt, signalling
				// through OnLoaded.
				var loc = Localization.FromFileInBackground("generic/credits");
				loc.OnLoaded = (s, e) => loaded.Set();
				Wait(loaded);
				Assert.Equal("Danke", loc.GetNode("Thanks").Value);
			}
			finally { Grunt.Shutdown(); }
		}

		[Fact]
		public void PlaylistParsesItsFile()
		{
			W("music.ofedata", "Song { File: a }");
			// Parsing a file that exists must not throw; a missing one throws
			// FileNotFoundException.
			new Playlist("music");
			Assert.Throws<FileNotFoundException>(() => new Playlist("nothing"));
		}
	}
}
