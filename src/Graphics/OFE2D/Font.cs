using System;
using System.Collections.Generic;
using System.IO;

namespace TorvoTro.OFE.Graphics.OFE2D
{
	/// <summary>
	/// A bitmap font made of a texture plus a .font data file. It is loaded through Grunt, and
	/// IsLoaded requires both parts.
	/// </summary>
	public class Font : TorvoTro.OFE.Data.ILoadable
	{
		public enum Align { Right, Left, Center, Justify }
		public enum VerticalAlign { Cap, Center, Baseline, Descent }

		/// <summary>
		/// The number of pixels from the bottom of each character, excluding descenders.
		/// </summary>
		public float Baseline;

		/// <summary>
		/// The number of pixels from the top to the baseline on capital letters.
		/// </summary>
		public float Cap;

		/// <summary>
		/// The number of pixels below the baseline for a descender character.
		/// </summary>
		public float Descent;

		/// <summary>
		/// The height from the top of the tallest character to a default descender.
		/// </summary>
		private float height;

		/// <summary>
		/// The number of pixels padded around each character in each 
		/// direction.  This does not affect the baseline position.
		/// </summary>
		public int Padding;

		/// <summary>
		/// The number of pixels between characters when rendering.
		/// </summary>
		public float Tracking;

		/// <summary>
		/// The index of the first included character.
		/// </summary>
		public int FirstIndex;

		/// <summary>
		/// Collection that holds the character definitions.
		/// </summary>
		private Dictionary<char, FontCharacter> Characters;

		/// <summary>
		/// Applied to glyph quads and advances when drawing. Width does not apply it.
		/// </summary>
		internal Coord Scale;

		public bool IsDataFileLoaded;

		private EventHandler onLoaded;

		private object loadLock = new object();

		public Font(string filename)
		{
			Characters = new Dictionary<char, FontCharacter>(256);
			// The texture is named after the font file without its extension.
			Texture = new Texture(true, Path.ChangeExtension(filename, null));
			IsDataFileLoaded = false;

			PathAndFilename = filename;

			TorvoTro.OFE.Data.Grunt.Enqueue(this);
		}

		public Texture Texture { get; set; }

		internal Color Outline { get; set; }

		internal Color Shadow { get; set; }

		internal float Skew { get; set; }

		public string PathAndFilename { get; private set; }

		public bool IsLoaded
		{
			get
			{
				if (!IsDataFileLoaded) return false;
				if (Texture == null || !Texture.IsLoaded) return false;

				return true;
			}
		}

		public EventHandler OnLoaded
		{
			get
			{
				lock (loadLock)
				{
					return onLoaded;
				}
			}
			set
			{
				lock (loadLock)
				{
					// If the font is already loaded, the handler runs at once. Otherwise it
					// replaces the stored handler.
					if (IsLoaded)
					{
						value(this, EventArgs.Empty);
					}
					else
					{
						onLoaded = value;
					}
				}
			}
		}

		public void LoadNow()
		{
			// Reads font nodes containing properties and character children. Unknown names are
			// ignored.
			TorvoTro.OFE.Data.DataTree fileData = TorvoTro.OFE.Data.DataTree.LoadFrom(PathAndFilename + ".font");

			foreach (var entry in fileData.Children)
			{
				if (entry.NameIs("font"))
				{
					foreach (var line in entry.Children)
					{
						switch (line.NameToLower)
						{
							case "properties":
								foreach (var prop in line.Children)
								{
									switch (prop.NameToLower)
									{
										case "baseline":
											Baseline = prop.FloatValue;
											break;
										case "height":
											height = prop.FloatValue;
											break;
										case "padding":
											Padding = prop.IntValue;
											break;
										case "start":
											FirstIndex = prop.IntValue;
											break;
										case "cap":
											// Cap and descent are read as integers, unlike
											// baseline and height.
											Cap = prop.IntValue;
											break;
										case "descent":
											Descent = prop.IntValue;
											break;
										case "tracking":
											Tracking = prop.FloatValue;
											break;
									}
								}
								break;
							case "character":
								FontCharacter f = new FontCharacter();
								foreach (var value in line.Children)
								{
									switch (value.NameToLower)
									{
										// "index" and "value" are accepted as the same key.
										case "index":
										case "value":
											f.Index = value.IntValue;
											break;
										case "x":
											f.X = value.IntValue;
											break;
										case "y":
											f.Y = value.IntValue;
											break;
										case "width":
											f.Width = value.FloatValue;
											break;
										case "sourcewidth":
											f.SourceWidth = value.IntValue;
											break;
									}
								}
								// Add throws if a character index appears twice or LoadNow runs
								// twice.
								Characters.Add((char)f.Index, f);
								break;
						}
					}
				}
			}

			lock (loadLock)
			{
				IsDataFileLoaded = true;

				// Chains the font's handler, as it stands then, onto the texture, so it fires once
				// the texture has finished loading.
				if (!Texture.IsLoaded) Texture.OnLoaded += (sender, e) => { EventHandler handler = OnLoaded; if (handler != null) handler(this, e); };
			}
		}

