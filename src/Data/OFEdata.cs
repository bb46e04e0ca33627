using System;
using System.Collections.Generic;
using System.IO;

namespace TorvoTro.OFE.Data
{
	///<summary>Provides a model for reading text in a structured syntax.</summary>
	public class OFEdata
	{
		public static readonly List<string> Extensions = new List<string>() { ".ofedata", ".ofe", ".data", ".txt"}; //file extensions that should be scanned for OFEdata
		private StreamReader reader;
		private string line;
		private int pos;
		private bool endOfFile;
		private bool literal;
		private string directory;
		/// <summary>
		/// Each definition is a pair {find, replace}, applied in the order it was added to every
		/// value read afterward.
		/// </summary>
		private List<string[]> definitions;
		
		
		///<summary>Specifies how we are reading a field because keys and values are read differently.</summary>
		private enum fieldType { Key, Value }		

		
#region Methods

		///<summary>Loads up an OFE data file - a tree of structured text - to build a DataTree.</summary>
		///<param name="fileName">A file system path to an *.ofedata-style file you want to load.</param>
		///<returns>A DataTree, which is sorted and organized tree based on the OFE syntax you gave it.</returns>
		///<exception cref="FileNotFoundException">The given file name is not valid or the file name is missing.</exception>
		///<remarks>Keep in mind this is a C# class that just loads OFEdata files but OFEdata is made so other projects and languages can read and generate
		///OFE data files on their own.</remarks>
		///<seealso cref="OFE.Data.DataTree" />
		public static DataTree FromFile(string fileName)
		{
			Debug.Log("Attempting to load OFEdata file \"" + fileName + "\".");
			
			if(!System.IO.File.Exists(fileName))
			{
				Debug.LogFailure("The requested OFEdata file \"" + fileName + "\" could not be found.");
				throw new FileNotFoundException("The requested file cannot be parsed because it could not be found.", fileName);
			}
			
			// ParseStream closes the stream through reader.Close; the using block closes it when
			// parsing throws.
			DataTree data;
			using (FileStream fileStream = new FileStream(fileName, FileMode.Open, FileAccess.Read, FileShare.Read))
				data = FromStream(fileStream, System.IO.Path.GetFullPath(fileName));
			
			Debug.LogSuccess("Successfully opened the OFEdata file \"" + fileName + "\".");
			
			return data;
		}

		///<summary>Convert a stream containing OFEdata text based on styling into an organized hierarchy of usable lists and fields.</summary>
		///<param name="stream">A file containing OFEdata in the styling specified in the TorvoTro documentation.</param>
		///<returns>A highly organized, sorted and hierarchical tree of lists and fields that you can access by name.</returns>
		///<seealso cref="OFE.OFEdata.Data.FromFile(string)" />
		public static DataTree FromStream(Stream stream, string pathAndFilename)
		{
			OFEdata ofe = new OFEdata();
			return ofe.ParseStream(stream, pathAndFilename);
		}

		///<summary>Convert a stream containing OFEdata text based on styling into an organized hierarchy of usable lists and fields. This version
		///will save the file streams pathAndFilename for lookups on #Include commands.</summary>
		///<param name="stream">A file containing OFEdata in the styling specified in the TorvoTro documentation.</param>
		///<returns>A highly organized, sorted and hierarchical tree of lists and fields that you can access by name.</returns>
		///<seealso cref="OFE.OFEdata.Data.FromFile(string)" />
		public DataTree ParseStream(Stream stream, string pathAndFilename)
		{
			reader = new StreamReader(stream);
			endOfFile = false;
			
			DataTree parent = new DataTree();

			if(pathAndFilename != null)
			{
				parent.Name = Path.GetFileNameWithoutExtension(pathAndFilename);
				// The directory is kept so that !include paths resolve relative to this file.
				directory = Path.GetDirectoryName(pathAndFilename);
			}
			
			DataTree node = parent;
			DataTree newNode = null;

			definitions = new List<string[]>();
			
			advance();
			
			while(!endOfFile)
			{
				string key = string.Empty;
				string val = string.Empty;
				
				key = readValue(OFEdata.fieldType.Key);

				//an empty key that isn't followed by a value or a list means the field ended in a keyword,
				//so it's not a fieldname here.
				if(key != string.Empty || (pos < line.Length && (line[pos] == ':' || line[pos] == '{')))
				{
					newNode = new DataTree(key);
					node.Children.Add(newNode);
					newNode.Parent = node;
				}
				
				//we're not realistically allowed to advance at this moment because it seems that keywords end fields for ease of use, and thus ending lines.
				
				if(pos >= line.Length)
				{
					advance();
				}
				else
				{
					if(line[pos] == ':')
					{
						pos++;
						val = readValue(OFEdata.fieldType.Value);
						// Any name starting with "!" is handled as an instruction after its value
						// is read, so !define only affects text parsed after it.
						newNode.Value = val;

						if(newNode.Name.StartsWith("!"))
							readInstruction(newNode, parent);
						
						if(pos >= line.Length)
						{
							advance();
							continue;		//because we know no other keywords were in a line, as the printed value parse swallows them all up to check for new tags on subsequent lines.
						}
					}
					
					if(line[pos] == '|')
					{
						pos++;
					}
					else if(line[pos] == '{')
					{
						if(pos + 1 < line.Length)
						{
							pos++;
						}
						else
						{
							advance();
						}
						
						// The node just made becomes the current parent until the matching '}'.
						node = newNode;
					}
					else if(line[pos] == '}')
					{
						if(pos + 1 < line.Length)
						{
							pos++;
						}
						else
						{
							advance();
						}
						
						// A stray '}' at the root level is ignored and does not move above the
						// root.
						if(node.Parent != null)
						{
							node = node.Parent;
						}
					}
					else if(line[pos] == '#')
					{
						advance();
						//ignore because commented out.
					}
				}
			}

			reader.Close();

			// Only the first top-level version entry is taken out of the result.
			for(int i = 0; i < parent.Children.Count; i++)
			{
				if(parent.Children[i].NameIs("(OFEdata Version") || parent.Children[i].NameIs("OFEdata Version"))
				{
					parent.Children.Remove(parent.Children[i]);
					break;
				}
			}
			
			return parent;
		}

