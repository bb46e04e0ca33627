namespace TorvoTro.OFE.Data
{
	///<summary>A language that Localization picks text files by.</summary>
	public class Language
	{
		///<param name="isoCode">The ISO 639-1 code, eg "de"; the name of the language's folder under text/.</param>
		public Language(string isoCode)
		{
			ISOCode = isoCode;
		}

		///<summary>The ISO 639-1 code, eg "en".</summary>
		public string ISOCode { get; private set; }

		///<summary>English ("en"), searched when the set language has no file.</summary>
		public static readonly Language Default = new Language("en");

		///<summary>The language in use: Default until a game sets another.</summary>
		public static Language Set = Default;
	}
}