		/// <param name="width">
		/// Text column width will increase to accommodate longer words.
		/// Set to 0 or Positive Infinity to disable text wrapping.  Text will simply overflow right.
		/// </param>
		internal void Out(string[] text, int toDisplay, Align alignment, VerticalAlign verticalAlignment, Color color, float x, float y, float z, float width, float height, bool printToScreen)
		{
			// The height parameter hides the field. Zero means use the font Height.
			if (!IsLoaded) return;

			//Look for infinite character count request
			if (toDisplay == int.MinValue) toDisplay = int.MaxValue;

			//If default height is sent, grab the font height
			if (height == 0) height = Height;

			//Loop for multiple lines
			foreach (string line in text)
			{
				lineOut(line, toDisplay, alignment, verticalAlignment, color, x, y, z);

				// Each line moves down by the height parameter, not by the font Height.
				y += height;
				// The character budget is shared across lines. For example, 10 over "abcdef" and
				// "ghij" shows 6 and then 4.
				toDisplay -= line.Length;
			}
		}

		internal void Out(string[] text, int toDisplay, Align alignment, VerticalAlign verticalAlignment, Color color, float x, float y, float z)
		{
			// Draws with no wrap width, the default line height, and output to the screen.
			Out(text, toDisplay, alignment, verticalAlignment, color, x, y, z, float.PositiveInfinity, 0.0f, true);
		}
		
		private void lineOut(string text, int toDisplay, Align alignment, VerticalAlign verticalAlignment, Color color, float x, float y, float z)
		{
			if (!IsLoaded) return;
			if (string.IsNullOrEmpty(text) || toDisplay <= 0) return;
			
			//Chop off the output at the requested character count
			if (text.Length > toDisplay) text = text.Substring(0, toDisplay);

			//Alter the X coordinate according to the alignment specifications
			switch (alignment)
			{
				// Width ignores Scale, so it is scaled here as the glyphs' advances are.
				case Align.Center: x -= Width(text) * Scale.X / 2.0f; break;
				case Align.Right: x -= Width(text) * Scale.X; break;
			}
			
			//Alter the Y coordinate according to the vertical alignment specifications
			switch (verticalAlignment)
			{
				// Descent has no case, so it positions the text the same way as Cap.
				case VerticalAlign.Cap: break;
				case VerticalAlign.Center: y -= Height / 2; break;
				case VerticalAlign.Baseline: y -= Baseline; break;
			}

			//Round int
			x = (float)Math.Round(x);
			// The shadow and outline offsets below are added to this whole-pixel position.
			y = (float)Math.Round(y);

			// Drawn first: the shadow, offset 3 units scaled by Display.Scale, at a slightly
			// larger z than the text.
			if (Shadow != Color.None)
			{
				drawString(text, Shadow, x + 3.0f * Display.Scale.X, y + 3.0f * Display.Scale.Y, z + 0.000011f);
			}
			
			if (Outline != Color.None)
			{
				// Four one-unit copies form the outline. Their z sits between the shadow and the
				// main text.
				drawString(text, Outline, x + Display.Scale.X, y, z + 0.00001f);
				drawString(text, Outline, x - Display.Scale.X, y, z + 0.00001f);
				drawString(text, Outline, x, y + Display.Scale.Y, z + 0.00001f);
				drawString(text, Outline, x, y - Display.Scale.Y, z + 0.00001f);
			}

			drawString(text, color, x, y, z);
		}

		public float Width(string text)
		{
			if (!IsDataFileLoaded) return 0;
			
			//Return the total width of the text string in pixels
			float pixelWidth = 0.0f;

			FontCharacter character = new FontCharacter();
			foreach (char index in text)
			{
				if (!Characters.TryGetValue(index, out character))
				{
					pixelWidth += 0; // If the font doesn't include this character, just move the cursor and move on.  
					continue;
				}

				// Tracking is added after every glyph, including the last. For example, widths 5
				// and 6 with tracking 1 gives 13.
				pixelWidth += character.Width + Tracking;
			}

			return pixelWidth;
		}

		public float Height
		{
			get
			{
				return height;
			}
		}
		
		private void drawString(string text, Color color, float x, float y, float z)
		{
			if (!IsLoaded) return;
			
			//Draw a string of text to the screen
		
			FontCharacter character;
			foreach (char index in text)
			{
				if (!Characters.TryGetValue(index, out character))
				{
					x += 0;
					continue;
				}
				
				float cWidth = character.SourceWidth;
				// The glyph cell is the font height plus padding on both sides. For example,
				// height 16 and padding 2 gives 20.
				float cHeight = Height + Padding * 2;
				
				// The source is SourceWidth by cHeight at X,Y. The destination is shifted by
				// -Padding. Skew moves the top right and the bottom left by cWidth·Skew/2 each, so
				// cWidth 10 with Skew 0.2 gives ±1.
				Texture.Blit(new Coord(character.X, character.Y),
				             new Coord(character.X + cWidth, character.Y),
				             new Coord(character.X, character.Y + cHeight),
				             new Coord(character.X + cWidth, character.Y + cHeight),
				             new Coord(x - Padding + cWidth * (Skew / 2.0f), 							y - Padding),
				             new Coord(x - Padding + cWidth * (Skew / 2.0f) + cWidth, 					y - Padding),
				             new Coord(x - Padding - cWidth * (Skew / 2.0f), 							y - Padding + cHeight),
				             new Coord(x - Padding - cWidth * (Skew / 2.0f) + cWidth,  					y - Padding + cHeight),
				             z, new Coord(0.0f, 0.0f), Flip.None, 0.0f, Scale, 1.0f, color
				            );

				// Advances by Width, not SourceWidth, scaled by Scale.X.
				x += (character.Width + Tracking) * Scale.X;
			}
		}
	}
}