		public void ReadNode(FileStream stream)
		{
			
		}

		private void redefine(DataTree node)
		{
			if(definitions.Count == 0)
				return;
			
			// Only the node's own name, its value and its children are rewritten.
			node.Name = redefine(node.Name);
			node.Value = redefine(node.Value);
			
			for(int i = 0; i < node.Children.Count; i++)
			{
				redefine(node.Children[i]);
			}
		}
		
		private string redefine(string field)
		{
			if(definitions.Count == 0)
				return field;

			for(int i = 0; i < definitions.Count; i++)
			{
				field = field.Replace(definitions[i][0], definitions[i][1]);
			}

			return field;
		}

		///<summary>Retrieve a value from a field based on OFEdata's styling syntax.</summary>
		private string readValue(fieldType fieldType)
		{
			string val = string.Empty;
			int nilCount = 0;
			literal = false;

			//read, but if the field ends on a slash and ends, advance to next line until one has a non-slash and read that.
			while(true)
			{
				// An empty value may continue onto one next line, but only once, so an empty value
				// cannot swallow a whole file. Literal text always runs on across lines, with each
				// line break read as a space.
				if((pos >= line.Length && literal) ||
				(pos >= line.Length && !literal && fieldType == OFEdata.fieldType.Value && nilCount < 1 && val.Trim() == string.Empty))          //only do once to tag ones that should have content on one line.
				{
					if(literal)
					{
						val += " ";
					}
					
					advance();
					
					nilCount++;
					
					if(endOfFile && line == string.Empty)
					{
						break;
					}
				}
				else
				{
					if(pos >= line.Length)
					{
						break;
					}
					
					// Outside a <...> literal these characters end the field. ':' only ends keys
					// and '|' only ends values.
					if(!literal && (line[pos] == '#' || (line[pos] == ':' && fieldType == OFEdata.fieldType.Key) || line[pos] == '{' || line[pos] == '}' || (line[pos] == '|' && fieldType == OFEdata.fieldType.Value)))
					{
						break;
					}

					if((line[pos] == '<' && !literal) || (line[pos] == '>' && literal))
					{
						// A '<' starts a literal only when nothing has been read yet. A later '<'
						// ends the field.
						if(val.Trim() == string.Empty && line[pos] == '<')
						{
							pos++;
							literal = true;
						}
						else
						{
							if(line[pos] == '<')
							{
								break;    //it means we're at the end of the field, so if we say <Blah>< that's an ending.
							}
							else if(line[pos] == '>')
							{
								pos++;
								break;    //it means we're at the end of the field anyway, so no reason to double end the field.
							}
						}
					}
					else if(line[pos] == '\\')
					{
						// A backslash at the very end of a line adds nothing.
						pos++;
						if(pos < line.Length)
						{
							if(line[pos] == 'n' || line[pos] == 'N')
							{
								val += Environment.NewLine;
							}
							else if(line[pos] == 's' || line[pos] == 'S')
							{
								val += " ";
							}
							else if(line[pos] == 't' || line[pos] == 'T')
							{
								val += "\t";
							}
							else
							{
								val += line[pos];
							}
						}
						
						pos++;
					}
					else
					{
						// Leading whitespace is dropped unless inside a literal.
						if(literal || !char.IsWhiteSpace(line[pos]) || val != string.Empty)     //literal or not whitespace and not first.
						{
							val += line[pos];
						}
						
						pos++;
					}
				}
			}
			
			if(!literal)
			{
				val = val.Trim();
			}
			
			val = redefine(val);
			
			return val;
		}

		///<summary>Advance to the next line, flagging the end of the file when there are no more lines.</summary>
		private void advance()
		{
			pos = 0;
			
			if(!reader.EndOfStream)
			{
				line = reader.ReadLine();
			}
			else
			{
				line = string.Empty;
				endOfFile = true;
			}
			
			// Blank lines are skipped. At end of file the line stays empty, which readers treat as
			// the end.
			while(line.Length <= 0 && !reader.EndOfStream)
			{
				line = reader.ReadLine();
			}

			line = line.Trim();
		}

		private void readInstruction(DataTree node, DataTree root)
		{
			var nameLower = node.NameToLower;

			switch(nameLower)
			{
				case "!ofedata version":
					break;
				case "!define":
					var d = node.ValueToList();
					if(d.Count >= 2)
					{
						definitions.Add(new string[] { d[0], d[1] });
					}
					else
					{
						Debug.LogFailure("OFEdata file " + root.NameToLower + " gave a !Define command, but nothing to define.");
					}
					break;
				case "!include":
					if(!string.IsNullOrWhiteSpace(node.Value))
					{
						var includeText = new DataTree();
						var folder = directory != null ? directory : string.Empty;
						// The included file becomes an extra child of the instruction's parent,
						// and this parser's definitions are not applied to it. Without a folder,
						// the path is taken from Grunt.FullPath.
						includeText.Load(Path.Combine(folder, node.Value));
						if(node.Parent != null)
							node.Parent.Children.Add(includeText);
					}
					break;
				default:
					break;
			}
		}
#endregion
	}
}
